/*
 * Records an average response time for each component name, measured by the wall clock between the
 * start and finish of a traced call. ITracer_startTrace validates the formatted name, stores it at
 * the tracer index and records only the wall-clock start time. ITracer_finishTrace skips the
 * metric if the invalid flag is set or the name contains the layout-pages marker. Otherwise it
 * computes finish minus start and updates an average repository for a metric named after the
 * component plus a response-time suffix. The repository is passed through
 * MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent, and a repository returned from that
 * call is the one updated. The suffix can be replaced through the responsetimemetric parameter.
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
    /// <summary>SPReportARTTracer is invoked based on Unique Mapped of SPSite,SPWeb,SPList,LibraryForm.ASPX or DispalyForm.ASPX
    /// </summary>
    public class SPReportARTTracer : ASingleInstanceTracerFactory
    {
        /// <summary>
        /// Computed once in the constructor from kNone and returned by
        /// ITracerFactory_getReentrancyLevel.
        /// </summary>
        private ReentrancyLevel fReentrancyLevel;
        //addition of Response Time
        private string renamedResponseTimeAttrSuffix = null;
        /// <summary>
        /// This is the default suffix. renamedResponseTimeAttrSuffix stays null unless the
        /// parameter is set, and when it is set it takes priority over this one.
        /// </summary>
        private string responseTimeAttrSuffix;

        protected internal MelsabexTransactionStructure structure;

        public SPReportARTTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
            //addition of Response Time
            responseTimeAttrSuffix = ":" + Kconstants_Feilds.kResponseTimeAttr;
            // A configured value X gives the suffix ":X"; a missing parameter keeps the default
            // suffix.
            string renamedResponseTimeAttr = getParameter("responsetimemetric");
            if (renamedResponseTimeAttr != null)
            {
                renamedResponseTimeAttrSuffix = ":" + renamedResponseTimeAttr;
            }
            structure = MelsabexTransactionStructure.getInstance();
        }

        /// <summary>
        /// With debug logging on, the name is formatted and interned twice: once for the log line
        /// and once for the return value.
        /// </summary>
        protected internal virtual string getComponentName(InvocationData data)
        {
            if (SPLogger.Logger.isDebugEnabled())
            {
                SPLogger.Logger.debug
                    (SPLogger.Module, "SPReportARTTracer::getComponentName:" + string.Intern(formatParameterizedName(data)));
            }
            // Send the data for descriptor also
            return string.Intern(formatParameterizedName(data));
        }

        /// <summary>This Method logs the average response time of the Request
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
                        (SPLogger.Module, "SPReportARTTracer: InvalidFlag is Set. Exiting ITracer_finishTrace");
                }
                return;
            }
            //Passing the Name to Finish trace soo that metric name can be taken from component itself
            string componentName = data.getComponentNameAt(tracerIndex);
            // Names containing the layout-pages marker get no metric, even though
            // ITracer_startTrace recorded their start time.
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
            // flag and skips recording the start time.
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
            // Only the wall-clock start time is recorded at start; all metric work happens in
            // doFinishBlamePointTrace.
            doStartBlamePointTrace(tracerIndex, data, componentName);
        }

        protected internal virtual void doFinishBlamePointTrace(int tracerIndex, InvocationData data, string component)
        {
            long wallClockStartTimestamp = data.getWallClockStartTime();
            long wallClockFinishTimestamp = data.getWallClockFinishTime();
            // Example: a start of 1000 and a finish of 1250 give a delta of 250, which is the
            // value averaged into the metric.
            long arrivalDeltaTime = wallClockFinishTimestamp - wallClockStartTimestamp;
            //Debug statement to get Trasaction Elements
            if (SPLogger.Logger.isDebugEnabled())
            {
                SPLogger.Logger.debug
                    (SPLogger.Module, "SPReportARTTracer::component name: " + data.getComponentNameAt(tracerIndex));
            }
            // The metric name is the component name stored at tracerIndex followed by the renamed
            // suffix when one was configured, otherwise by ":" and kResponseTimeAttr.
            AgentMetric arrivalRateMetric = createTimerMetric(data.getComponentNameAt(tracerIndex)
                        + (renamedResponseTimeAttrSuffix != null ? renamedResponseTimeAttrSuffix : responseTimeAttrSuffix));
            
            // A fresh average repository is made on every finish. When the gatherer call returns a
            // repository, that one replaces the fresh one, so updates for the same metric go into
            // the repository the gatherer holds.
            IRepository arrivalRateRepository = BlamePointTracer.getAverageMetricRepository();
            IRepository temp = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(
                        arrivalRateMetric, arrivalRateRepository);
            if (temp != null)
            {
                arrivalRateRepository = temp;
            }
            // The updater receives the elapsed delta together with both wall-clock timestamps.
            arrivalRateRepository.update(BlamePointTracer.getUpdater(),
                        arrivalDeltaTime, wallClockStartTimestamp, wallClockFinishTimestamp);
        }

        protected internal virtual void doStartBlamePointTrace(int tracerIndex, InvocationData data, string component)
        {
            data.storeWallClockStartTime();
        }

        protected internal virtual AgentMetric createTimerMetric(string formattedMetricName)
        {
            // Uses an integer duration type, paired with the integer-average placeholder name in
            // the lookup below.
            int metricType = MetricTypes.kIntegerDuration;
            if (SPLogger.Logger.isDebugEnabled())
            {
                SPLogger.Logger.debug
                    (SPLogger.Module, "SPReportARTTracer::formattedMetricName:" + formattedMetricName);
            }
            AgentMetric arrivalRateMetric = getDataAccumulatorFactory()
                        .safeGetMetricOfType(formattedMetricName, metricType,
                      KMetricNameConstants.kPlaceHolderIntegerAverageName);
            return arrivalRateMetric;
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
