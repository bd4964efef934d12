using com.melsabex.util;
namespace com.melsabex.jip
{
    /// <summary>
    /// Command IDs used during the handshake, kept apart from the numbering of the version-specific
    /// opcodes.
    /// </summary>
    public abstract class KJIPHandshake
    {
        ///////////////////////////////////////////////////////////////////////////
        // Command IDs
        ///////////////////////////////////////////////////////////////////////////
        public const int kOp_hello = 17;
        public const int kOp_version = 18;
        public const int kOp_acknowledge = 19;
        public const int kOp_failure = 20;
        
        // ... no need for instances of this class
        protected KJIPHandshake()
        {
        }
    } // class KJIPHandshake
} // namespace com.melsabex.jip
