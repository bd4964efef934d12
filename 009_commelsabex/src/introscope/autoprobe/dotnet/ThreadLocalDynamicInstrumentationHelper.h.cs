using System;
using System.Reflection;

namespace com.melsabex.introscope.autoprobe.dotnet
{
	/// <summary>
	/// Holds, for one thread, the names and reflection data of the method being temporarily
	/// instrumented and of the method that calls it.
	/// </summary>
	public class ThreadLocalDynamicInstrumentationHelper
	{
        public com.melsabex.util.classfile.IClassName className;
        public com.melsabex.util.classfile.IMethodName methodName;
		
		// Calling class information
		public com.melsabex.util.classfile.IClassName callingClassName;
		public com.melsabex.util.classfile.IMethodName callingMethodName;
		public System.Type callingClass;					// Class of method that invokes the temporarily instrumented method.
		public MethodInfo callingMethodInfo;
        
		public System.Type targetClass;						// Class of method that will be instrumented.
		public MethodInfo targetMethodInfo;					// MethodInfo of the meethod that is being instrumented
		
		public bool shouldRemoveInstrumentation;			// True if the temporary instrumentation should be removed from the method.
        
		public void  setDIInfo(com.melsabex.util.classfile.IClassName clazName, com.melsabex.util.classfile.IMethodName methName, com.melsabex.util.classfile.IClassName callingClazName, com.melsabex.util.classfile.IMethodName callingMethName)
		{
			this.className = clazName;
			this.methodName = methName;
			this.callingClassName = callingClazName;
			this.callingMethodName = callingMethName;
            // A new target starts with its instrumentation kept; only a later set of the flag
            // removes it.
            this.shouldRemoveInstrumentation = false;
		}
	}
}
