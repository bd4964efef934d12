/*
 * A control message a client endpoint sends to connect; the receiving endpoint takes its source
 * address as the peer.
 */
namespace com.melsabex.isengard.messageprimitives.pipe
{
    public class PipeOpenMessage:com.melsabex.isengard.message.AControlMessage
	{
		private const long serialVersionUID = -6410916292250631452;

        public override string ToString()
        {
            return base.ToString() + "PipeOpenMessage";
        }
        
        public PipeOpenMessage():base()
        {
        }
    }
}
