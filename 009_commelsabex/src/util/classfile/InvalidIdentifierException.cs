namespace com.melsabex.util.classfile
{
	using System;

	/// <summary>
	/// The attempted value for creating a identifier is not valid.  This 
	/// was conceived as an exception to thrown by Identifier implementations.
	/// </summary>
	public sealed class InvalidIdentifierException : ClassFileException
	{
		private const long serialVersionUID = 7564165341603774419L;
		private String fIdentifier;

		/// <summary>
		/// Stores the rejected identifier for getIdentifier.
		/// </summary>
		public InvalidIdentifierException(com.melsabex.util.text.ILocalizableMessage userMessage, String identifier) : base(userMessage)
		{
			fIdentifier = identifier;
		}

		public String getIdentifier()
		{
			return fIdentifier;
		}
	}
}
