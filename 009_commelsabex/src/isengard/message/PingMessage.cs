using com.melsabex.isengard.message;

namespace com.melsabex.isengard.message
{
    /// <summary>This message can be sent between hub and post officies to detect if
    /// the connection is alive or not.
    /// </summary>
    public class PingMessage : AControlMessage
    {
        /// <summary>
        /// Kept as a field only; .NET serialization does not read it.
        /// </summary>
        private const long serialVersionUID = 7589781676667516187L;

        public PingMessage()
        {
        }

        public override string ToString()
        {
            // Appends to the base text, which still reads UnknownMessageType.
            return base.ToString() + "[PingMessage]";
        }
    }
}
