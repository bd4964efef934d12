using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;

using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.isengard.api;
using com.melsabex.isengard.hub.transport.support;
using com.melsabex.isengard.message;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.util.io;
using com.melsabex.isengard.util.parameter;
using com.melsabex.util.clock;
using com.melsabex.util.feedback;
using com.melsabex.util.io;
using com.melsabex.util.obfuscation;
using com.melsabex.util.thread;
using com.melsabex.wilyassert;

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace com.melsabex.isengard.postofficehub.link.v1
{

    /// <summary>The common base-class of all Isengard Transports.  It implements a simplified OSI model common to all Isengard Transports.  <br>
    /// <br>
    /// This layer:
    /// 
    /// • implements the data link layer of the OSI model
    /// • implements the Isengard handshake portions of the session layer
    /// • initializes the sending and receive threads
    /// • initializes the outgoing message queue
    /// 
    /// </summary>
    public abstract class ABaseTransport : IRemoteTransport, IRouteTransport
    {
        /// <summary>
        /// Read once when the class is loaded; later changes to the property have no effect. The
        /// default is 10000 ms (kWaitTimeInMilliseconds).
        /// </summary>
        private static readonly long sOfferTimeout = getOfferTimeout();

        /// <summary>
        /// Read once when the class is loaded. The default is 120000 ms (kDeliveryMaxTime).
        /// </summary>
        private static readonly long sDeliveryTimeout = getDeliveryTimeout();

        /// <summary>
        /// This must stay declared after sDeliveryTimeout, because static initializers run in
        /// textual order and the value would otherwise be computed from 0. Example: 120000 / 5 =
        /// 24000 ms between stall checks.
        /// </summary>
        private static readonly long sDeliveryCheckInterval = sDeliveryTimeout / 5;

        /// <summary>The module for this class's feedback output</summary>
        public static readonly Module sModule = new Module("Transport");

        /// <summary>
        /// This is volatile so isClosed() can be read without the lock. Writes happen under
        /// lock(this) in close(), so only the first caller does the teardown.
        /// </summary>
        private volatile bool fIsClosed;
        private BoundedChannel fTransmitChannel;
        private PostOfficeHub fPostOfficeHub;

        private Stream fInputStream, fOutputStream;
        private String fNodeName;
        private IThreadFactory fThreadFactory;

        private TransportConfiguration fTransportConfig;
        private IModuleFeedbackChannel fFeedback;
        /// <summary>
        /// This is true only between a successful completeConnection() and the first
        /// notifyTransportDown(). It is guarded by lock(this).
        /// </summary>
        private bool fTransportUp;

        /// <summary>The string representation of the status of the connection with the route (without specifying the objects):  its remote
        /// address (just the hostname not the protocol), subnet masks, and type of connection provider being used
        /// (Socket, HTTPTunnel,..)
        /// </summary>
        private String fRouteConnectionInfo = "{Unconnected}";

        private Address fPingAddress;
        private PingMessage fPingMessage = new PingMessage();

        private ISerializationHandler fSerializationHandler;

        /// <summary>
        /// Ids start at 1 and are incremented under lock(typeof(ABaseTransport)) in
        /// completeConnection(), not through the volatile alone.
        /// </summary>
        private static volatile int sConnectionID = 1;

        private int fIsengardProtocolVersion;
        private IMessageDeliveryStrategy fMessageDeliveryStrategy;
        private Latch fSetupConnectionLatch = new Latch();

        /// <summary>
        /// This is shared by the queue-full warning in sendMessageInternal() and the slow-queue
        /// warning in checkIsOutgoingMessageQueueMoving(), so either warning postpones the other.
        /// </summary>
        private long fLastSlowWarning;

        /// <summary>Logs a warning after this interval if the the outgoing message queue is still full.</summary>
        ///
        private const long kSlowWarningInterval = 3000;

        /// <summary>Waits at most this amount of time to put an outgoing message on the queue.  If the time limit is exceeded, the
        /// connection will be terminated.</summary>
        private const long kWaitTimeInMilliseconds = 10000;

        // turn to true to have more infomation on which code attempted to send the message that this transport could not dis[atch in a timely manner
        private const bool DEBUG_kPrintMessageCallStackOnErrors = false;

        /// <summary>Closes the connections if the outgoing queue is not moving at least one message every this interval
        /// for 5 checks in a row.</summary>
        private const long kDeliveryMaxTime = 120000;

        /// <summary>
        /// This holds the queue head seen at the last check. It is compared by reference, so an
        /// equal but distinct item counts as movement.
        /// </summary>
        private object fLastDeliveryCandidate;
        private long fLastDeliveryCheckPoint;


        /// <summary>Returns a flat used to indicate whether the transport requires obfuscation (only should be used by
        /// socket transports, not tunnels).</summary>
        /// <returns>The result</returns>
        ///
        protected internal abstract bool isTrafficObfuscated();

        /// <summary>Returns the raw output stream</summary>
        public abstract Stream getRawOutputStream();

        /// <summary>Returns the type of underlying transport (tcp/ip, http, etc)</summary>
        public abstract string getType();

        /// <summary>Closes the connection with the remote host.</summary>
        public abstract void closeRemoteConnection();

        /// <summary>Returns the raw input stream</summary>
        public abstract Stream getRawInputStream();

        /// <summary>Returns the IPAddress of the remote host</summary>
        public abstract IPAddress getRemoteAddress();

        /// <summary>Returns the remote port</summary>
        public abstract int getRemotePort();

        /// <summary>Returns the actual host name. </summary>
        public abstract string getRemoteHostName();


        private void InitBlock()
        {
            // The stall timer starts at construction, so the first check cannot fire until one
            // interval after that.
            fLastDeliveryCheckPoint = MasterClock.currentTimeMillis();
        }

        /// <summary>Constructor</summary>
        /// <param name="version">The Isengard Wire protocol version.</param>
        ///
        protected internal ABaseTransport(int version)
        {
            InitBlock();
            // This default is replaced only by a non-null setThreadFactory() argument.
            fThreadFactory = new DefaultThreadFactory(true);
            fTransportConfig = new TransportConfiguration();
            fSerializationHandler = new DefaultSerializationHandler();
            fIsengardProtocolVersion = version;
        }

        /// <summary>Allows the PostOfficeHub to set a customized thread factory to use when creating threads.</summary>
        ///
        public virtual void setThreadFactory(IThreadFactory factory)
        {
            if (null != factory)
            {
                fThreadFactory = factory;
            }
        }

        /// <summary>Allows the PostOfficeHub to set a customized thread configuration.</summary>
        public virtual void setTransportConfiguration(TransportConfiguration transportConfig)
        {
            if (null != transportConfig)
            {
                fTransportConfig = transportConfig;
            }
        }

        /// <summary>
        /// From IRouteTransport, to receive the hub reference.
        /// </summary>
        /// <param name="hub">The hub.</param>
        public virtual void initialize(PostOfficeHub hub)
        {
            fPostOfficeHub = hub;
            fFeedback = hub.getFeedbackChannel();
            // The queue capacity is read here, so a configuration set after initialize() does not
            // resize the queue.
            fTransmitChannel = new BoundedLinkedQueue(fTransportConfig.getOutgoingMessageQueueSize());
            fPingAddress = new Address(hub);
        }

        /// <summary>Returns the long value of the specified system property, or the default value if there is no such property.  The
        /// method returns a default value also if the property value is illegal, or if a SecurityManager denies
        /// the request.</summary>
        /// <param name="name">The property name.</param>
        /// <param name="defaultValue">The default property value.</param>
        /// <returns>The property value.</returns>
        private static long getPropertyLongValue(String name, long defaultValue)
        {
            // Zero, negative, missing or unparsable values all fall back to defaultValue. Example:
            // "0" or "-5" gives the default.
            long value = 0;
            try
            {
                String property = SystemGlue.getProperty(name);
                if (null != property)
                {
                    value = LongGlue.parseLong(property);
                }
            }
            catch (System.Exception t)
            {
                //Lets ignore and it will use default
            }
            if (value > 0)
            {
                return value;
            }
            else
            {
                return defaultValue;
            }
        }
        /// <summary>Return the maximum amount of time to wait for the outgoing message queue to move (a message offered to it or an object
        /// removed from it) before we consider the connection undeliverable. Once this timeout occurs the connection is
        /// terminated, so deliverability is determined on a per-connection level (i.e., per-route).</summary>
        /// <returns>The timeout, in milliseconds.</returns>
        private static long getDeliveryTimeout()
        {
            return getPropertyLongValue("melsabex.MessageDeliveryTimeOut", kDeliveryMaxTime);
        }

        /// <summary>Return the maximum amount of time to block while waiting to offer an outgoing message to the message queue for a
        /// transport, after a slow message offer warning is issued. After all attempts to place a message in the
        /// queue have failed (after the first failure and any subsequent ones that occur within the offer timeout),
        /// routing is suspended on the timed-out connection for the amount of the offer timeout.</summary>
        /// <returns>The timeout, in milliseconds.</returns>
        private static long getOfferTimeout()
        {
            return getPropertyLongValue("melsabex.MessageOfferTimeOut", kWaitTimeInMilliseconds);
        }


        /// <summary>Closes the transport's connections.  If not specified by the IController, this is done automatically by this
        /// transport when there are too many connection failures.</summary>
        public virtual void close()
        {
            // Checking and setting the flag together makes close() idempotent. Later and
            // concurrent callers return without repeating the teardown.
            lock (this) //synchronized
            {
                if (isClosed())
                {
                    return;
                }
                fIsClosed = true;
            }
            //this may terminate some messages to that will otherwise be stranded forever
            closeRemoteConnection();

            // This is null if completeConnection() never reached setUp(), for example when a
            // handshake failed.
            if (null != fMessageDeliveryStrategy)
            {
                fMessageDeliveryStrategy.tearDown();
            }

            if (null != fTransmitChannel)
            {
                try
                {
                    // drain the queue so the closing entity is not deliverd
                    while (null != fTransmitChannel.poll(1))
                    {
                    }
                }
                catch (ThreadInterruptedException t)
                {
                }
            }
        }

        /// <summary>Returns true if this Transport is already closed and terminated.</summary>
        public virtual bool isClosed()
        {
            return fIsClosed;
        }

        /// <summary>Sends the message to the remote node.</summary>
        public virtual void sendMessage(AMessage message, Address address)
        {
            sendMessage(message, address, false);
        }

        /// <summary>Sends the message to the remote node. Set 'dropIfQueueNonEmpty' to true if message should be dropped in case the
        /// Transport's outgoing queue is not empty.</summary>
        public virtual void sendMessage(AMessage message, Address address, bool dropIfQueueNonEmpty)
        {
            // The retry loop below ends only when sendMessageInternal() returns normally or the
            // transport is closed.
            Assertion.melsabexAssert(null != address, "The message address should not be null.");
            int exceptionCount = 0;
            while (true)
            {
                try
                {
                    lock (this) //synchronized
                    {
                        if (isClosed())
                        {
                            break;
                        }
                    }
                    sendMessageInternal(message, address, dropIfQueueNonEmpty);
                    break;
                }
                catch (ThreadInterruptedException t)
                {
                    // An interrupt makes the send retry rather than fail. Only the 100th interrupt
                    // is reported as an error; later ones are counted no further and not logged.
                    if (fFeedback.isTraceEnabled(sModule))
                    {
                        fFeedback.trace(sModule, typeof(ABaseTransport).FullName + " " + getRouteConnectionInfo(), t);
                    }
                    if (exceptionCount < 100)
                    {
                        exceptionCount++;
                        if (exceptionCount == 100)
                        {
                            fFeedback.error(sModule, string.Concat(new String[] { typeof(ABaseTransport).FullName, " running in tight loop. Already caught ", exceptionCount.ToString(), " exceptions while sending outgoing message [", (message == null ? (String)null : message.ToString()), "] to ", getRouteConnectionInfo(), ". Further exceptions will not be logged."}), t);
                        }
                    }
                    continue;
                }
                catch (InvalidOperationException isee)
                {
                    // ignore
                    continue;
                }
            }
        }

        private void sendMessageInternal(AMessage message, Address address, bool dropIfQueueNonEmpty)
        {
            // Once a stall closes the transport, the message is dropped without being queued.
            if (!checkIsOutgoingMessageQueueMoving()) return;

            // poll the channel to see if it is empty so that we can drop messages
            if (dropIfQueueNonEmpty && ((BoundedLinkedQueue)fTransmitChannel).size() > 0)
            {
                return;
            }

            // The first attempt waits 500 ms. The second waits sOfferTimeout. With the defaults a
            // message can block its caller for about 10.5 s before the connection is closed.
            bool added = fTransmitChannel.offer(new DeliveryItem(message, address), 500);

            if (!added)
            {
                // This limits the warning to once every 3000 ms, whatever the number of senders.
                if (SystemGlue.currentTimeMillis() > fLastSlowWarning + kSlowWarningInterval)
                {
                    fLastSlowWarning = SystemGlue.currentTimeMillis();
                    if (fFeedback.isVerboseEnabled())
                    {
                        String message2 = string.Format("Outgoing message queue limit of {0} reached for connection {1}.  Waiting for {2} milliseconds ", System.Convert.ToString(((BoundedLinkedQueue)fTransmitChannel).size()), getRouteConnectionInfo(), System.Convert.ToString(sOfferTimeout));
                        fFeedback.verbose(message2);
                    }
                }

                // wait this amount of time and then try again
                added = fTransmitChannel.offer(new DeliveryItem(message, address), sOfferTimeout);
            }

            if (!added)
            {
                String message2 = string.Format("Timed out adding to outgoing message queue. Limit of {0} reached. Terminating connection: {1}", System.Convert.ToString(((BoundedLinkedQueue)fTransmitChannel).size()), getRouteConnectionInfo());
                fFeedback.warn(message2);
                // After this close(), sendMessage() sees isClosed() and returns, so the message is
                // dropped.
                close();
            }
        }

        /// <summary>
        /// Returns false only after closing the transport because the queue head stayed the same
        /// object for longer than sDeliveryTimeout. Detection happens only while something is
        /// calling sendMessage().
        /// </summary>
        private bool checkIsOutgoingMessageQueueMoving()
        {
            long now = MasterClock.currentTimeMillis();
            // don't check more than multiple times per kDeliveryCheckInterval
            if (now > fLastDeliveryCheckPoint + sDeliveryCheckInterval)
            {
                Object peek = fTransmitChannel.peek();

                // A changed head, including the queue becoming empty, restarts the stall timer.
                if (peek != fLastDeliveryCandidate)
                {
                    // candidate moved (mail w/e being sent or no candidate)
                    fLastDeliveryCheckPoint = now;
                    fLastDeliveryCandidate = peek;
                }
                else if (peek != null)
                {
                    if (SystemGlue.currentTimeMillis() > fLastSlowWarning + sDeliveryCheckInterval)
                    {
                        fLastSlowWarning = SystemGlue.currentTimeMillis();
                        if (fFeedback.isVerboseEnabled())
                        {
                            fFeedback.verbose("Outgoing message queue is moving slowly: " + getRouteConnectionInfo());
                        }
                    }

                    // otherwise have we timed waiting?
                    if (now > fLastDeliveryCheckPoint + sDeliveryTimeout)
                    {
                        fFeedback.warn("Outgoing message queue is not moving. Terminating connection: " + getRouteConnectionInfo());
                        close();
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>Informs the transport that the route the transport is representing is coming up.</summary>
        public virtual void routeUp(Route route)
        {
            PostOfficeSpecifier po = route.getPostOffice();
            // notify the remote node that we want to route messages
            sendMessage(new AddRouteMessage(po, route.getHops()), new Address(fPostOfficeHub));
        }

        /// <summary>Informs the transport that the route the transport is representing is going down.</summary>
        public virtual void routeDown(Route route)
        {
            PostOfficeSpecifier po = route.getPostOffice();
            // notify the remote node that we do not want to route messages
            sendMessage(new RemoveRouteMessage(po), new Address(fPostOfficeHub));
        }

        public virtual String getRouteConnectionInfo()
        {
            return fRouteConnectionInfo;
        }

        public virtual int getIsengardProtocolVersion()
        {
            return fIsengardProtocolVersion;
        }


        /**
        * Create and deliver a ping Message.
        */
        public virtual void pingRemoteHost()
        {
            // block until set up is completed
            fSetupConnectionLatch.acquire();
            // now do a sendMessage
            sendMessage(fPingMessage, fPingAddress, true);
        }


        /// <summary>Signals that the transport is down or will be closing soon.  Intended for use by subclasses only.  After this method is
        /// called, should only close() as soon as possible.</summary>
        public virtual void notifyTransportDown()
        {
            lock (this)
            {
                // This makes the hub notification happen at most once per connection, and never if
                // the transport never came up.
                if (!fTransportUp)
                {
                    // already notified hub
                    return;
                }
                fTransportUp = false;
            }
            // This is called outside the lock so the hub callback cannot run while this
            // transport's monitor is held.
            fPostOfficeHub.notifyTransportDown(this);
        }


        /// <summary>Returns the InputStream with all feedback stripped out.</summary>
        public virtual Stream getInputStream()
        {
            return fInputStream;
        }

        /// <summary>Returns the OutputStream with all feedback stripped out.</summary>
        public virtual Stream getOutputStream()
        {
            return fOutputStream;
        }

        /// <summary>Returns the Isengard model serialization scheme</summary>
        public virtual ISerializationHandler getSerializationHandler()
        {
            return fSerializationHandler;
        }

        public virtual IModuleFeedbackChannel getFeedbackChannel()
        {
            return fFeedback;
        }

        public virtual IThreadFactory getThreadFactory()
        {
            return fThreadFactory;
        }

        public virtual PostOfficeHub getPostOfficeHub()
        {
            return fPostOfficeHub;
        }


        public virtual TransportConfiguration getTransportConfiguration()
        {
            return fTransportConfig;
        }


        public virtual Latch getSetupConnectionLatch()
        {
            return fSetupConnectionLatch;
        }

        ///<summary>Provides a wrapper tor hold the data input and output streams allowing subclasses to create them as they need.
        /// </summary>
        protected internal class DataStreams
        {
            internal DataStreams(Stream input, Stream output)
            {
                fDataInput = new DataInputStreamGlue(input);
                fDataOutput = new DataOutputStreamGlue(output);
            }

            public virtual DataInputStreamGlue getDataInputStream()
            {
                return fDataInput;
            }

            public virtual DataOutputStreamGlue getDataOutputStream()
            {
                return fDataOutput;
            }

            private DataOutputStreamGlue fDataOutput;

            private DataInputStreamGlue fDataInput;
        }

        /// <summary>Creates an Isengard DataStreams using the underlying streams using this.decorateOutputStream() and this.decorateInputStream(). Streams are also decorated with performance increasing buffers.</summary>
        protected internal virtual DataStreams createStreams(Stream in_Renamed, Stream out_Renamed, bool useEventBasedIncomingIO)
        {
            // This also sets the fields returned by getInputStream() and getOutputStream(), so
            // those return null until this has run.
            fInputStream = decorateInputStream(in_Renamed, useEventBasedIncomingIO);

            fOutputStream = decorateOutputStream(out_Renamed);
            return new DataStreams(fInputStream, fOutputStream);
        }

        /// <summary>Sets nodeName/hubID for the transport instance.  This must be set before the method completeConnection() is
        /// called.</summary>
        protected internal virtual void setNodeName(String nodeName)
        {
            this.fNodeName = nodeName;
        }

        public virtual String getNodeName()
        {
            return fNodeName;
        }

        /// <summary>Sets the IISengardMessageSerializor used to serialize/deserialize Isengard messages.  This must be set before the
        /// method completeConnection() is called.</summary>
        protected internal virtual void setSerializationHandler(int mode)
        {
            ISerializationHandler handler = null;
            if (mode == KHandshakeOpcodes.kOp_ImplicitJavaSerializeMode)
            {
                handler = new DefaultSerializationHandler();
            }
            else if (mode == KHandshakeOpcodes.kOp_ExplicitSerializeMode)
            {
                handler = new ThrowableOnlySerializationHandler(getFeedbackChannel(), sModule);
            }
            else
            {
                // An unknown mode throws and leaves the previous handler, which is
                // DefaultSerializationHandler by default, in place.
                throw new IOException("Unrecognized serialization mode: " + mode.ToString());
            }
            this.fSerializationHandler = handler;
        }

        /// <summary>Completes the connection with the remote host by completing the handshaking protocol.
        /// (1)  (in completeConnection) Initializes both Isengard Streams and establishes data serializers.
        /// (2)  (child class) Checks the ISengardConstants.wireProtocolVersionNumber and if not consistent, throws an InvalidIsengardVersionException
        /// (3)  Sets up the threads and worker classes that do sending and receiving.
        ///    (note: messages are not delivered to the hubs via this path ... they are delivered once routes are established)
        /// (4)  Sends a ping (expecting to get a ping back which unblocks the delivery to the hub)
        /// (5)  (child class) Sends route requests
        /// (6)  (child class) Blocks until route handling is confirmed (or error)
        /// (7)  (child class) Checks if Path is redundant and if so terminates connection
        /// (8)  marks the route as up (at this point messages can potentially be delivered to the hub)
        /// </summary>
        protected internal virtual void completeConnection(DataStreams streams, IMessageDeliveryStrategy deliveryStrategy, bool outgoingConnection)
        {
            int id = 0;
            // The lock is on the type because the counter is shared by all transports; the
            // volatile alone would not make ++ atomic.
            lock (typeof(ABaseTransport))
            {
                id = sConnectionID++;
            }
            String receivingThread = fPostOfficeHub.getHubName() + " Hub Receive " + id.ToString();
            String sendingThread = fPostOfficeHub.getHubName() + " Hub Transmit " + id.ToString();

            try
            {
                // This will return when release method is called, which means set up complete
                deliveryStrategy.setUp(receivingThread, sendingThread, outgoingConnection);
                fMessageDeliveryStrategy = deliveryStrategy;
                lock (this) //synchronized(this)
                {
                    fTransportUp = true;
                }
            }
            finally
            {
                // This releases waiters in pingRemoteHost() even on failure, so they never block
                // forever.
                fSetupConnectionLatch.release();
            }

            // The info string is built before the hub is told the transport is up, so the hub's
            // first log lines already show the connection details.
            updateRouteConnectionInfo();
            fPostOfficeHub.notifyTransportUp(this);
        }

        /// <summary>Routes messages, called from receiving classes)</summary>
        ///
        public virtual void routeMessage(AMessage message, Address destination)
        {
            fPostOfficeHub.notifyMessageReceived(message, destination, this);
        }

        /// <summary>Returns the transmit channel of Messages for subclases.</summary>
        public virtual BoundedChannel getTransmitChannel()
        {
            return fTransmitChannel;
        }

        /// <summary>Establishes scrambling and buffing on the underlying input stream, to be used for reading all data
        /// from the stream.</summary>
        protected internal virtual Stream decorateInputStream(System.IO.Stream input, bool useEventBasedIncomingIO)
        {
            // Event-based incoming IO skips the read buffer. Otherwise the buffer sits under the
            // decrypting wrapper, so decryption reads from buffered bytes.
            if (!useEventBasedIncomingIO)
            {
                input = InputStreamBufferer.bufferStream(input);
            }

            // Wrap the input stream with the decryption wrapper, if needed
            if (isTrafficObfuscated())
            {
                // This uses the same constructor argument as the encryptor in
                // decorateOutputStream(); the two values must be changed together.
                input = new EncryptInputStream(input, new SimpleDecryptor(180150000));
            }

            return input;
        }

        /// <summary>Establishes scrambling and buffing on the underlying output stream, to be used for writing all data to
        /// the stream.</summary>
        protected internal virtual System.IO.Stream decorateOutputStream(System.IO.Stream output)
        {
            // The buffer sits under the encrypting wrapper, so encrypted bytes are buffered before
            // reaching the raw stream.
            output = new NonSyncBufferedOutputStream(output);

            // Wrap the output stream with the encryption wrapper, if needed
            if (isTrafficObfuscated())
            {
                output = new EncryptOutputStream(output, new SimpleEncryptor(180150000));
            }

            return output;
        }

        // used for user debug, not performance-critical
        private void updateRouteConnectionInfo()
        {

            // create feedback string
            StringBuilder buffer = new StringBuilder();
            // getRemoteAddress() may be null, for example when the HTTP transport fails to resolve
            // the address. The Append calls still succeed with a null value.
            buffer.Append("Node=").Append(fNodeName).Append(", ");
            buffer.Append("Address=").Append(getRemoteAddress()).Append(":").Append(getRemotePort()).Append(", ");
            buffer.Append("Type=").Append(getType());
            fRouteConnectionInfo = buffer.ToString();
        }

        public virtual void incrementCorruptedMessageCount()
        {
            fPostOfficeHub.incrementCorruptedMessageCount();
        }
    }
}
