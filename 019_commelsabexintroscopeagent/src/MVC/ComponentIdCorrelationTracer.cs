/*
 * Touches the current correlation id around each traced call. On start it asks a fresh
 * CorrelationId for the outgoing id stripped for a header; on finish it decrements the correlation
 * count through ABaseCorrelationId. It is never shut off and allows instance-level reentrancy.
 */
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.MVC
{
    public class ComponentIdCorrelationTracer : ASingleInstanceTracerFactory
    {
        private IAgent fAgent;
        private IModuleFeedbackChannel fLogger;
        Module kModule = new Module("ComponentIdCorrelationTracer");

        public ComponentIdCorrelationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fAgent = agent;
            fLogger = new ModuleFeedbackChannelWrapper(agent.IAgent_getModuleFeedback(), kModule);
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // The returned string is not used; only the call itself is made.
            new CorrelationId().getOutgoingCorrelationIdStrippedForHeader();
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            ((ABaseCorrelationId)new CorrelationId()).decrementCorrelationCount();
        }

        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kInstance;
        }
    }
}
