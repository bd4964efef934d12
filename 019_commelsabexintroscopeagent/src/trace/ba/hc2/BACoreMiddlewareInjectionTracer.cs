/*
 * Defines a tracer factory that takes no action on any callback. Every trace callback is empty,
 * and the reentrancy level is kNone. The factory always reports itself as shut off. Its
 * constructor only passes its arguments to ASingleInstanceTracerFactoryHC.
 */
using System;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.asp;

namespace com.melsabex.introscope.agent.trace.ba.hc2
{
    /// <summary>
    /// Registers as a tracer but performs no injection and no timing. Each callback returns
    /// immediately without touching the invocation data.
    /// </summary>
    public class BACoreMiddlewareInjectionTracer : ASingleInstanceTracerFactoryHC, ITracer
    {
        //Reentrancy as a BlamePoint
        private ReentrancyLevel fReentrancyLevel;

        private com.melsabex.introscope.agent.IAgent fAgent;
        private com.melsabex.util.feedback.IModuleFeedbackChannel feedback;

        static private readonly bool kLogHttpProperties = true;
        static com.melsabex.util.feedback.Module sModule = new com.melsabex.util.feedback.Module("BrowserAgent");

        static bool initFlag = false;

        /// <summary>
        /// Keeps the standard tracer-factory constructor signature; all setup is left to the base
        /// class, and no fields are assigned.
        /// </summary>
        public BACoreMiddlewareInjectionTracer(com.melsabex.introscope.agent.IAgent agent,
                                                com.melsabex.util.properties.AttributeListing parameters,
                                                ProbeIdentification probe,
                                                object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
        }

        private void injectBAMiddlewareFilter(InvocationData data)
        {
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
        }

        //Metric reentrancy
        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            // Returns kNone, so no reentrancy level is requested for this tracer.
            return ReentrancyLevel.kNone;
        }

        protected override void doOnAbortedTransactionEndTrace(int tracerIndex, IStackElement elementData)
        {
        }

        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
        }

        public override void doOnStartTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
        }

        //Stop the request from being instrumented by other Tracers.
        public override Boolean ITracerFactory_isShutoff()
        {
            // Unlike BACoreFilterInjectionTracer, this does not depend on any configuration: it is
            // shut off in every case.
            return true;
        }
    }
}
