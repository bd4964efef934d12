/*
 * Signals a class name string that is not syntactically valid. The rejected string is stored for
 * getClassName and is also passed to the base as the internal message.
 */
namespace com.melsabex.util.classfile
{
	using System;

	using SimpleLocalizableMessage = com.melsabex.util.text.SimpleLocalizableMessage;

	/// <summary>The specified class name string was not syntactically valid.
	/// </summary>
	public sealed class InvalidClassNameException : ClassFileException
	{
		private const long serialVersionUID = 4633427063245395628L;
		private String fClassName;

		public InvalidClassNameException(com.melsabex.util.text.ILocalizableMessage userMessage, String className) : base(className, userMessage)
		{
			fClassName = className;
		}

		/// <summary>
		/// In this form the class name string is used both as the internal message and as the text
		/// of the simple user message.
		/// </summary>
		public InvalidClassNameException(String className) : base(className, new SimpleLocalizableMessage(className))
		{
			fClassName = className;
		}

		public String getClassName()
		{
			return fClassName;
		}
	}
}
