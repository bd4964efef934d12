namespace com.melsabex.isengard.messageprimitives
{
	using System;
	
	/// <summary> NoVersionError is thrown as a `reflected' exception, because of insufficient
	/// access permissions to read the version field of some interface.  The
	/// wrapped exception should be one of the errors/exceptions supported by
	/// reflection.
	/// </summary>
	public class NoVersionFieldError:System.ApplicationException
	{
		/// <summary>
		/// Fixed serialization identifier for this error type; both ends must agree on it.
		/// </summary>
		private const long serialVersionUID = - 5253678317968069118L;
		
		private System.Exception fReason;
		
		
		/// <summary> Constructor
		/// 
		/// </summary>
		/// <param name="reason">why there was no version field
		/// </param>
		public NoVersionFieldError(System.Exception reason):base("There is no Message Service version field on the interface or it is not visible")
		{
			// The reason is kept as given, including null, and getReason returns it unchanged.
			fReason = reason;
		}
		
		/// <summary> Accessor Method for Reason
		/// 
		/// </summary>
		/// <returns> the reason of the error as a RuntimeException
		/// </returns>
		public virtual System.Exception getReason()
		{
			return fReason;
		}
	}
}
