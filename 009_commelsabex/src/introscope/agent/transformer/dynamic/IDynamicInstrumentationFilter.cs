using System;
using IModeledClass = com.melsabex.util.classfile.IModeledClass;
using IModeledMethod = com.melsabex.util.classfile.IModeledMethod;

namespace com.melsabex.introscope.agent.transformer.dynamic
{
    /// <summary>
    /// Decides what may be redefined and what carries tracers.
    /// </summary>
    public interface IDynamicInstrumentationFilter
    {
        /// <summary>
		/// Tests if the code of this class can be redefined (i.e. bytecode replaced) while the VM is running 
		/// </summary>
		/// <param name="cls"></param>
		/// <returns></returns>
		bool canRedefine(Type cls);

		/// <summary>
		/// Tests if the method of this class can be redefined (i.e. bytecode replaced) while the VM is running
		/// 
		/// </summary>
		/// <param name="cls"></param>
		/// <param name="m"></param>
		/// <returns></returns>
		bool canRedefine(IModeledClass cls, IModeledMethod m);
	
		
		/// <summary>
		/// Tests if this class is likely to change after having tested positively on <code>canRedefine(Class cls)</code>
		/// In particular, this can be tested when the class was modified since its inception or when a new method is added. 
		/// </summary>
		/// <param name="cls"></param>
		/// <returns></returns>
		bool isLikelyToChangeIfRedefined(System.Type cls);
		
		/// <summary>
		/// Checks if the class has tracers that are dynamically instrumented in it (info stored only in memory).
		/// </summary>
		/// <param name="cls"></param>
		/// <returns></returns>
		bool hasTracers(System.Type cls);

		
		/// <summary>
		/// Checks if the method has tracers that are dynamically instrumented in it (info stored only in memory).
		/// </summary>
		/// <param name="cls"></param>
		/// <param name="m"></param>
		/// <returns></returns>
		bool hasTracers(IModeledClass cls, IModeledMethod m);
    }
}
