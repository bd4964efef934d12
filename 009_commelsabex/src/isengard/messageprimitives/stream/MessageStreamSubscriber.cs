namespace com.melsabex.isengard.messageprimitives.stream
{
    using System;
    using com.melsabex.dotnetglue.java.lang;
    using AMessage = com.melsabex.isengard.message.AMessage;
    using AControlMessage = com.melsabex.isengard.message.AControlMessage;
    using MethodCallMessage = com.melsabex.isengard.messageprimitives.MethodCallMessage;
    using MethodCallUtilities = com.melsabex.isengard.messageprimitives.MethodCallUtilities;
    using Module = com.melsabex.util.feedback.Module;
    using Address = com.melsabex.isengard.postoffice.Address;
    using Mailbox = com.melsabex.isengard.postoffice.Mailbox;
    using IPostOfficeNotification = com.melsabex.isengard.postoffice.IPostOfficeNotification;
    using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
    using PostOfficeSpecifier = com.melsabex.isengard.postoffice.PostOfficeSpecifier;
    using Assertion = com.melsabex.wilyassert.Assertion;

    /// <summary> A MessageStreamSubscriber is the class which subscribes remotely to some
    /// streaming publisher.  To use the class you might do the following:
    /// 
    /// <pre>
    /// AStreamSubscriber subscriber = new AStreamSubscriber(po);
    /// subscriber.subscribeTo(serviceAddress,ISomething.class.getName(),fUnexpectedExceptionConsumer);
    /// </pre>
    /// 
    /// The member variable <CODE>ISomething</CODE> will now being receiving all
    /// streamed messages.  The other half of this streaming method relies on:
    /// 
    /// <pre>
    /// MessageStreamPublisher stream = new MessageStreamPublisher(po,ISomething.class);
    /// ISomething thingToPublish = (ISomething) stream.getPublisher();
    /// thingToPublish.foo();
    /// </pre>
    /// 
    /// The stream subscriber can only publish messages to things that
    /// are defined by interfaces, as a proxy object implementing the
    /// interfaces is the member that is being streamed. Thus a proxy
    /// object that is available in advance
    /// <pre>
    /// AProxy thingAvailable = new AProxy();
    /// subscriber.subscribeTo(serviceAddress,ISomething.class.getName(),fUnexpectedExceptionConsumer, thingAvailable);
    /// </pre>
    /// makes it possible to stream mes.foo() messages.
    /// 
    /// </summary>
    /// <seealso cref="MessageStreamPublisher">
    /// </seealso>
    /// <seealso cref="IMessageStreamPublisherService">
    /// </seealso>
    public class MessageStreamSubscriber : Mailbox, IPostOfficeNotification
    {
        /// <summary> This member is the address of the publisher for the current stream.
        /// 
        /// </summary>
        private volatile Address fSubscribedTo;

        /// <summary> This member is the callHandler which will be used to handle the
        /// multiple method calls that will be received from the streaming
        /// publisher.
        /// 
        /// </summary>
        private IMessageStream fCallHandler;

        /// <summary> Constructs an instance of a StreamSubscriber for the postoffice.
        /// 
        /// </summary>
        /// <param name="po">the PostOffice that the subscriber wants to hook on
        /// </param>
        /// <exception cref="InvalidIsengardInterface">
        /// when an interface the publisher working with
        /// does not implement IMessageStreamPublisherService
        /// </exception>
        public MessageStreamSubscriber(PostOffice po)
            : base(po)
        {
            // Notifications let postOfficeRemoved end the subscription when the publisher's post
            // office disappears.
            receivePostOfficeNotification(this);
        }

        /// <summary> The way the Subscriber instructs the publisher to begin sending some
        /// stream of "method calls" to it.  The call back "hanlder" is supplied
        /// implementing that interface.
        /// 
        /// </summary>
        /// <param name="streamAddress">the address of the publisher postoffice
        /// </param>
        /// <param name="callHandler">the proxy object implementing the stream interface
        /// </param>
        public virtual void subscribeTo(Address streamAddress, IMessageStream callHandler)
        {
            // Only one subscription at a time is allowed; call unsubscribe before subscribing to
            // another stream.
            Assertion.melsabexAssert(fSubscribedTo == null);
            IMessageStreamPublisherService fPublisher = MessageStreamPublisher.getInterface(getPostOffice(), streamAddress);
            System.String fInterfaceName = fPublisher.getInterfaceName();
            /*
            * Check that this handler has the correct interface.
            */
            try
            {
                System.Type callHandlerClass =
                    callHandler.GetType();
                // The published interface is loaded by name through the handler's own class
                // loader.
                System.Type publishedClass =
                    ClassGlue.getClassLoader(callHandlerClass).loadClass(fInterfaceName);
                // Raw method handlers are exempt from the interface check because they receive
                // every call generically.
                if (!publishedClass.IsAssignableFrom(callHandlerClass) && !(callHandler is IRawMethodHandler))
                {
                    throw new System.InvalidCastException("Stream handler " + callHandler.GetType().FullName + " does not implement published interface " + publishedClass.FullName);
                }
            }
            catch (System.TypeLoadException tnfe)
            {
                // An interface name that cannot be loaded is reported as ApplicationException
                // carrying only the message.
                throw new System.ApplicationException(tnfe.Message);
            }

            // Local state and the invocation handler are set before the publisher is asked to
            // subscribe, so the first streamed calls already find a handler.
            fSubscribedTo = streamAddress;
            fCallHandler = callHandler;
            setInvocationHandler(callHandler);
            fPublisher.subscribeToStream(getAddress());
        }

        /// <summary> the way the Subscriber instructs the publisher to stop sending messages
        /// to them.
        /// 
        /// </summary>
        public virtual void unsubscribe()
        {
            // A local copy of the volatile field keeps the null check and its use consistent.
            Address subscribedTo = fSubscribedTo;
            if (subscribedTo != null)
            {
                IMessageStreamPublisherService publisherService = MessageStreamPublisher.getInterface(getPostOffice(), subscribedTo);
                try
                {
                    // Connection failures are ignored, so the local subscription is cleared even
                    // when the publisher is unreachable.
                    publisherService.unsubscribeToStream(getAddress());
                }
                catch (ConnectionException ex)
                {
                }
                fSubscribedTo = null;
            }
        }

        /// <summary> The close method of the MessageStreamSubscriber class closes the Mailbox connected
        /// to the MessageStreamSubscriber.
        /// <p>
        /// The subscriber's close method unsubscribes, and gets ready to recieve future
        /// messages from a different publisher.
        /// 
        /// </summary>
        public override void close()
        {
            // The subscriber unsubscribes first, while the mailbox is still open, then stops
            // notifications, then closes.
            unsubscribe();
            cancelPostOfficeNotification(this);
            base.close();
        }

        /// <summary> Called when the subscriber gets the message saying that the publisher is
        /// about to stop sending messages either because the service was closed or
        /// def. because the subscriber unsubscribed
        /// this method sets the fSubscribedTo address to null and calls the hook
        /// for derived classes.
        /// </summary>
        private void publisherStoppedInternal()
        {
            // Clearing the address allows a new subscribeTo call to pass its assertion.
            fSubscribedTo = null;
            publisherStopped();
        }

        /// <summary> This method is the getter method for the address of the publisher.
        /// 
        /// </summary>
        /// <returns> the Address of the publisher
        /// </returns>
        public virtual Address getPublisherAddress()
        {
            return fSubscribedTo;
        }

        /// <summary> Hook method, called if the call back handler is notified that the
        /// stream publisher is stopping.
        /// </summary>
        protected internal virtual void publisherStopped()
        {
        }

        private static Module sModule = new Module("MessageStreamSubscriber");

        /// <summary>
        /// Derived callbacks use this to receive the messages delivered
        /// </summary>
        /// <param name="message"></param>
        public override void receiveMessage(AMessage message)
        {
            // Control messages never reach the call handler. Only StreamCloseMessage is acted on,
            // and the others are dropped.
            if (message is AControlMessage)
            {
                if (message is StreamCloseMessage)
                {
                    publisherStoppedInternal();
                }
                return;
            }
            // Any non-control message is assumed to be a method call. Another type throws
            // InvalidCastException here, outside the try.
            MethodCallMessage methodCallMessage = (MethodCallMessage)message;
            try
            {
                // Handler exceptions are logged rather than rethrown, so one failing call does not
                // stop the stream.
                MethodCallUtilities.callInterface(fCallHandler, methodCallMessage);
            }
            catch (Exception t)
            {
                getFeedbackChannel().error(sModule, "Caught exception while handling stream message.", t);
            }
        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <param name="postOffice"></param>
        public virtual void postOfficeAdded(PostOfficeSpecifier postOffice)
        { }

        /// <summary>
        /// Used for cleaning up subscriptions that suddelny hit the wall
        /// </summary>
        /// <param name="postOffice"></param>
        public virtual void postOfficeRemoved(PostOfficeSpecifier postOffice)
        {
            /* cancel any service that is connections to the same postoffice */
            Address subscribedTo = fSubscribedTo;
            // The subscription ends only when the removed post office is the one hosting the
            // current publisher.
            if ((subscribedTo != null) && (postOffice.Equals(subscribedTo.getPostOffice())))
            {
                publisherStoppedInternal();
            }
        }
    }
}
