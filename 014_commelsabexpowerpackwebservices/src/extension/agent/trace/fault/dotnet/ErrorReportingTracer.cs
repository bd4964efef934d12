/*
 * Counts probed invocations that end by throwing, and keeps the blame stack in step with the call.
 * Entry pushes onto the blame stack. On exit with an exception, it may flag an error snapshot,
 * notes a boundary error and adds one incident to a long-interval counter. The blame stack is
 * popped at the end whether or not anything was thrown.
 */
using System;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.errors;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.metric;
using com.melsabex.powerpack.webservices.dotnet;
using com.melsabex.util.properties;

namespace com.melsabex.powerpack.webservices.@extension.agent.trace.fault.dotnet
{
    /// <summary>
    /// This gets composed by the actual tracer classes per instrument mapping
    /// </summary>
    public class ErrorReportingTracer : ASingleMetricTracerFactory
    {
        #region Constructors
        public ErrorReportingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe,
            object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }
        #endregion

        #region ITracer functions
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // This push is matched by removeFromBlameStackIfEnabled at the end of
            // ITracer_finishTrace.
            base.addToBlameStackIfEnabled(data);
        }

        protected override IDataAccumulator createDataAccumulator(String formattedMetricName)
        {
            // The counter accumulator adds one incident per thrown exception within each interval.
            return base.getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(formattedMetricName);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            if (data.hasInvocationThrownException())
            {
                Exception e = data.getInvocationThrownException();
                String formattedResource = base.getResource();
                // If the unformatted resource ends in the namespace placeholder or class-name
                // constant, no snapshot is flagged, but the boundary error and counter below still
                // run. Snapshot text example: "Svc|Op: System.TimeoutException: timed out".
                if(!formattedResource.EndsWith(KConstants.kNamespacePlaceholder) && !formattedResource.EndsWith(KConstants.kClassName)) {
                    ErrorSnapshotFeatureFactory.flagErrorInManagedApplication(
                        base.formatParameterizedResource(data) + ": " + 
                        e.GetType().FullName  + ": " + e.Message
                  );
                }

                try
                {
                    // If noteBoundaryError throws, the counter is not incremented. An ESEException
                    // is turned into a metric-type-conflict assertion.
                    base.getAgent().IAgent_getComponentTracer().noteBoundaryError();
                    ((ILongIntervalCounterDataAccumulator)base.getDataAccumulator(data)).ILongIntervalCounterDataAccumulator_addSingleIncident();
                }
                catch (ESEException)
                {
                    com.melsabex.wilyassert.Assertion.melsabexFail("Metric type conflict");
                }

            }
            // This runs on both the normal and the exception path, balancing the push made in
            // start.
            base.removeFromBlameStackIfEnabled(data);
        }
        #endregion 
    }
}
