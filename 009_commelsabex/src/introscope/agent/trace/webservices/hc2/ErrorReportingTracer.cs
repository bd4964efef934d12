/*
 * Reports invocations that end in an exception, unless the error reporting service says to ignore
 * the message. Nothing happens at start. At finish a message is built from the resource, exception
 * type and text. If it is kept, the error metric is incremented, a snapshot is sent and the
 * transactions are decorated, in that order.
 */
using com.melsabex.introscope.agent.errors;
using com.melsabex.introscope.agent.feature;
using com.melsabex.introscope.agent.stat;
using com.melsabex.util.properties;
using System;
using System.Runtime.CompilerServices;
namespace com.melsabex.introscope.agent.trace.webservices.hc2
{
    /// <summary>
    /// This class reports errors to the agent.
    /// </summary>
    public class ErrorReportingTracer:ASingleMetricTracerFactory
    {
        public ErrorReportingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject):base(agent, parameters, probe, sampleTracedObject)
        {
        }
        

        /// <summary>
        /// Empty: unlike the webservices ErrorReportingTracer, this one does not push the blame
        /// stack, so finishTrace has nothing to pop.
        /// </summary>
        public override void  ITracer_startTrace(int tracerIndex, InvocationData data)
        {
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
                // Same format as the other ErrorReportingTracer, for example "R:
                // System.IO.IOException: disk full"; shouldIgnore decides on this whole string.
                System.String errorMessage = resource + ": " + exception.GetType().FullName + ": " + exception.Message;

                if (!ErrorReportingService.shouldIgnore(errorMessage))
                {
                    //increment error metric
                    ErrorFeature.incrementErrorMetric(data);
    
                    //send the error snapshot to the manager
                    ErrorFeature.constructAndSendErrorSnapshotToServer(data, errorMessage, getAgent());
    
                    //decorate the transaction with the error
                    ErrorFeature.decorateTransactionsWithError(data, errorMessage);
                }
            }
        }
    }
}
