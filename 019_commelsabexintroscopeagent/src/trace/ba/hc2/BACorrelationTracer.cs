/*
 * Declares a browser-agent correlation tracer that takes no action. Its start and finish callbacks
 * are empty, and it reports kNone reentrancy. It always reports itself as shut off. The only
 * method with logic, IsActionAsync, checks the invocation's MVC async marker, and no callback here
 * calls it.
 */
using System;
using com.melsabex.introscope.agent.trace.ba.csp;
using com.melsabex.introscope.agent.trace.cas;

namespace com.melsabex.introscope.agent.trace.ba.hc2
{
    /// <summary>
    /// Derives from ASingleInstanceTracerFactory, not the HC variant, and its constructor only
    /// forwards its arguments to the base.
    /// </summary>
    public class BACorrelationTracer : ASingleInstanceTracerFactory, ITracer
    {
        //Reentrancy as a BlamePoint
        private ReentrancyLevel fReentrancyLevel;
        private readonly com.melsabex.introscope.agent.IAgent agent;
        static com.melsabex.util.feedback.Module sModule = new com.melsabex.util.feedback.Module("BrowserAgent");
        bool IsAsync;

        public BACorrelationTracer(com.melsabex.introscope.agent.IAgent agent,
                                   com.melsabex.util.properties.AttributeListing parameters,
                                   ProbeIdentification probe,
                                   Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
        }

        private bool IsActionAsync(InvocationData data)
        {
            // The marker is read from the invocation data under KAgentConstants.MVCActionAsyncKey.
            Object ActionAsync = data.get(com.melsabex.introscope.agent.KAgentConstants.MVCActionAsyncKey);
            if (ActionAsync != null)
            {
                // Returns true only for the exact string "True", compared case-sensitively. A
                // missing value gives false, and a non-string value makes the cast throw.
                if (((System.String)ActionAsync).Equals("True"))
                  return true;
            }
            return false ;
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kNone ;

        }

        public override Boolean ITracerFactory_isShutoff()
        {
            // Always returns true, whatever the probe or configuration.
            return true;
        }
    }
}
