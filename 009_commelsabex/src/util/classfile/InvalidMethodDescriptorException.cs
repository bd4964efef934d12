/*
 * Signals a method descriptor string that failed validation. The offending descriptor is kept for
 * getMethodDescriptor, and the user message comes from the caller.
 */
namespace com.melsabex.util.classfile
{
	using System;

	/// <summary>The specified method descriptor string does not match the active 
	/// descriptor format specification.
	/// </summary>
	public sealed class InvalidMethodDescriptorException : ClassFileException
	{
		private const long serialVersionUID = 4034562136451773983L;

		private String fMethodDescriptor;

		/// <summary>
		/// This form sends only the user message to the base, while the three-argument form below
		/// also supplies an internal message.
		/// </summary>
		public InvalidMethodDescriptorException(com.melsabex.util.text.ILocalizableMessage userMessage, String methodDescriptor) : base(userMessage)
		{
			fMethodDescriptor = methodDescriptor;
		}

		public InvalidMethodDescriptorException(String internalMessage, com.melsabex.util.text.ILocalizableMessage userMessage, String methodDescriptor) : base(internalMessage, userMessage)
		{
			fMethodDescriptor = methodDescriptor;
		}

		public String getMethodDescriptor()
		{
			return fMethodDescriptor;
		}
	}
}
