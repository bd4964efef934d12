namespace com.melsabex.isengard.postofficehub.link
{
	/// <summary>
	/// Constants of the isengard wire protocol shared by both ends of a link.
	/// </summary>
	public abstract class KIsengardConstants
	{
		/// <summary>
		/// The protocol version a client sends after kOp_IsengardProtocol. Version 2 is the one
		/// whose clients send the serialization mode byte (KHandshakeOpcodes, "v2 Client") and
		/// whose object streams carry IsengardObjectStreamConstants.kCurrentVersion.
		/// </summary>
		public const int kIsengardProtocolVersion = 2;

		protected KIsengardConstants()
		{
		}
	}
}
