/*
 * Attaches a WCF message inspector to each client or service runtime that the probed method hands
 * back, and records no metric of its own. The decision is made when the probed call finishes, not
 * when it starts. A new MessageInspector is built with a flag read once from agent properties. It
 * is added to a ClientRuntime when the probe's runtime class name is "ClientRuntime", and to a
 * DispatchRuntime otherwise. Any cast or add failure is logged at debug level and swallowed.
 */
using System;
using System.ServiceModel;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.powerpack.webservices.@extension;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.webservices
{
    public class WCFCorIDTracer : ASingleMetricTracerFactory 
    {
        #region Constants
        public const string kCorrelationIdElementName = "WSCorIDSOAPHeader";
        public const string kCorrelationIdAttributeName = "CorID";
        public const string kCorrelationIdNamespace = "http://apm.example/apm";
        public const string WSCorIDSOAPHeaderName = "WSCorIDSOAPHeader";
        public const string WSCorIDSOAPHeaderNamespace = "http://apm.example/apm";
        private const string clientRuntimeSimpleClassName = "ClientRuntime";
        private static Module kModule = new Module("WSM");
        #endregion

        
        private MessageInspector inspector;
        private IAgent agent;
        private bool shouldCloseMessageBuffer;
        private string opName;
        private string opNS;
        /// <summary>
        /// Agent property key for the flag passed to every MessageInspector this tracer creates.
        /// </summary>
        private string kShouldCloseMessageBuffer = "com.melsabex.introscope.soa.wcf.closemessagebuffer";

        #region Constructors
        public WCFCorIDTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe,
            object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            this.agent = agent;
            // Read once at construction with false as the default, so later property changes do
            // not reach inspectors created by this tracer instance.
            this.shouldCloseMessageBuffer = agent.IAgent_getIndexedProperties().
                safeGetBooleanProperty(kShouldCloseMessageBuffer, false, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
        }
        #endregion

        #region ITracer functions
        /// <summary>
        /// Nothing to do on entry; the inspector is attached in ITracer_finishTrace.
        /// </summary>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {     
        }

        /// <summary>
        /// No accumulator is created, because this tracer's only job is to attach the inspector.
        /// </summary>
        protected override com.melsabex.introscope.agent.stat.IDataAccumulator createDataAccumulator(String formattedMetricName)
        {
            return null;
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // A new inspector is created for each finished invocation and replaces the previous
            // one held in the field.
            inspector = new MessageInspector(shouldCloseMessageBuffer);
            String className = data.getProbeInformation().getProbeIdentification().getRuntimeSimpleClassName();
            // This is an exact, case-sensitive match, and any other class name is handled as a
            // service-side DispatchRuntime.
            if (className.Equals(clientRuntimeSimpleClassName))
            {
                try
                {
                    // If the invocation object is not a ClientRuntime, the cast throws and is
                    // caught below.
                    System.ServiceModel.Dispatcher.ClientRuntime clientRuntime =
                        (System.ServiceModel.Dispatcher.ClientRuntime)data.getInvocationObject();
                    clientRuntime.MessageInspectors.Add(inspector);
                   
                }
                catch (Exception e)
                {

                    // The failure is only logged, and the probed call continues without an
                    // inspector.
                    base.getAgent().IAgent_getModuleFeedback().debug("WCFCorIDTracer: FinishTrace " +
                            "Cannot add Message Inspector to the Client Runtime - " + e.Message);
                }
            }
            else
            {
                try
                {
                    System.ServiceModel.Dispatcher.DispatchRuntime dispatchRuntime =
                        (System.ServiceModel.Dispatcher.DispatchRuntime)data.getInvocationObject();
                    // This is the service-side counterpart: the cast fails for anything that is
                    // not a DispatchRuntime.
                    dispatchRuntime.MessageInspectors.Add(inspector);
                }
                catch (Exception e)
                {

                    base.getAgent().IAgent_getModuleFeedback().debug("WCFCorIDTracer: FinishTrace " +
                            "Cannot add Message Inspector to the Dispatch Runtime - " + e.Message);
                }
            }
        }
        #endregion

    }
}
