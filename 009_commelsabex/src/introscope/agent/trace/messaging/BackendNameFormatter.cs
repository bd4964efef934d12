/*
 * Fills queue placeholders in a metric resource name from the System.Messaging MessageQueue that
 * the traced call was made on. INameFormatter_format replaces {queuename} with the queue name,
 * made resource safe by ClientNameFormatter. It replaces {queueaddress} with the queue's machine
 * name, where "." becomes "localhost". If the invocation object is missing or is not a
 * MessageQueue, or reading it throws, the failure is logged at debug level and UnknownQueue or
 * UnknownAddress is used instead.
 */
using System;
using System.Messaging;
using com.melsabex.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.webservices;

namespace com.melsabex.introscope.agent.trace.messaging
{
    /// <summary>
    /// Formats message queue resources.  Uses 'Address' and 'QueueName' placeholders.
    /// </summary>
    public class BackendNameFormatter : INameFormatter
    {
        public static readonly string kQueueNamePlaceHolder = "{queuename}";
        public static readonly string kQueueAddressPlaceHolder = "{queueaddress}";
        public static readonly string kDefaultQueueName = "UnknownQueue";
        public static readonly string kDefaultAddress = "UnknownAddress";

        private readonly IAgent fAgent;
        public BackendNameFormatter(IAgent agent)
        {
            fAgent = agent;
        }

        /// <summary>
        /// Formats the resource name by filling up all requisite placeholders.
        /// </summary>
        /// <param name="name"> name of the resource to format</param>
        /// <param name="data"> data to extract values for filling up the placeholders.</param>
        /// <returns>Formatted name.</returns>
        public string INameFormatter_format(string name, InvocationData data)
        {
            // A null name is returned unchanged. Each helper runs only when its placeholder is
            // present, so the queue's properties are not read for names that do not need them.
            if (name != null)
            {
                if (name.IndexOf(kQueueNamePlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kQueueNamePlaceHolder, getQueueName(data));
                }
                if (name.IndexOf(kQueueAddressPlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kQueueAddressPlaceHolder, getQueueAddress(data));
                }
            }
            return name;
        }

        private string getQueueName(InvocationData data)
        {
            string queue = null;

            try
            {
                // A non-MessageQueue invocation object makes this cast throw, which lands in the
                // catch below and ends in the default name.
                MessageQueue mq = (MessageQueue) data.getInvocationObject();
                if (mq != null)
                {
                    queue = mq.QueueName;
                    // Only non-empty names are trimmed. An empty name is still non-null, so it
                    // goes through formatURLToBeResourceSafe rather than falling back to
                    // UnknownQueue.
                    if (queue != null && !queue.Equals("")) queue = queue.Trim();
                }
            }
            catch (Exception e)
            {
                fAgent.IAgent_getModuleFeedback().debug("[BackendNameFormatter] Unable to determine queue name.", e);
            }

            if (queue != null)
            {
                return ClientNameFormatter.formatURLToBeResourceSafe(queue);
            }

            return kDefaultQueueName;
        }

        private string getQueueAddress(InvocationData data)
        {
            string queue = null;

            try
            {
                MessageQueue mq = (MessageQueue) data.getInvocationObject();
                if (mq != null)
                {
                    queue = mq.MachineName;
                    if ((queue != null) && (!queue.Equals("")))
                    {
                        queue = queue.Trim();
                        // A machine name of "." denotes the local computer, so it is reported by
                        // name; for example " . " is trimmed to "." and returned as "localhost".
                        if ((queue).Equals("."))
                        {
                            queue = "localhost";
                        }
                    }
                }
            }
            catch (Exception e)
            {
                fAgent.IAgent_getModuleFeedback().debug("[BackendNameFormatter] Unable to determine queue host.", e);
            }

            if (queue != null)
            {
                return queue;
            }

            return kDefaultAddress;
        }
    }
}
