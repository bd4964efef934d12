using System.Reflection;
using com.melsabex.util.exception;

namespace com.melsabex.isengard.messageprimitives.stream
{
    using System;
    using com.melsabex.dotnetglue.java.lang;
    using com.melsabex.dotnetglue.java.lang.reflect;
    using com.melsabex.dotnetglue.java.util;
    using AMessage = com.melsabex.isengard.message.AMessage;
    using MessageUndeliverableException = com.melsabex.isengard.message.MessageUndeliverableException;
    using MessageService = com.melsabex.isengard.messageprimitives.service.MessageService;
    using MessageServiceFactory = com.melsabex.isengard.messageprimitives.service.MessageServiceFactory;
    using Address = com.melsabex.isengard.postoffice.Address;
    using IPostOfficeNotification = com.melsabex.isengard.postoffice.IPostOfficeNotification;
    using PostOffice = com.melsabex.isengard.postoffice.PostOffice;
    using PostOfficeSpecifier = com.melsabex.isengard.postoffice.PostOfficeSpecifier;
    using IConstructorExternalizable = com.melsabex.util.io.IConstructorExternalizable;

    /// <summary> A MessageStreamPublisher allows arbitrary objects to be streamed to any number
    /// of latent subscribers.  [Latent, because they may not necessarily be able
    /// to access the object in any way, since after this class sends out the
    /// message, it doesn't keep ownership of it.]  An object is streamed by
    /// sending its itself out to a stream as data:
    /// 
    /// <PRE>
    /// MessageStreamPublisher fStream = new MessageStreamPublisher(this,ISomething);
    /// ISomething fSomething = (ISomething)fStream.getPublisher();
    /// </PRE>
    /// <p>
    /// 
    /// Then the other end of the stream pops into existence and subscribes by using
    /// the following code:
    /// <P>
    /// 
    /// <PRE>
    /// AStreamSubscriber fSubscriber = new AStreamSubscriber(this);
    /// IMessageStreamPublisherService fService = fSubscriber.getMessageStreamPublisherService(fServiceAddress);
    /// fSubscriber.subscribeTo(fServiceAddress,fService.getInterfaceName());
    /// </PRE>
    /// <p>
    /// 
    /// Methods called on the proxy object returned by getPublisher() will then be
    /// called on the HandlerClass occupying the subscriber [latent stream end] space.
    /// A single method is shown here, it is the responsibility of the
    /// MessageStreamPublisher subscriber to inform the publisher about how many of
    /// methods may be called on it with what kind of interface.
    /// <BR>
    /// The streaming criterion is satisfied using this class for the client and the
    /// publisher.
    /// 
    /// 
    /// </summary>
    /// <seealso cref="MessageStreamSubscriber">
    /// </seealso>
    /// <seealso cref="IMessageStreamPublisherService">
    /// </seealso>
    public class MessageStreamPublisher : MessageService, IMessageStreamPublisherService, InvocationHandlerGlue, IPostOfficeNotification
    {
        /// <summary> The subscribers that will receive this Publisher's calls.
        /// 
        /// Note - this member is only replaced, under the lock, and is read without
        /// it.  Thus it should be copied after its first access
        /// </summary>
        private volatile ArrayListGlue fSubscribers = new ArrayListGlue();

        /// <summary> The interface class that this class is publishing.
        /// 
        /// </summary>
        private System.Type fInterface;

        /// <summary> The interface version that this class is publishing.
        /// 
        /// </summary>
        private int fInterfaceVersion;

        /// <summary> The <code>fPublisher</code> member variable hold a proxy object that
        /// implements the interface, and can be called with Java methods.
        /// The calls would ordinarily be routed to the subscribing objects
        /// with instances of the same interface, and proper call handling
        /// mechanisms.
        /// 
        /// </summary>
        private System.Object fPublisher;

        /// <summary> Constructor, sets up the <CODE>fPublisher</CODE> to point at the
        /// <CODE>this</CODE> via <CODE>setInvocationHandler</CODE>. This constructor
        /// must be called by all subclasses in order to initialize their dynamic
        /// proxies which give the invocation handler capabilities.
        /// 
        /// </summary>
        /// <param name="publishInterface">the interface being published
        /// </param>
        /// <exception cref="InvalidIsengardInterface">
        /// when the interface publishInterface doesn't
        /// implement MessageStreamPublisher
        /// </exception>
        public MessageStreamPublisher(PostOffice po, System.Type publishInterface)
            : base(po)
        {
            // Registers this object as the handler for the subscription service interface before
            // any other setup.
            initialize(typeof(IMessageStreamPublisherService), this);

            fInterface = publishInterface;
            // The version is fixed at construction and is stamped on every MethodCallMessage this
            // publisher sends.
            fInterfaceVersion = InterfaceUtilities.getInterfaceVersion(publishInterface);
            // Calls on the proxy are routed to invoke on this object, which streams them to
            // subscribers.
            fPublisher = ProxyGlue.newProxyInstance(ClassGlue.getClassLoader(publishInterface),
                                                    new System.Type[] { publishInterface }, this);

            // Post office notifications let postOfficeRemoved drop subscribers whose post office
            // disappears.
            receivePostOfficeNotification(this);
        }

