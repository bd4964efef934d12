/*
 * Base for connectors that run on their own thread and let other threads wait until route
 * establishment ends. A waiter calls blockUntilRouteEstablished, which blocks on a latch; the
 * connector then calls notifyThreadBlockedOnRouteEstablishment, which records whether an error
 * occurred and releases the latch.
 */
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.isengard.util.parameter;
using com.melsabex.isengard.util.thread;
using com.melsabex.util.feedback;
using System.Threading;

namespace com.melsabex.isengard.postofficehub.link.v1
{
    public abstract class ARouteConnector : AThreadedExecutable
    {
        public ARouteConnector(ABaseTransport transport)
        {
            CheckParameter.notNull("Transport", transport);
            fTransport = transport;
            fFeedback = transport.getFeedbackChannel();
            fLetRouteEstablish = new Latch();
        }

        /// <summary>Blocks the invoking thread until notfyRouteEstablished() has been called.</summary>
        public bool blockUntilRouteEstablished()
        {
            // The connector's own execution thread skips the wait and reads the flag as it stands.
            if (!isInvokingThreadSameAsExecutionThread())
            {
                try
                {
                    // If interrupted, the wait ends early and the flag may not yet hold an
                    // outcome.
                    fLetRouteEstablish.acquire();
                }
                catch (ThreadInterruptedException t)
                {
                    //nothing (return to loop)
                }
            }
            // True means establishment failed; false means success or no report yet.
            return fErrorOccurredOnEstablish;
        }

        /// <summary>Releases a thread blocked in blockUntilRouteEstablished().</summary>
        protected internal void notifyThreadBlockedOnRouteEstablishment(bool errorOccurred)
        {
            lock (this)
            {
                // The flag is written before the release so the woken thread reads the reported
                // outcome.
                fErrorOccurredOnEstablish = errorOccurred;
            }
            fLetRouteEstablish.release();
        }


        protected internal ABaseTransport getTransport()
        {
            return fTransport;
        }

        protected internal IModuleFeedbackChannel getFeedbackChannel()
        {
            return fFeedback;
        }
        private ABaseTransport fTransport;
        private IModuleFeedbackChannel fFeedback;

        private Latch fLetRouteEstablish;
        private volatile bool fErrorOccurredOnEstablish;
    }
}
