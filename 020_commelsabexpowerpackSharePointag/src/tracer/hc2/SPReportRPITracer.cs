/*
 * Counts calls per interval for each component name. ITracer_startTrace validates the formatted
 * name, stores it at the tracer index and records the wall-clock start time. ITracer_finishTrace
 * skips counting if the invalid flag is set or the name contains the layout-pages marker.
 * Otherwise it builds an interval-counter metric named after the component plus a per-interval
 * suffix and updates that metric's repository with the increaser. The repository is passed through
 * MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent, and a repository returned from that
 * call is the one updated. The suffix can be replaced through the perintervalmetric parameter.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using com.melsabex.introscope.spec.metric;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
using com.melsabex.util.properties;

namespace com.melsabex.powerpack.SharePoint.agent.extensions.tracer.hc2
{
    /// <summary>SPReportRPITracer is invoked based on Unique Mapped of SPSite,SPWeb,SPList,LibraryForm.ASPX or DispalyForm.ASPX
    /// </summary>

    public class SPReportRPITracer : ASingleInstanceTracerFactory
    {
        /// <summary>
        /// Computed once in the constructor from kNone and returned by
        /// ITracerFactory_getReentrancyLevel.
        /// </summary>
        private ReentrancyLevel fReentrancyLevel;
        //addition of per interval
        private string perIntervalAttrSuffix;
        /// <summary>
        /// Stays null unless the perintervalmetric parameter is set; when set, it wins over
        /// perIntervalAttrSuffix through the ?? in doFinishBlamePointTrace.
        /// </summary>
        private string renamedPerIntervalAttrSuffix = null;

        protected internal MelsabexTransactionStructure structure;

        public SPReportRPITracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
            //addition of Per Interval
            perIntervalAttrSuffix = ":" + Kconstants_Feilds.kPerIntervalAttr;
            // A configured value X gives the suffix ":X"; a missing parameter keeps the default
            // suffix.
            string renamedPerIntervalAttr = getParameter("perintervalmetric");
            if (renamedPerIntervalAttr != null)
            {
                renamedPerIntervalAttrSuffix = ":" + renamedPerIntervalAttr;
            }
            structure = MelsabexTransactionStructure.getInstance();
        }

        protected internal virtual string getComponentName(InvocationData data)
        {
            // Send the data for descriptor also
            return string.Intern(formatParameterizedName(data));
        }

        /// <summary>This Method logs rate of Request per period
        /// </summary>
        /// <param name="tracerIndex">tracerIndex used with GC Calls</param>
        /// <param name="data">Invocation Data to get the component Name</param>
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            bool invalidFlag = (bool)data.get_Renamed(Kconstants_Feilds.kTracerInvalidFlag);
            if (invalidFlag)
            {
                if (SPLogger.Logger.isDebugEnabled())
                {
                    SPLogger.Logger.debug
                        (SPLogger.Module, "SPReportRPITracer: InvalidFlag is Set. Exiting ITracer_finishTrace");
                }
                return;
            }
            //Passing the Name to Finish trace soo that metric name can be taken from component itself
            string componentName = data.getComponentNameAt(tracerIndex);
            // Names containing the layout-pages marker are not counted, although their start time
            // was recorded.
            if (!componentName.Contains(Kconstants_Feilds.kLayoutPages))
            {
                doFinishBlamePointTrace(tracerIndex, data, componentName);
            }
        }

        /// <summary>Starts a SPReportArrivalRateTracer transaction.
        /// This logs Start trace to GC
        /// </summary>
        /// <param name="tracerIndex">TracerIndex for GC</param>
        /// <param name="data">Invocation Data to get SiteCollectionName and SiteName</param>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kFALSE);
            string componentName = getComponentName(data);

            // A null or empty name, or one containing any of the four marker strings, sets the
            // flag so that ITracer_finishTrace returns before counting.
            if (string.IsNullOrEmpty(componentName) ||
                     componentName.Contains(Kconstants_Feilds.kDoublePipe) ||
                     componentName.Contains(Kconstants_Feilds.kFOpenBrace) ||
                     componentName.Contains(Kconstants_Feilds.kColon) ||
                     componentName.Contains(Kconstants_Feilds.kPipeColon))
            {
                data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kTRUE);
                return;
            }
            data.setComponentNameAt(componentName, tracerIndex);
            doStartBlamePointTrace(tracerIndex, data, componentName);
        }

        protected internal virtual void doFinishBlamePointTrace(int tracerIndex, InvocationData data, string component)
        {
            long wallClockStartTimestamp = data.getWallClockStartTime();
            long wallClockFinishTimestamp = data.getWallClockFinishTime();
            // Example: with no perintervalmetric parameter, component C gives C followed by ":"
            // and kPerIntervalAttr.
            AgentMetric requestPerIntervalMetric = createPerIntervalMetric(data.getComponentNameAt(tracerIndex)
                        + (renamedPerIntervalAttrSuffix ?? perIntervalAttrSuffix));
            
            // A fresh repository is made with the argument true on every finish. A non-null
            // repository returned from the gatherer call replaces it, so counts for one metric go
            // into the repository the gatherer holds.
            IRepository requestPerIntervalRepository = BlamePointTracer.getCountQueuedRepository(true);
            IRepository temp = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(
                        requestPerIntervalMetric, requestPerIntervalRepository);
            if (temp != null)
            {
                requestPerIntervalRepository = temp;
            }
            // No elapsed time is computed here; the increaser receives 0 as the value along with
            // both wall-clock timestamps.
            requestPerIntervalRepository.update(BlamePointTracer.getIncreaser(),
                        0L, wallClockStartTimestamp, wallClockFinishTimestamp);
        }

        protected internal virtual AgentMetric createPerIntervalMetric(string formattedMetricName)
        {
            // Uses a long interval counter type, paired with the long-interval-counter placeholder
            // name in the lookup below.
            int metricType = MetricTypes.kLongIntervalCounter;
            if (SPLogger.Logger.isDebugEnabled())
            {
                SPLogger.Logger.debug
                   (SPLogger.Module, "SPReportRPITracer::formattedMetricName:" + formattedMetricName);
            }
            AgentMetric requestPerIntervalMetric = getDataAccumulatorFactory()
                        .safeGetMetricOfType(formattedMetricName, metricType,
                             KMetricNameConstants.kPlaceHolderLongIntervalCounterName);
            return requestPerIntervalMetric;
        }

        protected internal virtual void doStartBlamePointTrace(int tracerIndex, InvocationData data, string component)
        {
            // Only the wall-clock start time is recorded; the metric is created and updated at
            // finish.
            data.storeWallClockStartTime();
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return fReentrancyLevel;
        }

        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }
    }
}
