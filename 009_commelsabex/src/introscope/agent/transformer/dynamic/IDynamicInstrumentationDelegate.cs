using IClassName = com.melsabex.util.classfile.IClassName;
using IMethodName = com.melsabex.util.classfile.IMethodName;
using DynamicInstrumentationResult = com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation.DynamicInstrumentationResult;

namespace com.melsabex.introscope.agent.transformer.dynamic
{
	/// <summary>
	/// A delegate that adds per-class cleanup and name factories on top of the service.
	/// </summary>
	public interface IDynamicInstrumentationDelegate : IDynamicInstrumentationService, IClassRedefinitionCallback
	{
		/**
		 * Clean up tracing from the given className and methodName.
		 * This is useful to use when categories of tracers need re-initialization (e.g. when a SocketException is thrown).
		 * @param className
		 * @param methodName
		 * @return
		 */
		DynamicInstrumentationResult cleanTransientData(IClassName className, IMethodName methodName);
		/// <summary>
		/// Like cleanTransientData, but for every method of the class.
		/// </summary>
		DynamicInstrumentationResult cleanTransientClassData(IClassName className);
		
		/// <summary>
		/// Must be called with the transformer before use.
		/// </summary>
		bool initialize(IDynamicInstrumentationTransformer transformer);

		IClassName getClassName(string className);
		
		IMethodName getMethodName(string methodName);

		/// <summary>
		/// Turns off the directive identified by this number.
		/// </summary>
		void setDynamicDirectiveInactive(int lineNumber);	
	}
}
