using System;

namespace com.melsabex.isengard
{
	/// <summary>
	/// Base of the checked exceptions of the isengard layer (catalog, tree, configuration).
	/// </summary>
	[Serializable]
	public class IsengardException : Exception
	{
		private const long serialVersionUID = 1L;

		public IsengardException()
		{
		}

		public IsengardException(String message) : base(message)
		{
		}

		public IsengardException(Exception cause) : base(cause == null ? null : cause.ToString(), cause)
		{
		}

		public IsengardException(String message, Exception cause) : base(message, cause)
		{
		}
	}
}
