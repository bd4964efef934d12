/*
 * Frontend tracer for controller methods. Start and finish run the base frontend tracing only for
 * invocations that are neither Razor pages nor asynchronous actions, but start always initializes
 * the global AsyncLocal data. When a frontend blame element ends, the FrontendTxnTraceId parameter
 * is removed from the cross-process correlation cache.
 */
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using FrontendTracer = com.melsabex.introscope.agent.trace.hc2.FrontendTracer;

namespace com.melsabex.introscope.agent.MVC
{
    class ControllerFrontendTracer : FrontendTracer
    {
        private static readonly Module module = new Module("ControllerFrontendTracer");
        private readonly IModuleFeedbackChannel logger;

        public ControllerFrontendTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            logger = agent.IAgent_getModuleFeedback();
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // The AsyncLocal setup after this block runs even when this test skips the base start.
            if (!Helper.IsRazorPage(data) && !Helper.IsActionAsync(data, logger, module, logger.isDebugEnabled(module)))
            {
                base.ITracer_startTrace(tracerIndex, data);
            }
            //Initialize AsyncLocal
            AsyncLocalHelper.SetGlobalAsyncLocalData(data, logger, module);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // Finish has no AsyncLocal counterpart; it only mirrors the skip test used in start.
            if (!Helper.IsRazorPage(data) && !Helper.IsActionAsync(data, logger, module, logger.isDebugEnabled(module)))
            {
                base.ITracer_finishTrace(tracerIndex, data);
            }
        }

        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
            // The base end processing runs first, before the cache entry is removed.
            base.doOnEndTrace(tracerIndex, elementData, element);

            IBlameTransactionElement txn = element as IBlameTransactionElement;

            // Only frontend elements clear the cache; other elements, and elements that are not
            // IBlameTransactionElement, leave it intact.
            if (txn != null && txn.isFrontend())
            {
                checkCacheConsistency();
            }
        }

        private void checkCacheConsistency()
        {
            // A null cache means there is nothing to clear.
            SharedCrossProcessData data = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();

            if (data != null)
            {
                /*
                * remove external parameter from cache at frontend BT exit, as we assume that you will not require any further
                * processing in this transaction.
                */
                data.removeParamIn("FrontendTxnTraceId");
            }
        }
    }
}
