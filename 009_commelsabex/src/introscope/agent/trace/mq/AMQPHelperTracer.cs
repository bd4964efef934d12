using System;

using com.melsabex.introscope.agent;
using com.melsabex.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.mq
{
    /// <summary>
    /// AMQP helper tracer used to cache host address of AMQP messaging.
    /// </summary>
    public sealed class AMQPHelperTracer : ASingleInstanceTracerFactory
    {
        private IAgent fAgent;
        private IModuleFeedbackChannel fLogger;
        private static Module sModule = new Module("AMQPHelper");

        public AMQPHelperTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) :
            base(agent, parameters, probe, sampleTracedObject)
        {
            fAgent = agent;
            fLogger = new ModuleFeedbackChannelWrapper(fAgent.IAgent_getModuleFeedback(), sModule);
        }

        //default allocation/release methods
        public override ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData data)
        {
            return this;
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
        }

        public override void ITracerFactory_releaseTracer(int tracerIndex, ITracer tracer)
        {
        }

        /// <summary>
        /// Save the link name, if it's of type [SenderLink, ReceiverLink, ListenerLink]
        /// for link names to determine the address of AMQP source/destination.
        /// </summary>
        /// <param name="tracerIndex"> index of the tracer</param>
        /// <param name="data">data related to the invocation</param>
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            object invocationObj = data.getInvocationObject();
            if (invocationObj == null)
            {
                // Logs and returns; without the invoking link object no address can be cached.
                fLogger.debug(sModule, "Invocation data is not available for AMQP tracer.");
                return;
            }

            //in order to find a registered link (in amqp.dll with type openlink of type link)
            if (data.getInvocationParameterCount() > 2)
            {
                object openLink = data.getInvocationParameterAsObject(2);

                // The link kind is decided by the simple type name of the invoking object. Only
                // the three listed names register an address.
                string type = invocationObj.GetType().Name;
                string address = string.Empty;

                //use the type to get the address, if possible
                if (type == "SenderLink")
                {
                    // A sender publishes to its Target address and a receiver reads from its
                    // Source address.
                    address = ReflectionUtil.GetProperty(openLink, new string[] { "Target", "Address" }) as string;
                    // The link object itself is the cache key. Later AMQPNameFormatter lookups
                    // must pass the same instance.
                    AMQPNameFormatter.RegisterAddress(invocationObj, address);
                    fLogger.debug(sModule, "SenderLink saved for -" + address);
                }
                else if (type == "ReceiverLink")
                {
                    address = ReflectionUtil.GetProperty(openLink, new string[] { "Source", "Address" }) as string;
                    AMQPNameFormatter.RegisterAddress(invocationObj, address);

                    fLogger.debug(sModule, "ReceiverLink saved for -" + address);
                }
                else if (type == "ListenerLink")
                {
                    fLogger.debug(sModule, "ListenerLink found.");
                    address = ReflectionUtil.GetProperty(openLink, new string[] { "Target", "Address" }) as string;
                    // A listener link may carry only one side. Target is preferred, and Source is
                    // used when Target is null or empty.
                    if (StringUtils.isEmpty(address)) address = ReflectionUtil.GetProperty(openLink, new string[] { "Source", "Address" }) as string;

                    AMQPNameFormatter.RegisterAddress(invocationObj, address);
                    fLogger.debug(sModule, "ListenerLink saved for -" + address);
                }
                else
                {
                    fLogger.debug(sModule, "Amqp link type not in [SenderLink, ReceiverLink, ListenerLink]. Ignoring link - " + type);
                }
            }
        }

        //default methods
        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            // kNone presumably means every nested call is traced; this tracer only records
            // addresses, it times nothing.
            return ReentrancyLevel.kNone;
        }

        public override Boolean ITracerFactory_isShutoff()
        {
            return false;
        }
    }
}
