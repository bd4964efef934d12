/*
 * Resolves host, port, destination type and destination name for a traced ActiveMQ producer or
 * consumer call and substitutes them into the {hostname}, {port}, {type} and {name} placeholders
 * of a metric name. The invocation object's type name decides where the destination comes from.
 * Producers use the first argument or ProducerInfo.Destination; consumers use
 * ConsumerInfo.Destination or the Destination of a MessageDispatch argument. Host and port come
 * from the BrokerUri of the connection behind the object's session field. Values that cannot be
 * found keep defaults such as UnknownHost and port 0.
 */
using System;

using com.melsabex.introscope.agent;
using com.melsabex.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.trace.mq
{
    public sealed class ActiveMQNameFormatter : INameFormatter
    {
        /// <summary>
        /// Possible placholders to have in the fully qualified metric names.
        /// </summary>
        public const string kHostNamePlaceHolder = "{hostname}";
        public const string kPortPlaceHolder = "{port}";
        public const string kDestinationTypePlaceHolder = "{type}";
        public const string kDestinationNamePlaceHolder = "{name}";

        private readonly IAgent fAgent;
        private IModuleFeedbackChannel fLogger;
        private static Module sModule = new Module("ActiveMQ");

        public ActiveMQNameFormatter(IAgent agent)
        {
            fAgent = agent;
            fLogger = new ModuleFeedbackChannelWrapper(fAgent.IAgent_getModuleFeedback(), sModule);
        }

        /// <summary>
        /// Formats the resource name by filling up all requisite placeholders.
        /// </summary>
        /// <param name="name"> name of the resource to format</param>
        /// <param name="data"> data to extract values for filling up the placeholders.</param>
        /// <returns>Formatted name.</returns>
        public string INameFormatter_format(string name, InvocationData data)
        {
            // A null name has no placeholders to fill, so it is returned before any reflection is
            // done.
            if (name == null) return name;
            string hostName = "UnknownHost";
            string port = "0";
            string type = "UnknownType";
            string destinationName = "UnknownDestination";

            object producerOrConsumer = data.getInvocationObject();
            object destination = null;
            //find the type of message based on invocation object type
            if (producerOrConsumer != null && producerOrConsumer.GetType().Name.Contains("MessageProducer"))
            {
                // For a send call, the first argument is used as the destination when its type
                // name contains Destination; otherwise the producer's configured
                // ProducerInfo.Destination is used.
                destination = data.getInvocationParameterAsObject(0);

                if (destination == null || !destination.GetType().Name.Contains("Destination"))
                    destination = ReflectionUtil.GetProperty(producerOrConsumer, new string[] { "ProducerInfo", "Destination" });
            }
            else if (producerOrConsumer != null && producerOrConsumer.GetType().Name.Contains("MessageConsumer"))
            {
                destination = ReflectionUtil.GetProperty(producerOrConsumer, new string[] { "ConsumerInfo", "Destination" });
                // If the consumer's info has no usable destination, the first argument is checked
                // for a MessageDispatch, and its Destination is used instead.
                if (destination == null || !destination.GetType().Name.Contains("Destination"))
                {
                    fLogger.trace(sModule, "message consumer - destination was null. try to pick from MessageDispatch");
                    object messageDispatch = data.getInvocationParameterAsObject(0);
                    if (messageDispatch != null && messageDispatch.GetType().Name.Contains("MessageDispatch"))
                    {
                        destination = ReflectionUtil.GetProperty(messageDispatch, new string[] { "Destination" });
                    }
                }
            }
            //handle the destination
            if (destination != null)
            {
                // PhysicalName overwrites the UnknownDestination default whenever a destination
                // object was found.
                destinationName = ReflectionUtil.GetProperty(destination, new string[] { "PhysicalName" }) as string;
                bool isQueue = (bool)ReflectionUtil.GetProperty(destination, new string[] { "IsQueue" });
                bool isTopic = (bool)ReflectionUtil.GetProperty(destination, new string[] { "IsTopic" });

                // IsQueue takes priority over IsTopic; if neither is true, the type stays
                // UnknownType.
                if (isQueue) type = "Queues";
                else if (isTopic) type = "Topics";
            }
            else if (fLogger.isDebugEnabled())
            {
                fLogger.debug(sModule, "destination null for producer/consumer");
            }

            //fetch session object and break down broker uri for host and port.
            object session = ReflectionUtil.GetField(producerOrConsumer, "session");
            // The broker URI is read only when the session field is present. A missing session, or
            // a BrokerUri that is not a Uri, leaves the host as UnknownHost and the port as 0.
            Uri uri = session == null ? null : ReflectionUtil.GetProperty(session, new string[] { "Connection", "BrokerUri" }) as Uri;

            if (uri != null)
            {
                hostName = uri.Host;
                port = uri.Port.ToString();
            }

            //handle the placeholders
            if (name.IndexOf(kHostNamePlaceHolder, 0) >= 0)
            {
                // Each placeholder is replaced only when it appears in the name, so a pattern may
                // use any subset of the four.
                name = StringUtils.replace(name, kHostNamePlaceHolder, hostName);
            }
            if (name.IndexOf(kPortPlaceHolder, 0) >= 0)
            {
                name = StringUtils.replace(name, kPortPlaceHolder, port);
            }
            if (name.IndexOf(kDestinationTypePlaceHolder, 0) >= 0)
            {
                name = StringUtils.replace(name, kDestinationTypePlaceHolder, type);
            }
            if (name.IndexOf(kDestinationNamePlaceHolder, 0) >= 0)
            {
                name = StringUtils.replace(name, kDestinationNamePlaceHolder, destinationName);
            }

            return name;
        }

    }
}
