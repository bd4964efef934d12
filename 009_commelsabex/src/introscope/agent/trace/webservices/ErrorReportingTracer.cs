/*
 * Counts, per interval, calls that end with an exception when the error-snapshot feature accepts
 * the error. startTrace pushes the blame stack. finishTrace builds an error message, notes a
 * boundary error, adds one incident to a long interval counter and finally pops the blame stack.
 */
using com.melsabex.introscope.agent.errors;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.metric;
using com.melsabex.wilyassert;
using com.melsabex.util.properties;
using System;
using System.Runtime.CompilerServices;
namespace com.melsabex.introscope.agent.trace.webservices
{
    
    public class ErrorReportingTracer:ASingleMetricTracerFactory
    {
        public ErrorReportingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject):base(agent, parameters, probe, sampleTracedObject)
        {
        }
        
    
        public override void  ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // startTrace only touches the blame stack; finishTrace removes that entry again.
            addToBlameStackIfEnabled(data);
        }
        
        protected internal override IDataAccumulator createDataAccumulator(System.String formattedMetricName)
        {
            return getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(formattedMetricName);
        }
        
        public override void  ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            if (data.hasInvocationThrownException())
            {
    
                System.Exception exception = data.getInvocationThrownException();

                System.String resource = formatParameterizedResource(data);
                // The message is the resource, the exception type name and the exception text, for
                // example "R: System.TimeoutException: timed out" for a formatted resource R.
                System.String errorMessage = resource + ": " + exception.GetType().FullName + ": " + exception.Message;

                if (ErrorSnapshotFeatureFactory.flagErrorInManagedApplication(errorMessage))
                {
                    try
                    {
                        getAgent().IAgent_getComponentTracer().noteBoundaryError();
                        ILongIntervalCounterDataAccumulator accumulator = (ILongIntervalCounterDataAccumulator) getDataAccumulator(data);
                        accumulator.ILongIntervalCounterDataAccumulator_addSingleIncident();
                    }
                    catch (ESEException)
                    {
                        // An ESEException raised in this block is turned into an assertion failure
                        // labelled as a metric type conflict.
                        Assertion.melsabexFail("Metric type conflict");
                    }
                }
            }
            // Runs whether or not an exception was seen, matching the push in startTrace.
            removeFromBlameStackIfEnabled(data);
        }
}
}
