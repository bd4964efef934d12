/*
 * Adapts a reflection MethodInfo to IModeledMethod for code that works with modeled methods at
 * runtime. Only the static flag comes from reflection. Constructor and remote queries answer
 * false, the complexity checks answer true, and signature, bytecode and entry-point queries throw
 * NotSupportedException.
 */
using System;
using System.Reflection;

using com.melsabex.util.classfile;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.autoprobe.@dynamic
{
	
	public class RuntimeMethod:IModeledMethod
	{
		private MethodInfo fMethodDelegate;
		private IModuleFeedbackChannel fFeedback;
		private IMethodName fMethodName;
		private IModeledClass fModeledClass;
		
		/*
		* Constructor.
		*/
		public RuntimeMethod(MethodInfo method, IModeledClass modeledClass, bool initMethodName, IModuleFeedbackChannel feedback)
		{
			fMethodDelegate = method;
			fFeedback = feedback;
			fModeledClass = modeledClass;
			// The method name is built only when requested; otherwise getMethodName returns null.
			if (initMethodName)
			{
				fMethodName = com.melsabex.util.classfile.dotnet.MethodName.getMethodName(fMethodDelegate, true);
			}
		}
		
		
		/// <summary>
		/// Always false, because the MethodInfo wrapper does not check annotations.
		/// </summary>
		public virtual bool containsAnnotation(IClassName annotationName)
		{
			// Method info currently does not have enough info to determine if the method has the annotation.
			return false;
		}

		public virtual IMethodName getMethodName()
		{
			return fMethodName;
		}
		
		public virtual IModeledClass getModeledClass()
		{
			return fModeledClass;
		}
		
		public virtual IMethodSignature getSignature()
		{
			throw new System.NotSupportedException();
		}
		
		public virtual bool hasBytecode()
		{
			throw new System.NotSupportedException();
		}
		
		public virtual bool isClassConstructor()
		{
			return false;
		}
		
		/// <summary>
		/// Both overloads report true regardless of the method or of includeRestricted.
		/// </summary>
		public virtual bool isComplex()
		{
			return true;
		}
		
		public virtual bool isComplex(bool includeRestricted)
		{
			return true;
		}
		
		public virtual bool isEntryPoint()
		{
			throw new System.NotSupportedException();
		}
		
		public virtual bool isInstanceConstructor()
		{
			return false;
		}
		
		public virtual bool isRemote()
		{
			return false;
		}

        public virtual bool isStatic()
        {
            return fMethodDelegate.IsStatic;
        }
	}
}
