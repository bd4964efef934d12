/*
 * Marks the current transaction as non-blocking when a traced method starts. It adds the root
 * parameter "NBThreadTxn" with the value "true" to the blame stack taken from the invocation data.
 * The decision goes through an overridable check that returns true in this class. The finish hook
 * does nothing, and the factory reports no reentrancy tracking and is never shut off.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.transformer.@dynamic;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.properties;
using com.melsabex.util.thread;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.trace
{
    public class NonBlockingTxnMarker : ASingleInstanceTracerFactory
    {
        private const string kBooleanTrue = "true";

        public NonBlockingTxnMarker(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
        }

        /// <summary>
        /// Overridable decision point; subclasses can narrow which transactions get marked.
        /// </summary>
        protected internal virtual bool isCurrentTxnNonBlocking()
        {
            // Always indicates true
            return true;
        }

        protected internal virtual void conditionallyMarkNonBlockingTxn(InvocationData data)
        {
            if (isCurrentTxnNonBlocking())
            {
                ComponentTracer componentTracer = getAgent().IAgent_getComponentTracer();
                // The stack is taken through the agent's component tracer so that the root
                // parameter is attached to this call's transaction.
                IBlameStack blameStack = data.getStack(componentTracer, false);
                componentTracer.addRootParameter(blameStack, "NBThreadTxn", kBooleanTrue);
                // The trace message is built only when trace logging is enabled.
                if (getAgent().IAgent_getModuleFeedback().isTraceEnabled())
                {
                    getAgent().IAgent_getModuleFeedback().trace("NonBlockingTxnMarker current Txn has been marked as non-blocking in nature");
                }
            }
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            conditionallyMarkNonBlockingTxn(data);
        }

        /// <summary>
        /// No reentrancy level is used, so nested calls mark the transaction again, and adding the
        /// same parameter value again changes nothing.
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
