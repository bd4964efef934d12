/*
 * Acts as a blame point tracer that also attaches a parameter dump to each invocation it traces.
 * At start it registers itself as the invocation's parameter callback. When parameters are later
 * requested for that invocation, a ParameterDumper built from the agent and the invocation fills
 * the supplied map. The transaction elements it builds carry no parameter map and no repositories,
 * and the tracer reports kNone as its reentrancy level.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.hc2
{
    public class FullTTDetailsTracer : BlamePointTracer, IInvocationDataParameterCallback
    {
        private static readonly com.melsabex.util.feedback.Module module = new com.melsabex.util.feedback.Module("FullTTDetailsTracerHC2");

        /// <summary>
        /// Kept because the parameter callback needs the agent to construct each ParameterDumper.
        /// </summary>
        private readonly IAgent agent;

        public FullTTDetailsTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            this.agent = agent;
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // The callback is registered on every start, before the base blame point start logic
            // runs.
            data.setParameterCallback(this);
            base.ITracer_startTrace(tracerIndex, data);
        }

        protected override MelsabexTransactionElement constructTransactionElement(object key, string metricName,
                                                                   int blameStatus, bool isStartTrace,
                                                                   com.melsabex.introscope.agent.trace.cas.ITransactionElement parent,
                                                                   com.melsabex.introscope.agent.trace.cas.IBlameTransactionElement previous,
                                                                   com.melsabex.introscope.agent.trace.cas.IBlameTransactionElement start,
                                                                   ProbeInformation probeInformation)
        {
            MapGlue metricPlusAssociatedParameters = null;
            com.melsabex.introscope.agent.trace.cas.IRepository kProgressCounter2ValueRepository = null;
            com.melsabex.introscope.agent.trace.cas.IRepository globalErrorRepository = null;
            com.melsabex.introscope.agent.trace.cas.IRepository otherValueRepository = null;
            com.melsabex.introscope.agent.trace.cas.IRepository commonCallCountRepository = null;
            com.melsabex.introscope.agent.trace.cas.IRepository kProgressCounter3ValueRepository = null;
            // The element is built with null for the parameter map and for all five repositories.
            // Its blame status comes from this factory's getBlameStatus() rather than the
            // blameStatus argument. Key, metric name, start flag, parent, previous and start
            // links, probe information and the subscription and filter settings are passed through
            // unchanged.
            MelsabexTransactionElement ret = new MelsabexTransactionElement(key, metricName, getBlameStatus(), isStartTrace,
                                                                    parent, previous, start, metricPlusAssociatedParameters, kProgressCounter2ValueRepository,
                                                                    otherValueRepository,
                                                                    kProgressCounter3ValueRepository,
                                                                    commonCallCountRepository, globalErrorRepository,
                                                                    probeInformation,
                                                                    subscribeToDownstreamErrors(),
                                                                    subscribeToDownstreamStalls(),
                                                                    getFilterEnablerBit());
            return ret;
        }
        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            // kNone is returned regardless of configuration.
            return ReentrancyLevel.kNone;
        }

        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            // A new dumper is created for each call, and it writes its entries into the map passed
            // in.
            ParameterDumper dumper = new ParameterDumper(agent, data);
            dumper.IComponentParameterCallback_addParameters(parameters);
        }

    }
}
