namespace com.melsabex.isengard.messageprimitives
{
	
	using System;
	
	/// <summary> This exception is experienced when sending a synchronous message which timed out.
	/// 
	/// </summary>
	/// <seealso cref="com.melsabex.isengard.postofficehub.link">
	/// </seealso>
	public class TimeoutConnectionException : ConnectionException
	{
		
		/// <summary> java.io.serialVersionUID is the serialization UID for this <CODE>TimeoutConnectionException</CODE> instance
		/// 
		/// </summary>
		private new const long serialVersionUID = 7823895575904509575L;
		
		/// <summary> Constructs a new instance with no description.
		/// 
		/// </summary>
		public TimeoutConnectionException()
		{
		}
		
		/// <summary> Constructs a new instance with the specified description.</summary>
		/// <param name="message">a description of the exception
		/// </param>
		public TimeoutConnectionException(System.String message):base(message)
		{
		}
		
		/// <summary> Constructs a new instance with the specified cause.</summary>
		/// <param name="t">a Throwable to use as the cause
		/// </param>
		public TimeoutConnectionException(System.Exception t):base(t)
		{
		}
		
		/// <summary> Constructs a new instance with the specified description.</summary>
		/// <param name="message">a description of the exception</param>
		/// <param name="t">a Throwable to use as the cause
		/// </param>
		public TimeoutConnectionException(System.String message, System.Exception t):base(message, t)
		{
		}
	}
}
