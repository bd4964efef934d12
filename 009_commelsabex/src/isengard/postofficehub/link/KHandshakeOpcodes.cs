namespace com.melsabex.isengard.postofficehub.link
{
	// Warning! if you change anything in this interface, make sure you revisit the
	// javascript library
    public abstract class KHandshakeOpcodes
    {
        /// <summary>
        /// These values go over the wire and must stay in step with the other implementations of
        /// the handshake.
        /// </summary>
        public const int kOp_hello = 17;
        public const int kOp_IsengardProtocol = 32;
        // Below are v2 Client supported opCodes
        public const int kOp_ImplicitJavaSerializeMode = 48;
        public const int kOp_ExplicitSerializeMode = 49;

        protected KHandshakeOpcodes()
        {
        }
    }
}
