/*
 * Reports an error at finish for invocations that threw an exception. It feeds the error
 * repository and the upstream error metric, sends an error snapshot and decorates transactions. It
 * does nothing at start and creates no data accumulator, so all of its effects come from the
 * finish path.
 */
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.stat;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.hc2
{
    public class LegacyCompatibleErrorReportingTracer : com.melsabex.introscope.agent.trace.ASingleMetricTracerFactory
    {
        public LegacyCompatibleErrorReportingTracer(IAgent agent, AttributeListing parameters, 
            ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // we do not use calculateErrorDetected(data) because it would always be true since
            // the tracer that detects the error has finshed, but we're still being invoked.
            if (data.hasInvocationThrownException())
            {
                var thrown = data.getInvocationThrownException();
                var errorMessage = buildErrorMessage(data);
                IStackElement stackElement = VirtualStack.peek();
                // Both qualification and a non-null top of the virtual stack are required. If
                // either fails, nothing is recorded, not even the error repository update.
                if (ErrorFeature.evalErrorQualificationForCurrTxn(getAgent(), thrown, errorMessage) && stackElement != null)
                {
                    ErrorFeature.createAndUpdateErrorRepository(getFormattedName(), getDataAccumulatorFactory(), data, getAgent());
                    // The upstream metric is incremented from the invocation itself, while the
                    // snapshot and decoration use the stack top.
                    ErrorFeature.incrementUpstreamErrorMetric(data);
                    ErrorFeature.constructAndSendErrorSnapshotToServerWithOtherStackElementOnTop(data, errorMessage, getAgent(), stackElement);
                    ErrorFeature.decorateTransactionsWithErrorOnOtherStackElement(data, errorMessage, stackElement);
                }
            }
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // Empty method body is correct here in this different implementation
            // of ErrorReportingTracer.
        }

        protected internal override IDataAccumulator createDataAccumulator(string formattedMetricName)
        {
            // Returns null; the error repository is created at finish through ErrorFeature
            // instead.
            return null;
        }

        string buildErrorMessage(InvocationData data)
        {
            // The formatted resource and the fetched error text are joined by a colon; for
            // example, resource "Backends" and text "timeout" give "Backends:timeout".
            string ret = getFormattedResource() + ":" + ErrorFeature.fetchErrorMessage(data);
            return ret;
        }
    }
}
