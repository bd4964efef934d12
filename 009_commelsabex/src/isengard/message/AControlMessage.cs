/*
 * Abstract base for messages that are marked low latency as soon as they are constructed.
 */
using com.melsabex.isengard.message;

namespace com.melsabex.isengard.message
{
    public abstract class AControlMessage : AMessage
    {
        public AControlMessage() : base()
        {
            setLowLatency();
	    }
    }
}
