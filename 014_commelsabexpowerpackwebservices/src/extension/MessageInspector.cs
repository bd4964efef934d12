/*
 * Propagates a correlation ID across WCF calls and records which operation is being called, acting
 * as both a client and a dispatch inspector. On the client side, BeforeSendRequest buffers the
 * outgoing message and reads its operation namespace and name. It then attaches the outgoing
 * correlation ID as a CorIDSOAPHeader, or as an HTTP header for MessageVersion.None messages. On
 * the service side, AfterReceiveRequest takes the ID from that SOAP header or from the HTTP
 * request headers, creates a CorrelationId from it and stores the operation in WSMThreadLocal.
 * Both request paths save the operation in the opNS and opName fields, which the reply handlers
 * pass on when a reply is a fault. The feedback channel is a static field shared by all instances.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Xml;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.util.feedback;

namespace com.melsabex.powerpack.webservices.extension
{
    public class MessageInspector : IClientMessageInspector, IDispatchMessageInspector
    {
        /// <summary>
        /// Module tag attached to every debug, warn and error line this class writes.
        /// </summary>
        private static Module kModule = new Module("WSM");
        /// <summary>
        /// Captured at type initialization if the agent is available, otherwise on a later use once
        /// it is.
        /// </summary>
        private static IModuleFeedbackChannel channel = getFeedbackChannel();

        /// <summary>
        /// Returns null instead of throwing when the agent is missing, so type initialization and
        /// later retries do not fail.
        /// </summary>
        private static IModuleFeedbackChannel getFeedbackChannel()
        {
            try
            {
                return AgentShim.getAgent().IAgent_getModuleFeedback();
            }
            catch (AgentNotAvailableException)
            {
                return null;
            }
        }

        /// <summary>
        /// While the channel is still null, each call tries again to get it. When no channel
        /// exists, the method returns false rather than throwing.
        /// </summary>
        private static bool isChannelDebugEnabled()
        {
            if (channel == null)
            {
                channel = getFeedbackChannel();
            }
            return channel != null && channel.isDebugEnabled();
        }

        /// <summary>
        /// Set only by the bool constructor. When it is true, the buffer made in each request
        /// handler is closed in that handler's finally block.
        /// </summary>
        private bool shouldCloseMessageBuffer;
        /// <summary>
        /// Written by whichever request handler ran last on this instance and read later by the
        /// reply handlers. It stays null if extracting the operation failed on every request so
        /// far.
        /// </summary>
        private String opName;
        private String opNS;
        /// <summary>
        /// Key under which WCF keeps the HttpRequestMessageProperty in a message's properties.
        /// </summary>
        private readonly String HttpRequestKeyName = "httpRequest";

        public MessageInspector()
        {
        }

        public MessageInspector(bool shouldCloseMessageBuffer)
        {
            this.shouldCloseMessageBuffer = shouldCloseMessageBuffer;
        }

        /// <summary>
        /// Returns null, so BeforeSendReply receives no correlation state from this method.
        /// </summary>
        object IDispatchMessageInspector.AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
        {
            MessageBuffer buffer = null;
            bool isDebugEnabled = isChannelDebugEnabled();
            try
            {
                IAgent agent = AgentShim.getAgent();
                SharedCrossProcessData cache = agent.IAgent_getComponentTracer().getCrossProcessDataCache();
                // Buffering consumes the original request and a Message can be read only once. One
                // copy is read to find the body's first element, and a fresh copy then replaces
                // the caller's request so WCF still gets an unread message.
                buffer = request.CreateBufferedCopy(int.MaxValue);
                Message copy = buffer.CreateMessage();
                if (isDebugEnabled)
                {
                    MessageInspector.channel.debug(kModule, "Server Side Observation applied.");
                }
                String[] operation = getOperationNameSpaceServer(copy, request.Headers);
                // The ref parameter is replaced before the header is removed, so the removal
                // applies to the message WCF goes on to dispatch.
                request = buffer.CreateMessage();
                // The correlation header is taken off the message that is passed on; the inspector
                // keeps only the value it read.
                CorIDSOAPHeader header = getAndRemoveHeader(request.Headers);
                if (header != null)
                {
                    if (isDebugEnabled)
                    {
                        MessageInspector.channel.debug(kModule, "Correlation header is present.");
                    }
                    // An ID already present in the cross-process cache wins, and the header value
                    // is ignored.
                    if (cache.getCorrelationID() == null)
                    {
                        String corId = header.Key;
                        if (corId != null)
                        {
                            if (isDebugEnabled)
                            {
                                MessageInspector.channel.debug(kModule, "AfterReceiveRequest: received CorId " + corId);
                            }
                            new CorrelationId(corId);
                        }
                        else
                        {
                            if (isDebugEnabled)
                            {
                                MessageInspector.channel.debug(kModule, "AfterReceiveRequest creating new CorId ");
                            }
                            new CorrelationId();
                        }
                    }
                }
                else
                {
                    // With no SOAP correlation header, the HTTP request headers are tried. This
                    // matches the client side, which sends the ID as an HTTP header for
                    // MessageVersion.None messages.
                    TryGetCorIdFromHttpHeaders(cache, agent, isDebugEnabled);
                }
                if (isDebugEnabled)
                {
                    MessageInspector.channel.debug(kModule, "OperationNameSpace is ." + operation[0]);
                    MessageInspector.channel.debug(kModule, "OperationName is ." + operation[1]);
                }
                // Entries can be null when getOperationNameSpaceServer could not extract them;
                // they are stored as they are.
                WSMThreadLocal.insertOpNSIntoThreadContext(operation[0]);
                WSMThreadLocal.insertOpNameIntoThreadContext(operation[1]);
                opNS = operation[0];
                opName = operation[1];
            }
            catch (InvalidOperationException e)
            {
                // Buffering has already consumed the original request. Each failure path therefore
                // rebuilds request from the buffer when one exists, so WCF is not left holding a
                // read message.
                if (buffer != null)
                {
                    request = buffer.CreateMessage();
                }
                if (isDebugEnabled)
                {
                    MessageInspector.channel.debug(kModule, "Invalid operation while processing the message." + e.ToString());
                }
            }
            catch (AgentNotAvailableException)
            {
                // Without an agent, the request passes on unchanged and nothing is logged.
                if (buffer != null)
                {
                    request = buffer.CreateMessage();
                }
            }
            catch (Exception e)
            {
                if (buffer != null)
                {
                    request = buffer.CreateMessage();
                }
                MessageInspector.channel.error(kModule, e.ToString());
                MessageInspector.channel.debug(e);
            }
            finally
            {
                // With the parameterless constructor the flag is false and the buffer is not
                // closed here.
                if (buffer != null && shouldCloseMessageBuffer)
                {
                    buffer.Close();
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing outside a WCF operation context, or when the cache already holds a
        /// correlation ID. Otherwise it reads the header named WSCorIDSOAPHeaderNames.KeyName from
        /// the incoming HTTP request.
        /// </summary>
        private void TryGetCorIdFromHttpHeaders(SharedCrossProcessData cache, IAgent agent, bool isDebugEnabled)
        {
            if (OperationContext.Current == null)
            {
                return;
            }
            if (cache.getCorrelationID() != null)
            {
                return;
            }
            MessageProperties properties = OperationContext.Current.IncomingMessageProperties;
            // The type check keeps the cast from failing when another type is stored under the
            // same key. In that case the HTTP headers are not read.
            if (properties != null && properties.ContainsKey(HttpRequestKeyName) && properties[HttpRequestKeyName] is HttpRequestMessageProperty)
            {
                HttpRequestMessageProperty httpRequest = properties[HttpRequestKeyName] as HttpRequestMessageProperty;
                String corId = httpRequest.Headers[WSCorIDSOAPHeaderNames.KeyName];
                if (corId != null)
                {
                    if (isDebugEnabled)
                    {
                        channel.debug(kModule, "Found CorID in the HTTP headers: " + corId);
                    }
                    new CorrelationId(corId);
                }
                else if (isDebugEnabled)
                {
                    channel.debug(kModule, "No CorID found in the HTTP headers.");
                }
            }
            // A debug dump of the cache after the lookup. Errors raised while building the message
            // are caught and logged, so they do not reach AfterReceiveRequest.
            if (isDebugEnabled)
            {
                SharedCrossProcessData currentCache = agent.IAgent_getComponentTracer().getCrossProcessDataCache();
                try
                {
                    String message = String.Format("SharedCrossProcessDataCache: TxnTraceId = {0}, CorId = {1}, CallerTimestamp = {2}, OutgoingCallerNode = {3}",
                                                   currentCache.getStringParamIn("TxnTraceId"),
                                                   currentCache.getCorrelationID(),
                                                   currentCache.getStringParamIn("CallerTimestamp"),
                                                   currentCache.getIncomingCalledByNodeId());
                    channel.debug(kModule, message);
                }
                catch (Exception e)
                {
                    channel.debug(kModule, e.ToString());
                }
            }
        }

        void IDispatchMessageInspector.BeforeSendReply(ref Message reply, object correlationState)
        {
            // Faults are reported with the operation recorded by the last request handled on this
            // instance. extractStackTrace reduces the full message text to its fault string.
            if (reply != null && reply.IsFault)
            {
                SendServerFault(new Exception(extractStackTrace(reply.ToString())), opNS, opName, reply.ToString(), "Server");
            }
        }

        void IClientMessageInspector.AfterReceiveReply(ref Message reply, object correlationState)
        {
            try
            {
                // If the agent is unavailable, the empty catch below skips both the decrement and
                // the fault report, and the reply is left as it is.
                IAgent agent = AgentShim.getAgent();
                SharedCrossProcessData cache = agent.IAgent_getComponentTracer().getCrossProcessDataCache();
                if (cache.getCorrelationID() != null)
                {
                    // A new CorrelationId is built only to call decrementCorrelationCount. This
                    // happens only when the cache already holds an ID.
                    new CorrelationId().decrementCorrelationCount();
                }
                if (reply != null && reply.IsFault)
                {
                    SendClientFault(new Exception(extractStackTrace(reply.ToString())), opNS, opName, reply.ToString(), "Client");
                }
            }
            catch (AgentNotAvailableException)
            {
            }
        }

        object IClientMessageInspector.BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            MessageBuffer buffer = null;
            // The debug flag is read once, so every debug line in this call follows the same
            // decision.
            bool isDebugEnabled = isChannelDebugEnabled();
            try
            {
                IAgent agent = AgentShim.getAgent();
                SharedCrossProcessData cache = agent.IAgent_getComponentTracer().getCrossProcessDataCache();
                if (isDebugEnabled)
                {
                    MessageInspector.channel.debug(kModule, "Client Side Observation applied.");
                }
                // Uses the same buffering as the service side. The original is consumed, one copy
                // is read for the operation, and another replaces request before the ID is added.
                buffer = request.CreateBufferedCopy(int.MaxValue);
                Message copy = buffer.CreateMessage();
                String[] operation = getOperationNameSpaceServer(copy, request.Headers);
                request = buffer.CreateMessage();
                // Runs on the replacement, which is the message WCF will actually send.
                AddCorIdToMessageHeader(request, isDebugEnabled, cache, agent);
                opNS = operation[0];
                opName = operation[1];
            }
            catch (InvalidOperationException e)
            {
                if (buffer != null)
                {
                    request = buffer.CreateMessage();
                }
                if (isDebugEnabled)
                {
                    MessageInspector.channel.debug(kModule, "Invalid operation while processing the message: " + e.ToString());
                }
            }
            catch (AgentNotAvailableException)
            {
                if (buffer != null)
                {
                    request = buffer.CreateMessage();
                }
            }
            catch (Exception e)
            {
                if (buffer != null)
                {
                    request = buffer.CreateMessage();
                }
                MessageInspector.channel.error(kModule, e.ToString());
                MessageInspector.channel.debug(e);
            }
            finally
            {
                if (buffer != null && shouldCloseMessageBuffer)
                {
                    buffer.Close();
                }
            }
            return null;
        }

        private void AddCorIdToMessageHeader(Message request, bool isDebugEnabled, SharedCrossProcessData cache, IAgent agent)
        {
            // Drops any correlation header already on the message, so at most one is sent.
            getAndRemoveHeader(request.Headers);
            CorrelationId correlationId = new CorrelationId();
            if (isDebugEnabled)
            {
                channel.debug(kModule, "BeforeSendRequest: before incrementSeqId " + cache.getSeqID().getSequenceIdOutgoingFormat());
            }
            // This call produces the outgoing ID. The debug lines on either side print the
            // sequence ID before and after it.
            String corIdProp = correlationId.getOutgoingCorrelationIdStrippedForHeader();
            if (isDebugEnabled)
            {
                channel.debug(kModule, "BeforeSendRequest: after incrementSeqId " + cache.getSeqID().getSequenceIdOutgoingFormat());
            }
            // With no outgoing ID, nothing is added to the message.
            if (corIdProp == null)
            {
                return;
            }
            if (isDebugEnabled)
            {
                channel.debug(kModule, "corIDProp is present: " + corIdProp);
            }
            // MessageVersion.None messages have no SOAP envelope and so no SOAP headers, so the ID
            // goes into the HTTP request headers instead.
            if (request.Version.Equals(MessageVersion.None))
            {
                MessageProperties properties = request.Properties;
                HttpRequestMessageProperty httpRequest = null;
                // An existing HTTP property is reused, and one is created only when the key is
                // absent. If the key holds a different type, httpRequest stays null and no header
                // is added.
                if (properties != null && properties.ContainsKey(HttpRequestKeyName) && properties[HttpRequestKeyName] is HttpRequestMessageProperty)
                {
                    httpRequest = properties[HttpRequestKeyName] as HttpRequestMessageProperty;
                }
                else if (properties != null && !properties.ContainsKey(HttpRequestKeyName))
                {
                    httpRequest = new HttpRequestMessageProperty();
                    properties[HttpRequestKeyName] = httpRequest;
                }
                if (httpRequest != null)
                {
                    httpRequest.Headers[WSCorIDSOAPHeaderNames.KeyName] = corIdProp;
                    if (isDebugEnabled)
                    {
                        channel.debug(kModule, "Added Correlation header to the HttpHeaders: " + corIdProp);
                    }
                }
                if (isDebugEnabled)
                {
                    SharedCrossProcessData currentCache = agent.IAgent_getComponentTracer().getCrossProcessDataCache();
                    String message = String.Format("SharedCrossProcessDataCache: TxnTraceId = {0}, CorId = {1}, CallerTimestamp = {2}, OutgoingCallerNode = {3}",
                                                   currentCache.getStringParamOut("TxnTraceId"),
                                                   currentCache.getCorrelationID(),
                                                   currentCache.getStringParamOut("CallerTimestamp"),
                                                   currentCache.getOutgoingCallerNodeId());
                    channel.debug(kModule, message);
                    return;
                }
            }
            else
            {
                // SOAP messages carry the ID as a CorIDSOAPHeader.
                request.Headers.Add(new CorIDSOAPHeader(corIdProp));
            }
        }

        /// <summary>
        /// Returns {namespace, name}, taken from the namespace URI and local name of the body's
        /// first element. For example, a body element GetOrder in namespace urn:shop gives
        /// {"urn:shop", "GetOrder"}.
        /// </summary>
        public String[] getOperationNameSpaceServer(Message request, MessageHeaders headers)
        {
            String[] operation = new String[2];
            try
            {
                if (request != null && !request.IsEmpty)
                {
                    XmlDictionaryReader reader = request.GetReaderAtBodyContents();
                    operation[0] = reader.NamespaceURI;
                    operation[1] = reader.LocalName;
                    reader.Close();
                }
                else
                {
                    channel.debug(kModule, "Duplicate message is empty or null. Using action header: " + headers.Action);
                }
                if (operation[0] == null || operation[0].Trim().Length == 0)
                {
                    Uri action = new Uri(headers.Action);
                    String[] segments = action.Segments;
                    operation[0] = action.Scheme + "://" + action.Host + "/";
                    operation[1] = segments[segments.Length - 1];
                }
            }
            catch (Exception e)
            {
                // Any failure, such as a null or relative Action passed to new Uri, leaves the
                // unset entries null. The failure is logged, not thrown.
                channel.warn(kModule, "Not able to extract operation namespace.");
                channel.debug(kModule, "-- request: " + request.ToString() + "\n -- headers: " + headers.ToString() + "\n -- exception occurred - " + e.ToString());
            }
            return operation;
        }

        /// <summary>
        /// Returns null when the header is absent or has no key attribute. When the header is
        /// present it is removed either way.
        /// </summary>
        public CorIDSOAPHeader getAndRemoveHeader(MessageHeaders headers)
        {
            CorIDSOAPHeader header = null;
            int index = headers.FindHeader(WSCorIDSOAPHeaderNames.WSCorIDSOAPHeaderName, WSCorIDSOAPHeaderNames.WSCorIDSOAPHeaderNamespace);
            if (index != -1)
            {
                XmlDictionaryReader reader = headers.GetReaderAtHeader(index);
                header = CorIDSOAPHeader.ReadHeader(reader);
                headers.RemoveAt(index);
            }
            return header;
        }

        /// <summary>
        /// Returns the text of the first element whose local name is faultstring or message,
        /// compared case-insensitively. If neither is found, the input comes back unchanged. Null
        /// or empty input is returned as it is, and XML that cannot be parsed gives an empty
        /// string.
        /// </summary>
        public String extractStackTrace(String SoapMessage)
        {
            if (SoapMessage != null && !SoapMessage.Equals(""))
            {
                try
                {
                    XmlTextReader reader = new XmlTextReader(SoapMessage, XmlNodeType.Document, null);
                    // DTDs are refused and no resolver is set, so parsing reads only the given
                    // text.
                    reader.DtdProcessing = DtdProcessing.Prohibit;
                    reader.XmlResolver = null;
                    while (reader.Read())
                    {
                        if (reader.LocalName.ToLower().Equals("faultstring"))
                        {
                            SoapMessage = reader.ReadString();
                            break;
                        }
                        if (reader.LocalName.ToLower().Equals("message"))
                        {
                            SoapMessage = reader.ReadString();
                            break;
                        }
                    }
                }
                catch (XmlException)
                {
                    SoapMessage = "";
                }
                catch (Exception)
                {
                    SoapMessage = "";
                }
            }
            return SoapMessage;
        }

        /// <summary>
        /// Only writes a debug line when debug is enabled.
        /// </summary>
        public void SendClientFault(Exception faultException, String opNS, String opName, String soapmsg, String observationType)
        {
            if (isChannelDebugEnabled())
            {
                channel.debug(kModule, "WCF Client Side Fault");
            }
        }

        /// <summary>
        /// Only writes a debug line when debug is enabled.
        /// </summary>
        public void SendServerFault(Exception faultException, String opNS, String opName, String soapmsg, String observationType)
        {
            if (isChannelDebugEnabled())
            {
                channel.debug(kModule, "WCF Server Side Fault");
            }
        }
    }
}
