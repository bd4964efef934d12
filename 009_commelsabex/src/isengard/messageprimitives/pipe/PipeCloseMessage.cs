/*
 * A control message that asks the peer endpoint to close, or acknowledges a close that this end
 * started.
 */
namespace com.melsabex.isengard.messageprimitives.pipe
{
    public class PipeCloseMessage:com.melsabex.isengard.message.AControlMessage
	{
        override public System.String ToString()
        {
            return base.ToString() + "PipeCloseMessage";
        }
        private const long serialVersionUID = 6843939566735418579;
    }
}