        /// <summary> Accessor method for the publisher instance.
        /// 
        /// </summary>
        /// <returns> the publisher object, through which method calls stream
        /// invocations
        /// </returns>
        public virtual System.Object getPublisher()
        {
            return fPublisher;
        }

        /// <summary> Accessor for Raw Publisher</summary>
        public virtual IRawStreamPublisher getRawPublisher()
        {
            // A new proxy is created on each call; all of them route to this same publisher.
            IRawStreamPublisher raw =
                (IRawStreamPublisher)
                ProxyGlue.newProxyInstance(ClassGlue.getClassLoader(typeof(IRawStreamPublisher)),
                                           new System.Type[] { typeof(IRawStreamPublisher) }, this);
            return raw;
        }

        /// <summary> The close method of the MessageStreamPublisher class shall send out the
        /// <CODE>StreamCloseMessage</CODE> to servicing sinks before allowing
        /// the <CODE>Mailbox</CODE> to close.
        /// 
        /// </summary>
        public override void close()
        {
            // The close message is sent only when subscribers exist; with none, nothing is sent.
            if (fSubscribers.size() > 0)
            {
                sendMessage(new StreamCloseMessage());
            }
            // Notification is cancelled before the base closes, so no removal callback arrives for
            // a closed publisher.
            cancelPostOfficeNotification(this);
            base.close();
        }

        /// <summary> This method acquire the interface name that the current
        /// MessageStreamPublisher is implementing.
        /// 
        /// </summary>
        /// <returns> the interface name for this publisher
        /// 
        /// </returns>
        public virtual System.String getInterfaceName()
        {
            return fInterface.FullName;
        }

        /// <summary> This is a standard Proxy invoke.  Doesn't have to be redefined in
        /// descendants.
        /// </summary>
        /// <param name="proxy">the proxy the call was made on
        /// </param>
        /// <param name="method">the method being called
        /// </param>
        /// <param name="args">the method's parameters
        /// </param>
        /// <returns> Null
        /// </returns>
        public virtual System.Object invoke(System.Object proxy, MethodInfo method, System.Object[] args)
        {
            // Every proxied method is treated as one-way, so callers always get null, even for
            // non-void methods.
            sendData(method, args);
            return null;
        }

        /// <summary> Adds a subscriber to the stream; publishing starts with the first
        /// subscriber.
        /// </summary>
        /// <param name="address">the address of the subscriber
        /// </param>
        private void subscribeToStreamInternal(Address address)
        {
            lock (this)
            {
                /*
                * Thread-safety is ensured by copying the array, modifying the copy,
                * and atomically switching the fSubscribers reference to the modified
                * copy.
                */
                ArrayListGlue list = new ArrayListGlue(fSubscribers);
                // The same address added twice appears twice and receives each message twice.
                list.add(address);
                // Readers holding the old list are unaffected because the change is made on a copy
                // that then replaces the reference.
                fSubscribers = list;
                /* if we are the only one, then start publishing */
                if (fSubscribers.size() == 1)
                {
                    // Publishing starts only on the change from zero to one subscriber, not on
                    // later additions.
                    startPublishing();
                }
            }
        }

        /// <summary> Removes a subscriber from the stream; publishing stops when no
        /// subscriber is left.
        /// </summary>
        /// <param name="address">the address of the subscriber
        /// </param>
        private void unsubscribeToStreamInternal(Address address)
        {
            lock (this)
            {
                ArrayListGlue list = new ArrayListGlue(fSubscribers);
                // Removes one occurrence of the address; an address that is not present leaves the
                // list unchanged.
                list.remove(address);
                fSubscribers = list;
                if (fSubscribers.size() == 0)
                {
                    // Publishing stops only on the change to zero subscribers.
                    stopPublishing();
                }
            }
        }

        /// <summary> Send a message to each subscriber, or remove the subscriber from the list
        /// if cannot be delivered.
        /// 
        /// </summary>
        /// <param name="message">the message to send
        /// </param>
        private void sendMessage(AMessage message)
        {
            // Works on the list reference current at entry; later subscribe or unsubscribe calls
            // replace the reference but do not affect this loop.
            ArrayListGlue list = fSubscribers; // Take it locally, so locking doesn't occur
            System.Int32 count = list.size();
            if (count == 0)
            {
                return; // Saves some overhead and cycles for an unused publisher
            }
            else
            {
                // Undeliverable entries are unsubscribed through the locked copy-and-replace
                // path, so this local list is not modified during the loop.
                for (int i = 0; i < list.size(); i++)
                {
                    Address address = (Address)list.getValue(i);
                    try
                    {
                        sendMessage(message, address);
                    }
                    catch (MessageUndeliverableException mue)
                    {
                        // The subscriber is removed from the shared list under the lock, which
                        // also stops publishing when no subscriber is left.
                        unsubscribeToStreamInternal(address);
                        continue;
                    }
                }
            }
        }

