using System;
using System.Runtime.CompilerServices;
using com.melsabex.introscope.agent;
using com.melsabex.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.trace.mq
{
    /// <summary>
    /// Formats AMQP destinations. Uses 'To' or 'Name' placeholders.
    /// </summary>
    public sealed class AMQPNameFormatter : INameFormatter
    {
        /// <summary>
        /// Possible placeholders to have in the fully qualified metric names.
        /// </summary>
        public const string kDestinationNamePlaceHolder = "{name}";
        /// <summary>
        /// Prefix marking a destination that fell back to the link name rather than a real address,
        /// e.g. link "q1" gives "Link_q1".
        /// </summary>
        public const string kLink = "Link_";

        /// <summary>
        /// Module object for feedback
        /// </summary>
        private static Module sModule = new Module("AMQP");

        private readonly IAgent fAgent;
        private IModuleFeedbackChannel fLogger;
        /// <summary>
        /// Weak keys let link objects be collected without the cache keeping them alive. Entries
        /// are registered by AMQPHelperTracer.
        /// </summary>
        private static ConditionalWeakTable<object, string> sLinkCache = new ConditionalWeakTable<object, string>();

        public AMQPNameFormatter(IAgent agent)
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
            // A null name is passed through unchanged but still logged below.
            if (name != null)
            {
                string defaultDestination = "UnknownAddress";
                string destination = null;

                //get the message parameter to look for destination address
                object message = data.getInvocationParameterAsObject(0);
                object linkObj = data.getInvocationObject();

                //from 'message'
                if (message != null)
                {
                    try
                    {
                        // "Properties" is read as a field, not a property, on the message object.
                        object msgProperties = ReflectionUtil.GetField(message, "Properties");
                        destination = msgProperties == null ? null : ReflectionUtil.GetProperty(msgProperties, new string[] { "To" }) as string;
                    }
                    catch (Exception e)
                    {
                        fLogger.error(sModule, "Error fetching Message.Properties.To field", e);
                    }
                }

                //fall back to registered address of the link
                if (destination == null && linkObj != null)
                {
                    // A registered empty string stops the name fallback below, because only null
                    // triggers it; it still ends up as "UnknownAddress".
                    destination = GetAddress(linkObj);

                    fLogger.debug(sModule, "Fetching address from link cache. Address=" + destination);
                }

                //fall back to the 'link' name, lowest preference
                if (destination == null && linkObj != null)
                {
                    try
                    {
                        destination = ReflectionUtil.GetProperty(linkObj, new string[] { "Name" }) as string;
                        if (!string.IsNullOrEmpty(destination))
                        {
                            destination = kLink + destination;
                        }
                        fLogger.debug(sModule, "Setting linkName as address. Address=" + destination);
                    }
                    catch (Exception e)
                    {
                        fLogger.error(sModule, "Error fetching link name", e);
                    }
                }

                // Both null and empty destinations become the default, so the placeholder is never
                // replaced by an empty string.
                destination = string.IsNullOrEmpty(destination) ? defaultDestination : destination;

                //handle 'name' placeholder.
                if (name.IndexOf(kDestinationNamePlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kDestinationNamePlaceHolder, destination);
                }
            }

            fLogger.debug(sModule, "amqp resource name: " + name);

            return name;
        }

        //conditional weak table used to store openlinks.
        /// <summary>
        /// Registers the address in the conditional weak table so that destination could be determined - if not
        /// present in the response message.
        /// </summary>
        /// <param name="cluster">openlink object</param>
        /// <param name="uri">Address of the destination.</param>
        public static void RegisterAddress(object cluster, string uri)
        {
            // The lock serialises Add with TryGetValue across tracer threads.
            lock (sLinkCache)
            {
                // ConditionalWeakTable.Add throws ArgumentException if the same link object is
                // registered twice.
                sLinkCache.Add(cluster, uri);
            }
        }

        /// <summary>
        /// Get address for the given link object. 
        /// </summary>
        /// <param name="cluster">link object for openlink in amqp.dll.</param>
        /// <returns>Address of the destination.</returns>
        private static string GetAddress(object cluster)
        {
            string uri = null;
            lock (sLinkCache)
            {
                sLinkCache.TryGetValue(cluster, out uri);
            }

            return uri;
        }
    }
}
