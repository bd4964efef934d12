namespace com.melsabex.util.classfile
{
	using System;

	/// <summary>
	/// The attempted value for creating a method name is not valid.  This 
	/// was conceived as an exception to thrown by MethodName
	/// implementations.
	/// </summary>
	public sealed class InvalidMethodNameException : ClassFileException
	{
		private const long serialVersionUID = -3009407094031758249L;

		private String fMethodName;

		/// <summary>
		/// Stores the rejected method name for getMethodName.
		/// </summary>
		public InvalidMethodNameException(com.melsabex.util.text.ILocalizableMessage userMessage, String methodName) : base(userMessage)
		{
			fMethodName = methodName;
		}
		
		public String getMethodName()
		{
			return fMethodName;
		}
	}
}
