namespace com.melsabex.util.classfile
{
	using System;

	/// <summary>The specified filed descriptor string does not match the active 
	/// descriptor format specification.
	/// </summary>
	public sealed class InvalidFieldDescriptorException : ClassFileException
	{
		private const long serialVersionUID = -4056806002635854395L;

		private String fFieldDescriptor;

		/// <summary>
		/// Stores the rejected descriptor so that callers can report it.
		/// </summary>
		public InvalidFieldDescriptorException(com.melsabex.util.text.ILocalizableMessage userMessage, String fieldDescriptor) : base(userMessage)
		{
			fFieldDescriptor = fieldDescriptor;
		}
		
		public String getFieldDescriptor()
		{
			return fFieldDescriptor;
		}
	}
}
