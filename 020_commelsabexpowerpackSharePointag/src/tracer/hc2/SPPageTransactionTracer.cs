/*
 * Traces a page call as a blame point whose name is formatted from the invocation's parameters,
 * and builds its own transaction element. ITracer_startTrace validates the name and registers this
 * object as the parameter callback. For an accepted name it then stores the name at the tracer
 * index and starts the base blame point. ITracer_finishTrace hands off to the base only when
 * ITracer_startTrace did not set the invalid flag. The constructTransactionElement override
 * creates an element with a contextual metrics map when those metrics are enabled, null downstream
 * repositories and this tracer's filter bit.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.logger;
using com.melsabex.powerpack.SharePoint.agent.extensions.nameformatter.trace;
using com.melsabex.util.properties;

namespace com.melsabex.powerpack.SharePoint.agent.extensions.tracer.hc2
{
    /// <summary>SPPageTransactionTracer is invoked based on Unique Mapped of SPSite,SPWeb,SPList,LibraryForm.ASPX or DispalyForm.ASPX
    /// BlamePointTracer is the Base Class which has methods to create Transaction Element
    /// </summary>
    /// <seealso cref="com.wily.introscope.agent.trace.hc2.BlamePointTracer"/>
    public class SPPageTransactionTracer : BlamePointTracer, IInvocationDataParameterCallback
    {
        /// <summary>
        /// Computed once in the constructor from kNone and returned unchanged by
        /// ITracerFactory_getReentrancyLevel.
        /// </summary>
        private ReentrancyLevel fReentrancyLevel;

        public SPPageTransactionTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kNone);
        }

        /// <summary>This class SPPageTransactionTracer is used to constuct Page Transction Elements
        /// This is special type of transaction element which used Constant Metric when Component Name is passed.
        /// This is used while creating Blame Transction
        /// </summary>
        /// <param name="tracerIndex">tracer Index</param>
        /// <param name="data">Invocation Data to get necesary Data</param>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // Written before validation so that ITracer_finishTrace always finds a boolean under
            // this key.
            data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kFALSE);

            // Send the data for descriptor also
            string componentName = string.Intern(formatParameterizedName(data));

            // A null or empty name, or one containing any of the four marker strings, is rejected
            // with no callback and no blame point.
            if (string.IsNullOrEmpty(componentName) ||
                 componentName.Contains(Kconstants_Feilds.kDoublePipe) ||
                 componentName.Contains(Kconstants_Feilds.kFOpenBrace) ||
                 componentName.Contains(Kconstants_Feilds.kColon) ||
                 componentName.Contains(Kconstants_Feilds.kPipeColon))
            {
                data.put(Kconstants_Feilds.kTracerInvalidFlag, Kconstants_Feilds.kTRUE);
                return;
            }
            // Registered only for accepted names, so rejected invocations contribute no site or
            // page parameters.
            data.setParameterCallback((IInvocationDataParameterCallback)this);
            data.setComponentNameAt(componentName, tracerIndex);
            // The base start runs last, after the name is stored at tracerIndex.
            doStartBlamePointTrace(tracerIndex, data);
        }

        public override void
            ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // Relies on ITracer_startTrace having stored the flag. For a rejected name the base
            // start never ran, so the base finish is skipped as well.
            bool invalidFlag = (bool)data.get_Renamed(Kconstants_Feilds.kTracerInvalidFlag);
            if (invalidFlag)
            {
                if (SPLogger.Logger.isDebugEnabled())
                {
                    SPLogger.Logger.debug
                        (SPLogger.Module, "SPPageTransactionTracer: InvalidFlag is Set. Exiting ITracer_finishTrace");
                }
                return;
            }
            base.ITracer_finishTrace(tracerIndex, data);
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return fReentrancyLevel;
        }

        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }

        /// <summary>
        /// Puts three values from the InvocationData into the map. A null or empty value is
        /// replaced by string.Empty, so all three keys are always written. Example: a null page
        /// value is put under kPageName as an empty string.
        /// </summary>
        public void IInvocationDataParameterCallback_addParameters(
                InvocationData data,
                MapGlue parameters)
        {
            string tempSiteCollectionParameterName = (string)data.get_Renamed(Kconstants_Feilds.kSiteCollectionNameKey);
            string tempSiteParameterName = (string)data.get_Renamed(Kconstants_Feilds.kSiteNameKey);
            string tempPageParameterName = (string)data.get_Renamed(Kconstants_Feilds.kPageNameKey);
            if (string.IsNullOrEmpty(tempSiteCollectionParameterName))
                tempSiteCollectionParameterName = (string.Empty);
            if (string.IsNullOrEmpty(tempSiteParameterName))
                tempSiteParameterName = (string.Empty);
            if (string.IsNullOrEmpty(tempPageParameterName))
                tempPageParameterName = (string.Empty);
            parameters.put((Kconstants_Feilds.kSiteCollectionName), tempSiteCollectionParameterName);
            parameters.put((Kconstants_Feilds.kSiteName), tempSiteParameterName);
            parameters.put((Kconstants_Feilds.kPageName), tempPageParameterName);
        }

        protected override MelsabexTransactionElement constructTransactionElement(
                    System.Object key,
                    string metricName,
                    int blameStatus,
                    bool isStartTrace,
                    ITransactionElement parent,
                    IBlameTransactionElement previous,
                    IBlameTransactionElement start,
                    ProbeInformation probeInformation)
        {
            // The metrics map is created only when contextual metrics are enabled; otherwise null
            // is passed to the element.
            bool hasMetrics = hasContextualMetrics();
            MapGlue metrics = null;
            if (hasMetrics)
            {
                metrics = new HashMapGlue();
            }

            // These five repositories are all left null and passed to the element as such.
            IRepository downstreamCallCountRepository = null;
            IRepository downstreamErrorRepository = null;
            IRepository downstreamStallCountRepository = null;

            IRepository downstreamAverageResponseTimeRepository = null;
            IRepository downstreamSocketReadTimeRepository = null;

            // The blame status comes from getBlameStatus() and not from the blameStatus argument.
            // The downstream error and stall subscriptions and the filter bit are read from this
            // tracer at construction time.
            MelsabexTransactionElement transactionElement = new MelsabexTransactionElement(
                key, metricName, getBlameStatus(), isStartTrace, parent, previous, start, metrics,
                downstreamAverageResponseTimeRepository, downstreamStallCountRepository,
                downstreamSocketReadTimeRepository, downstreamCallCountRepository, downstreamErrorRepository,
                probeInformation, subscribeToDownstreamErrors(), subscribeToDownstreamStalls(),
                getFilterEnablerBit());
            return transactionElement;
        }

        /// <summary>
        /// 0x20 is passed into every element that constructTransactionElement builds.
        /// </summary>
        protected override long getFilterEnablerBit() { return 0x20L; }
    }
}
