namespace com.melsabex.isengard.messageprimitives
{
	using System;
	/// This was thrown in most places where %IsengardException%s are thrown.
	/// 
	/// The functions still are able to throw this exception but as it is an
	/// %IsengardException% too it is not necessary to check for this type in the callers.
	public class InvalidIsengardInterface:IsengardException
	{
		/// <summary>
		/// Fixed serialization identifier for this exception type. It hides the inherited one, so
		/// both ends of a link must agree on this value.
		/// </summary>
		private new const long serialVersionUID = (long) (- 3743290095731272542L);

		/// constructor
		/// @param message the exceptions message
		public InvalidIsengardInterface(System.String message):base(message)
		{
		}
	}
}
