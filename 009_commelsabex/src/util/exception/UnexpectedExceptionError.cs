namespace com.melsabex.util.exception
{
	using System;

	/// <summary>
	/// This class encapsulates an exception that occurred in a context where it was either
	/// not expected, or it was expected, but the response to such an exception over
	/// very long periods of time was impractical to maintain. In either case this class
	/// is helpful when one must catch a checked exception from Java and tunnel the 
	/// unexpected checked exception (or any other runtime/unchecked exception.
	/// </summary>
	public class UnexpectedExceptionError : AChainingRuntimeException
	{
		/// <summary>
		/// This field is not used by .NET serialization.
		/// </summary>
		private const long serialVersionUID = 8892183286872662114L;

		public UnexpectedExceptionError(System.String message) : base(message)
		{
		}

		public UnexpectedExceptionError(System.String message, System.Exception t) : base(message, t)
		{
		}

		public UnexpectedExceptionError() : base()
		{
		}

		/// <summary>
		/// Wraps a cause with an empty message, because the base passes "" for the message.
		/// </summary>
		public UnexpectedExceptionError(System.Exception t) : base(t)
		{
		}
	}
}
