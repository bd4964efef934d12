using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
using AControlMessage = com.melsabex.isengard.message.AControlMessage;

namespace com.melsabex.isengard.postoffice
{
	/// <summary>Message sent to a post office notifying its mailbox owner that a corrupted message
	/// was received</summary>
	public class CorruptedMessage:AControlMessage
	{
		
		/// <summary>used for serialization.</summary>
		private const long serialVersionUID = 1L;
		/// <summary>The exception that was in the corrupted message</summary>
		private System.Exception fException;
		
		/// <summary> Constructs a new CorruptedMessage with no exception.</summary>
		public CorruptedMessage()
		{
			// Control messages of this kind are flagged for direct delivery by the hub from
			// creation on, including the no-argument form used to deserialize.
			setHubShouldDirectDeliver( true );
		}
		
		/// <summary> Constructs a new CorruptedMessage with the specified exception.</summary>
		/// <param name="t">the exception that was caused when receiving the corrupted message</param>
		public CorruptedMessage(System.Exception t) : this()
		{
			fException = t;
		}

		/// <summary> Return the exception that was in the corrupted message</summary>
		public virtual System.Exception getException()
		{
			return fException;
		}
		

		public override void  readExternal(ObjectInputGlue in_Renamed)
		{
			// The base fields are read first, the same order in which writeExternal writes them.
			base.readExternal(in_Renamed);
			fException = (System.Exception) in_Renamed.readObject();
		}
		

		public override void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			base.writeExternal(out_Renamed);
			out_Renamed.writeObject(fException);
		}
		

		public override System.String ToString()
		{
			// A message with no exception prints as "CorruptedMessage: " followed by nothing.
			return "CorruptedMessage: " + fException;
		}
	}
}
