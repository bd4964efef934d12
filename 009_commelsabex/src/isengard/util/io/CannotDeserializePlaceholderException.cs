using System;

namespace com.melsabex.isengard.util.io
{
	/// <summary>
	/// Stands in for an exception sent by the other end that could not be rebuilt here (its
	/// class is unknown or its data unreadable); the message names the original.
	/// </summary>
	[Serializable]
	public class CannotDeserializePlaceholderException : Exception
	{
		private const long serialVersionUID = 1L;

		public CannotDeserializePlaceholderException(String message) : base(message)
		{
		}

		protected CannotDeserializePlaceholderException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}
}
