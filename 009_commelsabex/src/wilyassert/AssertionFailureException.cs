using System;

namespace com.melsabex.wilyassert
{
	/// <summary>
	/// A checked assertion that failed.
	/// </summary>
	public class AssertionFailureException : SystemException
	{
		/// <summary>
		/// With no detail message.
		/// </summary>
		public AssertionFailureException() : base()
		{
		}

		/// <summary>
		/// With the given detail message.
		/// </summary>
		public AssertionFailureException(string message) : base(message)
		{
		}
	}
}
