/*
 * Blame-point tracer for controller methods that skips both start and finish when the invocation
 * is a Razor page or an asynchronous action. Whether it creates metrics is widened by an agent
 * property that is read once in the constructor.
 */
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.MVC
{
    public sealed class ControllerBlamePointTracer : BlamePointTracer
    {
        private static readonly Module module = new Module("ControllerBlamePointTracer");
        private readonly IModuleFeedbackChannel logger;

        private readonly bool ShouldCreateActionMetrics;

        public ControllerBlamePointTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            logger = agent.IAgent_getModuleFeedback();
            // Read once at construction with a default of false and stored in a readonly field, so
            // later property changes do not reach this tracer.
            ShouldCreateActionMetrics = agent.IAgent_getIndexedProperties().safeGetBooleanProperty(Helper.KActionEnabledPropertyKey, false, logger, agent.IAgent_getStringLocalizer());
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // Start and finish apply the same test, so for a given invocation both run or both are
            // skipped, as long as the test gives the same answer each time.
            if (!Helper.IsRazorPage(data) && !Helper.IsActionAsync(data, logger, module, logger.isDebugEnabled(module)))
            {
                base.ITracer_startTrace(tracerIndex, data);
            }
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            if (!Helper.IsRazorPage(data) && !Helper.IsActionAsync(data, logger, module, logger.isDebugEnabled(module)))
            {
                base.ITracer_finishTrace(tracerIndex, data);
            }
        }

        protected override bool ShouldCreateMetrics()
        {
            // Metrics are created when the action property is on; otherwise the base decision
            // applies.
            return ShouldCreateActionMetrics || base.ShouldCreateMetrics();
        }
    }
}
