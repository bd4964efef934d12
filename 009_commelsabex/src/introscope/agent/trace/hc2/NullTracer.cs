/*
 * Tracer factory that is also its own tracer and does nothing. Both trace callbacks are empty, it
 * reports no reentrancy and it is never shut off, so attaching it to a probe records nothing.
 */
using System;


using IAgent = com.melsabex.introscope.agent.IAgent;


namespace com.melsabex.introscope.agent.trace.hc2
{
    using AttributeListing = com.melsabex.util.properties.AttributeListing;
    using FormatException = System.FormatException;

    using ITracer = com.melsabex.introscope.agent.trace.ITracer;

    public class NullTracer : ASingleInstanceTracerFactory, ITracer
    {
        public NullTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
        }
        
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
        }
        
        /// <summary>
        /// kNone is returned directly instead of being computed from the parameters.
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
