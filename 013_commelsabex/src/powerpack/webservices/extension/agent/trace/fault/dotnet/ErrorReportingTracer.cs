/*
 * Counts exceptions at a probed boundary. startTrace pushes onto the blame stack. When the
 * invocation threw, finishTrace flags an error snapshot, notes a boundary error and adds one
 * incident to a long-interval counter before popping the blame stack.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.errors;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.powerpack.webservices.dotnet;

namespace com.melsabex.powerpack.webservices.@extension.agent.trace.fault.dotnet
{
	public class ErrorReportingTracer : ASingleMetricTracerFactory
	{
		public ErrorReportingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			addToBlameStackIfEnabled(data);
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
				string metricName = getResource();
				// The snapshot is skipped when the unformatted resource ends with the namespace or
				// class placeholder. The message joins resource, exception type and message with
				// ": ", e.g. "…: System.FormatException: bad input".
				if (!(metricName.EndsWith(KConstants.kNamespacePlaceholder) || metricName.EndsWith(KConstants.kClassName)))
				{
					string[] metricArgs = new string[] { formatParameterizedResource(data), ": ", thrownException.GetType().FullName, ": ", thrownException.Message };
					ErrorSnapshotFeatureFactory.flagErrorInManagedApplication(string.Concat(metricArgs));
				}
				try
				{
					getAgent().IAgent_getComponentTracer().noteBoundaryError();
					((ILongIntervalCounterDataAccumulator)getDataAccumulator(data)).ILongIntervalCounterDataAccumulator_addSingleIncident();
				}
				catch (ESEException mtce)
				{
					// An ESEException from the counter update is reported through an assertion
					// instead of propagating.
					com.melsabex.wilyassert.Assertion.melsabexFail("Metric type conflict");
				}
			}
			// Runs whether or not the call threw, matching the push in startTrace.
			removeFromBlameStackIfEnabled(data);
		}
	}

}
