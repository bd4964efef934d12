using com.melsabex.util.feedback;

namespace com.melsabex.isengard.postofficehub.link.v1
{
    /// <summary>
    /// This is a base class for the workers that move messages through a transport. Subclasses
    /// supply deliverNextMessage().
    /// </summary>
    public abstract class AMessageDeliveryTask
    {
        /// <summary>Creates the worker class.
        /// </summary>
        /// <param name="transport">The transport for delivery.
        /// </param>
        /// <param name="module">The module.
        /// </param>
        public AMessageDeliveryTask(ABaseTransport transport, Module module) 
        {
            fTransport = transport;
            fFeedback = transport.getFeedbackChannel();
            // The trace setting is captured once, so later changes to the feedback level do not
            // affect this task.
            fIsTraceEnabled = transport.getFeedbackChannel().isTraceEnabled(module);
        }

        ///<summary>Will delivery of messages from the Transport be allowed to continue 
        ///(true) or terminated (false).</summary> 
        public bool shouldContinueDelivery()
        {
            return fShouldContinueDelivery;
        }

        /// <summary>Allows delivery to continue</summary>
        protected internal void setContinueDelivery()
        {
            lock (this)
            {
                fShouldContinueDelivery = true;
            }
        }

        /// <summary>Stops delivery (closing the connection)</summary>
        protected internal void setStopDelivery()
        {
            lock (this)
            {
                fShouldContinueDelivery = false;
            }
        }

        protected internal ABaseTransport getTransport()
        {
            return fTransport;
        }

        /// <summary>Returns trur if the transport is closed.</summary> 
        protected internal virtual bool isTransportClosed()
        {
            // This takes the same monitor that close() holds while setting the flag, so the result
            // reflects a completed flag change.
            lock (fTransport) //synchronized
            {
                return fTransport.isClosed();
            }
        }

        protected internal IModuleFeedbackChannel getFeedbackChannel()
        {
            return fFeedback;
        }

        protected internal bool fIsTraceEnabled;


        private ABaseTransport fTransport;
        private IModuleFeedbackChannel fFeedback;
        /// <summary>
        /// This starts false, so delivery is not allowed until setContinueDelivery() is called.
        /// </summary>
        private volatile bool fShouldContinueDelivery;

        public abstract int deliverNextMessage(bool waitForData);
    }
}
