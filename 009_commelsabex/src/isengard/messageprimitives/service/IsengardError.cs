using System;

namespace com.melsabex.isengard.messageprimitives.service
{
	/// <summary>
	/// An unrecoverable failure of the messaging layer, such as a service method that could not
	/// be invoked.
	/// </summary>
	[Serializable]
	public class IsengardError : Exception
	{
		private const long serialVersionUID = 1L;

		public IsengardError()
		{
		}

		public IsengardError(String message) : base(message)
		{
		}

		public IsengardError(String message, Exception cause) : base(message, cause)
		{
		}
	}
}
