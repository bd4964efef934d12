using System;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.feature;

namespace com.melsabex.powerpack.webservices.extension.agent.trace.fault.dotnet.hc2
{
    /// <summary>
    /// Single-metric tracer whose only work happens at finish: it records errors thrown by the
    /// traced invocation and keeps a long-interval counter as its metric.
    /// </summary>
    public class ErrorReportingTracer : com.melsabex.introscope.agent.trace.ASingleMetricTracerFactory
    {
        public ErrorReportingTracer(com.melsabex.introscope.agent.IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }

        /// <summary>
        /// Nothing is measured at start; all error handling waits until the invocation's outcome is
        /// known in finish.
        /// </summary>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // no-op
        }

        /**
        * {@inheritDoc}
        */
        protected override IDataAccumulator createDataAccumulator(string formattedMetricName)
        {
            // The metric is a counter over a long interval, so errors are counted, not timed.
            return getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(formattedMetricName);
        }

        /**
        * If the invocation threw an exception, reports it through the ErrorFeature class
        * and decorates the transaction trace with the error.
        *
        * {@inheritDoc}
        */
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // only record metric if there was an exception thrown
            if (data.hasInvocationThrownException())
            {
                // Reached only when the invocation threw, so the exception read here is the one
                // that escaped the traced method.
                Exception throwable = data.getInvocationThrownException();

                // Runs before the parameterized resource is formatted; the return value is
                // discarded, and the ordering is kept as it stands.
                getFormattedResource();
                // The signature is "<resource>: <exception type full name>: <message>", for
                // example "Svc|Op: System.TimeoutException: timed out".
                String errorSignature = formatParameterizedResource(data) + ": " + throwable.GetType().FullName + ": " + throwable.Message;

                // see if the errorSignature qualifies as an error for the current transaction
                if (ErrorFeature.evalErrorQualificationForCurrTxn(getAgent(), throwable, errorSignature))
                {
                    // The upstream metric, the snapshot and the trace decoration are recorded only
                    // when the signature qualifies as an error for the current transaction.
                    ErrorFeature.incrementUpstreamErrorMetric(data);
                    ErrorFeature.constructAndSendErrorSnapshotToServer(data, errorSignature, getAgent());

                    //decorateTransactionsWithError 
                    ErrorFeature.decorateTransactionsWithError(data, errorSignature);                

                }
                // increment the self metric regardless of whether it's "upstreamable";
                ErrorFeature.incrementSelfErrorMetric(data);
            }
        }
    }
}
