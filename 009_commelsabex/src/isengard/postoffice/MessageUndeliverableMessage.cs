using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
using ExternalizableGlue = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
using SerializableGlue = com.melsabex.dotnetglue.java.io.SerializableGlue;
using AControlMessage = com.melsabex.isengard.message.AControlMessage;
using AMessage = com.melsabex.isengard.message.AMessage;

namespace com.melsabex.isengard.postoffice
{
	/// <summary>Message sent to a post office notifying it that a message was undeliverable so the
	/// destinations specified in the message can receive notification that it was undeliverable.
	/// </summary>
	public class MessageUndeliverableMessage:AControlMessage
	{
		/// <summary>used for serialization</summary>
		private const long serialVersionUID = 820182987826114183L;
		/// <summary>the message we tried to send</summary>
		private AMessage fMessage;
		/// <summary> the address of the message we tried to send</summary>
		private Address fAddress;
		/// <summary>the reason that the message could not be delivered</summary>
		private System.String fReason;
		/// <summary>the exception that caused the error</summary>
		private System.Exception fException;

		/// <summary> Constructs a new MessageUndeliverableMessage with no parameters
		/// </summary>
		public MessageUndeliverableMessage()
		{
			// As with the other control messages, the hub delivers this one directly, including
			// instances built for deserialization.
			setHubShouldDirectDeliver( true );
		}
		
		/// <summary> Constructs a new MessageUndeliverableMessage with the specified parameters</summary>
		/// <param name="reason">the reason the message could not be delivered</param>
		/// <param name="t">the exception that caused the message to be undelivered.</param>
		public MessageUndeliverableMessage(System.String reason, System.Exception t) : this()
		{
			fReason = reason;
			fException = t;
		}
		
		/// <summary> Constructs a new MessageUndeliverableMessage with the specified
		/// parameters
		/// </summary>
		/// <param name="message">the message we tried to send</param>
		/// <param name="address">the address we tried to send it to</param>
		/// <param name="reason">the reason the message could not be delivered</param>
		/// <param name="t">the exception that caused the message to be undelivered</param>
		public MessageUndeliverableMessage(AMessage message, Address address, System.String reason, System.Exception t):this(reason, t)
		{
			fMessage = message;
			fAddress = address;
		}
		
		/// <summary> Get the message we tried to send
		/// 
		/// </summary>
		/// <returns> the message we tried to send, or null if the message could not be externalized
		/// </returns>
		public virtual AMessage getMessage()
		{
			return fMessage;
		}
		
		/// <summary> Return the address we tried to send the message to
		/// 
		/// </summary>
		/// <returns> the address we tried to send the message to
		/// </returns>
		public virtual Address getAddress()
		{
			return fAddress;
		}
		
		/// <summary> Get the reason the message was undeliverable
		/// 
		/// </summary>
		/// <returns> the reason the message was undeliverable
		/// </returns>
		public virtual System.String getReason()
		{
			return fReason;
		}
		
		/// <summary> the exception that caused the message to be undelivered
		/// 
		/// </summary>
		/// <returns> the exception, or null if exception unknown
		/// </returns>
		public virtual System.Exception getException()
		{
			return fException;
		}
		
		
		public override void  readExternal(ObjectInputGlue in_Renamed)
		{
			base.readExternal(in_Renamed);
			fMessage = (AMessage) in_Renamed.readObject();
			fAddress = (Address) in_Renamed.readObject();
			// A null reason written with writeUTF may not round-trip, so the reason should be set
			// before this message is sent.
			fReason = in_Renamed.readUTF();
			fException = (System.Exception) in_Renamed.readObject();
		}
		
		/// <summary>
		/// The write order here must match readExternal: base fields, message, address, reason,
		/// exception.
		/// </summary>
		public override void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			base.writeExternal(out_Renamed);
			out_Renamed.writeObject(fMessage);
			out_Renamed.writeObject(fAddress);
			out_Renamed.writeUTF(fReason);
			out_Renamed.writeObject(fException);
		}
		
		public override System.String ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(base.ToString());
			sb.Append(" MessageUndeliverableMessage: {");
			if (fMessage != null)
			{
				// The failed message is shown in the context of the address it was sent to; the
				// exception is left out of this text.
				sb.Append(fMessage.toString(fAddress));
			}
			else
			{
				sb.Append("<null message>");
			}
			
			sb.Append("} Reason: ");
			sb.Append(fReason);
			
			return sb.ToString();
		}
	}
}
