/*
 * Suppresses downstream servlet tracing for the span of a traced call. Start disables it on the
 * virtual stack's transaction cache, and finish enables it again.
 */
using System;

using IAgent = com.melsabex.introscope.agent.IAgent;

namespace com.melsabex.introscope.agent.trace.hc2
{
    using AttributeListing = com.melsabex.util.properties.AttributeListing;


    public class ServletTracingDisablingTracer : ASingleInstanceTracerFactory
    {
        public ServletTracingDisablingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // This relies on finishTrace running after each start, so the matching enable call
            // follows this disable.
            com.melsabex.introscope.agent.blame.VirtualStack.getTransactionCache().disableDownstreamServletTracing();
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            com.melsabex.introscope.agent.blame.VirtualStack.getTransactionCache().enableDownstreamServletTracing();
        }

        /// <summary>
        /// Reentrancy is fixed at kNone, and the factory never reports itself as shut off.
        /// </summary>
        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kNone;
        }

        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }
    }
}
