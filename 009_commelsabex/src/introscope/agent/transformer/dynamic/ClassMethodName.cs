/*
 * Holds one injected directive's class name, method name, interface and abstract-method flags, a
 * verbose text and an exception. Each field is set through its own setter and starts as null or
 * false.
 */
namespace com.melsabex.introscope.agent.transformer.dynamic
{
	
	using IClassName = com.melsabex.util.classfile.IClassName;
	using IMethodName = com.melsabex.util.classfile.IMethodName;
	
	/// <summary> Contains the class, method and user-friendly descriptions associated with an injected PBD.
	/// 
	/// </summary>
	public class ClassMethodName
	{
	  /// <summary>
	  /// A record counts as an error exactly when an exception has been stored, so
	  /// setException(null) clears the error state again.
	  /// </summary>
	  virtual public bool isError()
		{
		  return getException() != null;
		}
		virtual public IClassName getClassName()
		{
			return className;
		}
		virtual public IMethodName getMethodName()
		{
			return methodName;
		}
		virtual public void  setException(System.Exception exception)
		{
			this.exception = exception;
		}
		virtual public System.Exception getException()
		{
			return this.exception;
		}
		virtual public void  setVerbose(System.String verbose)
		{
			this.verbose = verbose;
		}
		virtual public System.String getVerbose()
		{
			return verbose;
		}
		
		private IMethodName methodName;
		
		virtual public void  setMethodName(IMethodName methodName)
		{
			this.methodName = methodName;
		}
		
		private IClassName className;
		virtual public void  setClassName(IClassName className)
		{
			this.className = className;
		}
		
		private bool fIsInterface;
		virtual public bool isInterface()
		{
			return fIsInterface;
		}
		/// <summary>
		/// The flag stays false unless setInterface(true) is called, and nothing here ties it to
		/// the stored class name.
		/// </summary>
		virtual public void  setInterface(bool value_Renamed)
		{
			fIsInterface = value_Renamed;
		}
		
		private bool fIsAbstractMethod;
		virtual public bool isAbstractMethod()
		{
			return fIsAbstractMethod;
		}
		virtual public void  setAbstractMethod(bool value_Renamed)
		{
			fIsAbstractMethod = value_Renamed;
		}
		private System.String verbose;
		private System.Exception exception;
	}
}
