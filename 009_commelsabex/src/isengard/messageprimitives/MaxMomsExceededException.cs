namespace com.melsabex.isengard.messageprimitives
{
	using System;
	/// <summary> Indicates that a send attempt was rejected because it had already visited
	/// the specified number of mail organizers.
	/// 
	/// </summary>
	/// <seealso cref="com.melsabex.isengard.postoffice.Address">
	/// </seealso>
	/// <seealso cref="com.melsabex.isengard.message.AMessage">
	/// </seealso>
	public class MaxMomsExceededException : System.Exception
	{
		/// <summary>
		/// Fixed serialization identifier for this exception type. Keep it unchanged so that sender
		/// and receiver treat serialized instances as the same class.
		/// </summary>
		private const long serialVersionUID = 1356652442451446110L;
		
		/// <summary> Constructor, </summary>
		/// <param name="message">a string describing this instance of the error
		/// </param>
		public MaxMomsExceededException(System.String message) : base(message)
		{
		}
	}
}
