/*
 * Counts exceptions through ErrorFeature without touching the blame stack. startTrace does
 * nothing, and when the invocation threw, finishTrace builds a signature from resource, exception
 * type and message. If ErrorFeature qualifies that error for the current transaction, it raises
 * the upstream metric, sends a snapshot and decorates transactions. The self error metric is
 * raised for every thrown exception either way.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.errors;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.powerpack.webservices.dotnet;

namespace com.melsabex.powerpack.webservices.@extension.agent.trace.fault.dotnet.hc2
{
	public class ErrorReportingTracer : ASingleMetricTracerFactory
	{
		public ErrorReportingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

		/// <summary>
		/// Empty, so this variant never pushes onto the blame stack and finish has nothing to pop.
		/// </summary>
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
    }

		protected override IDataAccumulator createDataAccumulator(string formattedMetricName)
		{
			return getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(formattedMetricName);
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
      if (data.hasInvocationThrownException())
      {
        Exception thrownException = data.getInvocationThrownException();
        string metricName = getFormattedResource();

        string errorSignature = formatParameterizedResource(data) + ": " + thrownException.GetType().FullName + ": " + thrownException.Message;

        if (ErrorFeature.evalErrorQualificationForCurrTxn(getAgent(), thrownException, errorSignature))
        {
          ErrorFeature.incrementUpstreamErrorMetric(data);
          ErrorFeature.constructAndSendErrorSnapshotToServer(data, errorSignature, getAgent());
          ErrorFeature.decorateTransactionsWithError(data, errorSignature);
        }

        ErrorFeature.incrementSelfErrorMetric(data);

      }
    }
	}

}
