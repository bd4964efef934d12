/*
 * Signals an invalid container name and keeps the rejected name for getContainerName. Callers
 * choose whether an internal message goes to the base along with the user message.
 */
namespace com.melsabex.util.classfile
{
	using System;

	/// <summary>The specified container name was invalid.</summary>
	public sealed class InvalidContainerNameException : ClassFileException
	{	
		private const long serialVersionUID = -9039471896012328742L;
		private String fContainerName;

		/// <summary>
		/// No internal message is passed here; the base gets only the user message.
		/// </summary>
		public InvalidContainerNameException(com.melsabex.util.text.ILocalizableMessage userMessage, String containerName) : base(userMessage)
		{
			fContainerName = containerName;
		}

		public InvalidContainerNameException(String internalMessage, com.melsabex.util.text.ILocalizableMessage userMessage, String containerName) : base(internalMessage, userMessage)
		{
			fContainerName = containerName;
		}

		public String getContainerName()
		{
			return fContainerName;
		}
	}
}
