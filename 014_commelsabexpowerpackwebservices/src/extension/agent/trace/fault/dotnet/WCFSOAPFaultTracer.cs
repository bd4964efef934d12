/*
 * Counts SOAP faults for probed methods whose first parameter carries the fault exception, or null
 * when there is none. Entry pushes onto the blame stack. On exit, reportFaultIfExists inspects
 * parameter 0 and may flag an error snapshot and a boundary error. The blame stack is then popped
 * and its snapshot captured. When a fault exists and the counter is not shut off, one incident is
 * added carrying that snapshot.
 */
using System;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.errors;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.powerpack.webservices.dotnet;
using com.melsabex.util.properties;

namespace com.melsabex.powerpack.webservices.@extension.agent.trace.fault.dotnet
{
    public class WCFSOAPFaultTracer : ASingleMetricTracerFactory
    {
        #region Constructors
        public WCFSOAPFaultTracer(IAgent agent, AttributeListing parameters, 
            ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        { 
        }
        #endregion

        #region ITracer functions
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // This push is always paired with removeFromBlameStackIfEnabledAndReturnSnapshot in
            // finish.
            base.addToBlameStackIfEnabled(data);
            
        }

        protected override IDataAccumulator createDataAccumulator(String formattedMetricName)
        {
            // This is a long-interval counter, with one incident per reported fault.
            return base.getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(formattedMetricName);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // The returned bool only says whether parameter 0 was non-null; it is true even when
            // no snapshot was flagged.
            bool faultExists = this.reportFaultIfExists(data);
            // The pop happens for every invocation, fault or not, and its snapshot is attached to
            // the incident so the count carries blame context.
            BlameStackSnapshot blameSnapShot = base.removeFromBlameStackIfEnabledAndReturnSnapshot(data);
            WSMUtils.getLogger().debug(WSMUtils.getModule(), "ITracer_finishTrace*" + blameSnapShot);
            if (faultExists)
            {
                try
                {
                    WSMUtils.getLogger().debug(WSMUtils.getModule(), "ITracer_finishTrace - fault");
                    ILongIntervalCounterDataAccumulator dataAccumulator 
                        = (ILongIntervalCounterDataAccumulator) base.getDataAccumulator(data);
                    WSMUtils.getLogger().debug(WSMUtils.getModule(), "ITracer_finishTrace - fault" + dataAccumulator);

                    // A shut-off accumulator is left untouched, but the snapshot and boundary
                    // error above are still reported.
                    if (!dataAccumulator.IDataAccumulator_isShutOff())
                    {
                        WSMUtils.getLogger().debug(WSMUtils.getModule(), "ITracer_finishTrace - fault - if loop");
                        dataAccumulator.ILongIntervalCounterDataAccumulator_addSingleIncident(blameSnapShot);
                    }
                } 
                catch (ESEException ise) 
                {
                    WSMUtils.getLogger().debug(WSMUtils.getModule(), "ITracer_finishTrace - fault" + ise);
                    com.melsabex.wilyassert.Assertion.melsabexFail("Metric type conflict");
                }
            }
        }

        /// <summary>
        /// Precondition: parameter 0 is an Exception or null; any other type makes the cast throw.
        /// </summary>
        private bool reportFaultIfExists(InvocationData data)
        {
            //check if SOAP Fault was thrown
            Exception exception = (Exception)data.getInvocationParameterAsObject(0);
            if (exception != null)
            {
                WSMUtils.getLogger().debug(WSMUtils.getModule(), "reportFaultIfExists " + exception);

                String formattedResource = base.getFormattedResource();

                // The index only tests whether the unformatted resource contains the
                // operation-name placeholder.
                int index = formattedResource.IndexOf(KConstants.kOperationNamePlaceholder);

                // Example: "SOAP Fault: Svc|GetData: System.ServiceModel.FaultException: bad
                // input".
                String snapshotErrorName = "SOAP Fault: " 
                    + base.formatParameterizedResource(data) + ": " 
                    + exception.GetType().FullName + ": " + exception.Message;

                // Short-circuit: without the placeholder, flagging is not attempted. A boundary
                // error is noted only when flagging returns true.
                if (index != -1 && ErrorSnapshotFeatureFactory.flagErrorInManagedApplication(
                        snapshotErrorName))
                {
                    base.getAgent().IAgent_getComponentTracer().noteBoundaryError();
                }
            }
            return (exception!=null);
        }
        #endregion
    }
}