        /// <summary> Creates a <CODE>MethodCallMessage</CODE> from which a remote call can occurr.
        /// All calls to message stream's publisher get relayed to the message stream's
        /// subscriber's via this method.<BR>
        /// </summary>
        /// <param name="method">Method to call
        /// </param>
        /// <param name="params">parameters to the method.</param>
        protected internal virtual void sendData(MethodInfo method, object[] params_Renamed)
        {
            // A fresh message is built for each call and the same instance is sent to every
            // subscriber.
            AMessage message = new MethodCallMessage(method, fInterfaceVersion, params_Renamed);
            sendMessage(message);
        }

        /// <summary> Called when the subscriptions are finished; does nothing in this class.
        /// </summary>
        public virtual void SubscriptionsFinished()
        {
        }

        /// <summary> Returns whether anyone is subscribed to this stream.  The idea being that an
        /// efficent publisher shoudn't waste it's time proxying if there are no subscribers.
        /// 
        /// </summary>
        /// <returns> whether the publisher has at least one subscriber.
        /// </returns>
        public virtual bool shouldPublish()
        {
            // Reflects the list at the moment of the call, so a subscriber may join or leave right
            // after it returns.
            if (fSubscribers.size() > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// This is a hook function for those services that want to override the empty
        /// value to be returned to the subscriber.  
        /// Derived classes may redefine this method.
        /// </summary>
        /// <returns></returns>
        protected internal virtual System.Object replyToSubscription()
        {
            return null;
        }

        /// <summary> This message defines the behavior of a publisher who receives a subscription
        /// to this stream from a source.  The publisher returns an Object the subscriber
        /// may want to use to make future remote requests.
        /// 
        /// </summary>
        /// <param name="address">who wants to subscribe.
        /// </param>
        /// <returns> See MessageStreamPublisher.replyToSubscription(see return value),
        /// unless overridden to return a secondary object.
        /// </returns>
        /// <seealso cref="Object">
        /// </seealso>
        public virtual System.Object subscribeToStream(Address address)
        {
            subscribeToStreamInternal(address);
            // The subscriber is added before the reply is built, so it is already counted when
            // replyToSubscription runs.
            return replyToSubscription();
        }

        /// <summary> Removes a subscription.
        /// Derived classes may redefine this method.
        /// </summary>
        /// <param name="address">who wants unsubscribe.
        /// </param>
        public virtual void unsubscribeToStream(Address address)
        {
            unsubscribeToStreamInternal(address);
        }

        /// <summary>
        /// This is a hook function used to call when publishing starts.
        /// Derived classes may redefine this method.
        /// </summary>
        protected internal virtual void startPublishing()
        {

        }

        /// <summary>
        /// This is a hook function used to call when publishing stops.
        /// Derived classes may redefine this method.
        /// </summary>
        protected internal virtual void stopPublishing()
        { }

        /// <summary>
        /// Get the IMessageStreamPublisherService interface for a given address
        /// </summary>
        /// <param name="po">Post office to look at.</param>
        /// <param name="address">Address to look at.</param>
        /// <returns></returns>
        public static IMessageStreamPublisherService getInterface(PostOffice po, Address address)
        {
            return (IMessageStreamPublisherService)
                   MessageServiceFactory.getService(po, typeof(IMessageStreamPublisherService), address);
        }

        /// <summary>
        /// Not used.
        /// </summary>
        public virtual void postOfficeAdded(PostOfficeSpecifier postOffice)
        { }

        /// <summary>
        /// When a PostOffice with a specifier gets removed, we need to remove any  
        /// subscriptions for that Postoffice
        /// </summary>
        /// <param name="postOffice">The PostOffice that wants to disconnect.</param>
        public virtual void postOfficeRemoved(PostOfficeSpecifier postOffice)
        {
            /* it's mainly for subscriber's who may be a victim of this */
            Address[] addresses;
            // The snapshot is taken under the list's lock, and unsubscribing happens outside it.
            lock (fSubscribers)
            {
                object[] temp = new Address[fSubscribers.size()];
                addresses = (Address[])fSubscribers.toArray(temp);
            }
            // Every subscriber whose address belongs to the removed post office is unsubscribed,
            // which can stop publishing if none remain.
            for (int i = 0; i < addresses.Length; i++)
            {
                if (addresses[i].getPostOffice().Equals(postOffice))
                {
                    unsubscribeToStreamInternal(addresses[i]);
                }
            }
        }
    }
}
