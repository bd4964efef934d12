namespace com.melsabex.isengard.messageprimitives
{
	
	using System;
	using com.melsabex.dotnetglue.java.io;
	
	/// <summary> UnexpectedMessageException is thrown as a `reflected' exception when a MessageService
	/// method is invoked that the underlying Call Message can't handle.
	/// 
	/// </summary>
	public class UnexpectedMessageError:System.ApplicationException
	{
		/// <summary>
		/// Fixed serialization identifier for this error type; both ends must agree on it.
		/// </summary>
		private const long serialVersionUID = - 437604659491779067L;
		
		private com.melsabex.isengard.message.AMessage fMessage;
		
		
		/// <summary> Constructor.
		/// 
		/// </summary>
		public UnexpectedMessageError()
		{
		}
		
		/// <summary> Constructor.
		/// 
		/// </summary>
		/// <param name="message">Holds the message that caused the exception.
		/// </param>
		public UnexpectedMessageError(com.melsabex.isengard.message.AMessage message)
		{
			// The message is stored by reference and may be null when the parameterless
			// constructor is used.
			fMessage = message;
		}
		
		/// <summary> Returns the buffer containing the message that caused the exception.
		/// 
		/// </summary>
		/// <returns> The message buffer
		/// </returns>
		public virtual com.melsabex.isengard.message.AMessage getTheMessage()
		{
			return fMessage;
		}
		
		public override System.String ToString()
		{
			return base.ToString() + " UnexpectedMessageError: {" + fMessage + "}";
		}
		
		/// <summary>
		/// Writes exactly one object. readExternal must read exactly one object, cast to AMessage,
		/// to stay in step.
		/// </summary>
		public virtual void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeObject(fMessage);
		}
		
		public virtual void  readExternal(ObjectInputGlue in_Renamed)
		{
			fMessage = (com.melsabex.isengard.message.AMessage) in_Renamed.readObject();
		}
	}
}
