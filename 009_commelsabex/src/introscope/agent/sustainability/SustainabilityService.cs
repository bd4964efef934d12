/*
 * Measures how much time the agent's tracers add to each probed method, and reports it. Hot
 * configuration properties built in doStartService turn tracing, metrics and reports on or off and
 * set the report period, each by writing a volatile field of the service. A trace from
 * startSustainabilityTrace times one call and hands itself to storeAway. storeAway adds the times
 * to per-probe counters kept in an aging map and, when metrics are enabled, records them in data
 * accumulators. A heartbeat behavior regularly drains those counters into sorted report entries
 * and passes them to every registered report logger.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.sustainability;
using com.melsabex.introscope.agent.stat;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;
using com.melsabex.util.properties.hot;
using com.melsabex.util.text;
using System;

namespace com.melsabex.introscope.agent.sustainability
{

    using Agent = com.melsabex.introscope.agent.IAgent;
    using SimpleService = com.melsabex.introscope.agent.service.ASimpleService;
    using ProbeInformation = com.melsabex.introscope.agent.trace.ProbeInformation;
    using BooleanGlue = com.melsabex.dotnetglue.java.lang.BooleanGlue;
    using IntegerGlue = com.melsabex.dotnetglue.java.lang.IntegerGlue;
    using SystemGlue = com.melsabex.dotnetglue.java.lang.SystemGlue;
    using IIntegerAggregatingDataAccumulator = com.melsabex.introscope.agent.stat.IIntegerAggregatingDataAccumulator;
    using ILongAggregatingDataAccumulator = com.melsabex.introscope.agent.stat.ILongAggregatingDataAccumulator;
    using BooleanConfigurationProperty = com.melsabex.util.properties.hot.BooleanConfigurationProperty;
    using ConfigurationProperty = com.melsabex.util.properties.hot.ConfigurationProperty;
    using PositiveIntegerConfigurationProperty = com.melsabex.util.properties.hot.PositiveIntegerConfigurationProperty;

    public class SustainabilityService : SimpleService, ISustainabilityService, com.melsabex.util.IConfigurationListener
    {

        /// <summary>
        /// The last-update-time metric key built in doStartService sits under this prefix.
        /// </summary>
        public const string kRootMetrics = "Agent Stats|Sustainability";
        private const string kSustainabiliyMetricsPropertyEnabled = "com.melsabex.introscope.agent.sustainabilitymetrics.enabled";
        private const string kSustainabiliyMetricsPropertyMetricsEnabled = "com.melsabex.introscope.agent.sustainabilitymetrics.metrics.enabled";
        private const string kSustainabiliyMetricsPropertyReportsEnabled = "com.melsabex.introscope.agent.sustainabilitymetrics.report.enabled";
        private const string kSustainabilityMetricsPropertyReportFrequency = "com.melsabex.introscope.agent.sustainabilitymetrics.report.frequency";

        /// <summary>
        /// Module passed to each configuration property built here, together with the agent's
        /// feedback channel and localizer.
        /// </summary>
        internal static readonly Module kModule = new Module("SustainabilityService");
        /// <summary>
        /// Default report period; it is both the field's starting value and the default of the
        /// frequency property.
        /// </summary>
        private const int kReportFrequency = 60000;
        /// <summary>
        /// Read only when the report behavior is started, so a new value takes effect through the
        /// frequency property's setter, which restarts the behavior.
        /// </summary>
        private volatile int fReportFrequency = kReportFrequency;
        private volatile IAgent agent;
        private volatile BooleanConfigurationProperty fAgentSustainabilityMetricsProperty;
        private volatile BooleanConfigurationProperty fAgentSustainabilityMetricsEnabledProperty;
        private volatile BooleanConfigurationProperty fAgentSustainabilityReportEnabledProperty;
        private volatile PositiveIntegerConfigurationProperty fAgentSustainabilityReportFrequencyProperty;
        /// <summary>
        /// Set by the main enable property; while it is false, startSustainabilityTrace returns
        /// null and no call is timed.
        /// </summary>
        private volatile bool fIsTracingSustainabilityMetrics;
        /// <summary>
        /// Set by the metrics-enabled property; in storeAway it gates only the recording into data
        /// accumulators, and the raw per-probe counters are updated either way.
        /// </summary>
        private volatile bool fAreSustainabilityMetricsEnabled;
        /// <summary>
        /// Set by the report-enabled property; each heartbeat run checks it before any counter is
        /// read or reset.
        /// </summary>
        private volatile bool fIsSustainabilityReportEnabled;
        /// <summary>
        /// Created on the first enable of tracing from the agent's concurrent map factory, and left
        /// null if that factory is null; later toggles clear it instead of replacing it.
        /// </summary>
        private volatile IAgedMap fSustainabilityMap;
        /// <summary>
        /// Handle of the running report heartbeat behavior; the frequency setter closes it and
        /// replaces it.
        /// </summary>
        private volatile IRegisteredBehavior extractorBehavior;
        /// <summary>
        /// Gets a formatted timestamp at start and again on every configuration change.
        /// </summary>
        private volatile IStringEveryEventDataAccumulator fConfigUdateTime;
        /// <summary>
        /// Static, so all service instances share one logger set; every access locks on the set
        /// itself.
        /// </summary>
        internal static readonly SetGlue fLoggers = new HashSetGlue();

        /// <summary>
        /// Copies the loggers while holding the lock, so the report run can call them without
        /// holding it and add or remove calls are not blocked while a report is logged.
        /// </summary>
        private ListGlue getLoggerSnapshot()
        {
            ListGlue snapshot = new ArrayListGlue();
            lock (fLoggers)
            {
                IteratorGlue it = fLoggers.iterator();
                while (it.hasNext())
                    snapshot.add(it.next());
            }
            return snapshot;
        }

        public virtual void addSustainabilityReportLogger(ISustainabilityReportLogger logger)
        {
            lock (fLoggers)
            {
                fLoggers.add(logger);
            }
        }

        public virtual void removeSustainabilityReportLogger(ISustainabilityReportLogger logger)
        {
            lock (fLoggers)
            {
                fLoggers.remove(logger);
            }
        }

        public virtual void clearSustainabilityReportLoggerSet()
        {
            lock (fLoggers)
            {
                fLoggers.clear();
            }
        }

        public SustainabilityService(string name) : base(name)
        {
        }

        private BooleanConfigurationProperty createAgentSustainabilityConfigurationParameter(Module module, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
        {
            return new AgentSustainabilityMetricsProperty(this, kSustainabiliyMetricsPropertyEnabled, BooleanGlue.kFalse, "Agent_Sustainability_Property_Name", feedback, module, localizer);
        }
        /// <summary>
        /// The agent is stored first because the property setters and startReportBehavior reach it
        /// through the enclosing instance.
        /// </summary>
        protected internal override void doStartService(IAgent agent, MapGlue parameters)
        {
            this.agent = agent;
            // The main enable property is built by a helper; the other three are inline subclasses
            // whose setters write fields of this service.
            fAgentSustainabilityMetricsProperty = createAgentSustainabilityConfigurationParameter(kModule, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
            fAgentSustainabilityMetricsEnabledProperty = new AnonymousClassBooleanConfigurationProperty(this, kSustainabiliyMetricsPropertyMetricsEnabled, BooleanGlue.kFalse, "Agent_Sustainability_Metric_Enabled_Property_Name", agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer());
            fAgentSustainabilityReportEnabledProperty = new AnonymousClassBooleanConfigurationProperty1(this, kSustainabiliyMetricsPropertyReportsEnabled, BooleanGlue.kFalse, "Agent_Sustainability_Report_Enabled_Property_Name", agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer());
            fAgentSustainabilityReportFrequencyProperty = new AnonymousClassPositiveIntegerConfigurationProperty(this, kSustainabilityMetricsPropertyReportFrequency, new IntegerGlue(kReportFrequency), "Agent_Sustainability_Report_Frequency_Property_Name", agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer());
            agent.IAgent_getConfigurationManager().add((ConfigurationProperty)fAgentSustainabilityMetricsProperty, true);
            agent.IAgent_getConfigurationManager().add((ConfigurationProperty)fAgentSustainabilityMetricsEnabledProperty, true);
            agent.IAgent_getConfigurationManager().add((ConfigurationProperty)fAgentSustainabilityReportEnabledProperty, true);
            agent.IAgent_getConfigurationManager().add((ConfigurationProperty)fAgentSustainabilityReportFrequencyProperty, true);
            // Metric under kRootMetrics that holds, as a string, the time of the last
            // configuration update.
            string statKey = "Agent Stats|Sustainability|Configuration:Last Update Time";
            fConfigUdateTime = (IStringEveryEventDataAccumulator)agent.IAgent_getDataAccumulatorFactory().safeGetStringEveryEventDataAccumulator(statKey);
            SystemGlue.currentTimeMillis();
            // Stamps the start time with the "r" pattern; onChange writes later updates in the
            // same format.
            fConfigUdateTime.IStringEveryEventDataAccumulator_addString(DateTime.Now.ToString("r"));
            // The service and the report logger both listen for configuration changes, and the
            // logger also joins the shared static set, so every report run passes entries to it.
            agent.addConfigurationListener(this);
            agent.IAgent_getTracerAdministrator().setService(this);
            SustainabilityReportLogger logger = new SustainabilityReportLogger(getAgent(), getAgent().IAgent_getConfigurationResource());
            agent.addConfigurationListener(logger);
            addSustainabilityReportLogger(logger);
        }

        private IRegisteredBehavior startReportBehavior(IAgent agent)
        {
            // Reads fReportFrequency when called, so the frequency setter stores the new value
            // before calling this; the frequency setter is the only caller.
            return agent.IAgent_getCommonHeartbeat().addBehavior(new ReportExtrator(this), "High Concurrency Stall Feature", true, fReportFrequency, false);
        }

        /// <summary>
        /// Returns null whenever tracing is off, so callers must check for null before timing a
        /// call; otherwise each call creates a new trace, which takes its start time on
        /// construction.
        /// </summary>
        public virtual ISustainabilityServiceTrace startSustainabilityTrace()
        {
            if (fIsTracingSustainabilityMetrics)
            {
                ISustainabilityServiceTrace trace = new SustainabilityServiceTrace(this);
                return trace;
            }
            return null;
        }

        /// <summary>
        /// Both this and getNanoTime pass through to the agent stored in doStartService, so they
        /// need the service to have been started.
        /// </summary>
        public virtual IAtomicNumberFactory getFactory()
        {
            return this.agent.IAgent_getAtomicNumberFactory();
        }

        public virtual ProbeInfoOverheadInfo getProbeInfoOverheadInfo(ProbeInformation probeInformation)
        {
            // Get or create: look up first, then addAgedIfAbsent; if another thread inserted an
            // entry in between, that earlier entry is returned and the new one is discarded, so
            // all callers for a probe share one info object.
            ProbeInfoOverheadInfo info = (ProbeInfoOverheadInfo)fSustainabilityMap.getAged(probeInformation);
            if (info == null)
            {
                info = new ProbeInfoOverheadInfo(this, probeInformation);
                ProbeInfoOverheadInfo previousInfo = (ProbeInfoOverheadInfo)fSustainabilityMap.addAgedIfAbsent(probeInformation, info);
                if (previousInfo != null)
                    info = previousInfo;
            }
            return info;
        }

        /// <summary>
        /// Called from a trace's endEndTrace; the probe is looked up through the trace's own probe
        /// info.
        /// </summary>
        public virtual void storeAway(ISustainabilityServiceTrace sustainabilityServiceTrace)
        {
            ProbeInfoOverheadInfo info = getProbeInfoOverheadInfo(sustainabilityServiceTrace.getProbeInfo());
            long elapsedTime = sustainabilityServiceTrace.getTotalElapsedTime();
            long tracerTime = sustainabilityServiceTrace.getTotalTimeInTracers();
            // p and p1 are the totals after this addition, so the percentage below is the running
            // share since the last report drain or map clear, not the share of this call alone.
            long p = info.fGlobalTimeInMethod.addLongAndGet(elapsedTime);
            long p1 = info.fTraceTimeInMethod.addLongAndGet(tracerTime);
            if (fAreSustainabilityMetricsEnabled)
            {
                ((ILongAggregatingDataAccumulator)info.fGlobal).ILongAggregatingDataAccumulator_recordDataPoint(elapsedTime);
                ((ILongAggregatingDataAccumulator)info.fTracers).ILongAggregatingDataAccumulator_recordDataPoint(tracerTime);
                // Example: cumulative totals p = 200 and p1 = 50 give 100 * 50 / 200 = 25.0, which
                // floors to 25.
                double percentage = 100.0 * ((double)p1 / (double)p);
                int percentageInt = (int) Math.Floor(percentage);
                ((IIntegerAggregatingDataAccumulator)info.fPercentage).IIntegerAggregatingDataAccumulator_recordDataPoint(percentageInt);
            }
        }

        public virtual IAgent getAgent()
        {
            return this.agent;
        }

        public virtual bool isSustainabilityMetricsEnabled()
        {
            return fAreSustainabilityMetricsEnabled;
        }

        public virtual long getNanoTime()
        {
            return this.agent.getNanoTime();
        }

        /// <summary>
        /// Configuration listener callback: each change only records a new update timestamp in the
        /// same "r" format used at start.
        /// </summary>
        public virtual void onChange(IndexedProperties newProps)
        {
            SystemGlue.currentTimeMillis();
            fConfigUdateTime.IStringEveryEventDataAccumulator_addString(DateTime.Now.ToString("r"));
        }

        /// <summary>
        /// Heartbeat task, run at the configured period, that turns the per-probe counters into a
        /// sorted list of report entries and passes the list to each logger.
        /// </summary>
        private sealed class ReportExtrator : ITimestampedRunnable
        {
            public ReportExtrator(SustainabilityService enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(SustainabilityService enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private SustainabilityService enclosingInstance;
            public SustainabilityService Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public void ITimestampedRunnable_execute(long nowInMillis)
            {
                // Returns before touching the counters, so while reports are off the totals keep
                // growing and the next enabled run reports the whole span.
                if (!Enclosing_Instance.fIsSustainabilityReportEnabled)
                    return;
                // The aging map is also used as a MapGlue whose values are IAgedValue wrappers
                // around ProbeInfoOverheadInfo objects; it is null until tracing has first been
                // enabled.
                MapGlue aged = (MapGlue)Enclosing_Instance.fSustainabilityMap;
                if (aged != null)
                {
                    ArrayListGlue entries = new ArrayListGlue();
                    IteratorGlue it = aged.entrySet().iterator();
                    while (it.hasNext())
                    {
                        MapEntryGlue entry = (MapEntryGlue)it.next();
                        IAgedValue value = (IAgedValue)entry.getValue();
                        ProbeInformation probeInformation = (ProbeInformation)entry.getKey();
                        ProbeInfoOverheadInfo probeInfo = (ProbeInfoOverheadInfo)value.get_Renamed();
                        SustainabilityReportEntry entryReport = new SustainabilityReportEntry();
                        entryReport.setInfo(probeInformation);
                        // Each counter is read and reset to zero with one getLongAndSet call, so
                        // every report covers only the time gathered since the previous run.
                        entryReport.setTotal(probeInfo.fGlobalTimeInMethod.getLongAndSet(0));
                        entryReport.setInTracers(probeInfo.fTraceTimeInMethod.getLongAndSet(0));
                        // A probe with no calls in the interval has a total of 0, so its percentage
                        // is reported as 0.
                        double percentage = entryReport.getTotal() == 0 ? 0.0 : 100.0 * ((double)entryReport.getInTracers() / entryReport.getTotal());
                        entryReport.setPercentage(new IntegerGlue((int) Math.Floor( percentage)));
                        entries.add(entryReport);
                    }
                    // Entries are sorted by their own ordering before any logger sees them.
                    CollectionsGlue.sort(entries);
                    ListGlue loggers = Enclosing_Instance.getLoggerSnapshot();
                    IteratorGlue itLoggers = loggers.iterator();
                    while (itLoggers.hasNext())
                    {
                        ISustainabilityReportLogger logger = (ISustainabilityReportLogger)itLoggers.next();
                        logger.log(entries);
                    }
                }
            }
        }

        /// <summary>
        /// Setter for the metrics-enabled property. Clearing the map on every change drops all
        /// per-probe info, so the totals restart and new info objects are created on next use.
        /// </summary>
        private class AnonymousClassBooleanConfigurationProperty : BooleanConfigurationProperty
        {
            public AnonymousClassBooleanConfigurationProperty(SustainabilityService enclosingInstance, string Param1, BooleanGlue Param2, string Param3, IModuleFeedbackChannel Param4, Module Param5, IStringLocalizer Param6) : base(Param1, Param2, Param3, Param4, Param5, Param6)
            {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(SustainabilityService enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private SustainabilityService enclosingInstance;
            public SustainabilityService Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public override void set_Renamed(object value_Renamed)
            {
                Enclosing_Instance.fAreSustainabilityMetricsEnabled = ((BooleanGlue)value_Renamed).booleanValue();
                if (Enclosing_Instance.fSustainabilityMap != null)
                    ((MapGlue)Enclosing_Instance.fSustainabilityMap).clear();
            }
        }

        /// <summary>
        /// Setter for the report-enabled property; it only flips the flag that the heartbeat run
        /// checks.
        /// </summary>
        private class AnonymousClassBooleanConfigurationProperty1 : BooleanConfigurationProperty
        {
            public AnonymousClassBooleanConfigurationProperty1(SustainabilityService enclosingInstance, string Param1, BooleanGlue Param2, string Param3, IModuleFeedbackChannel Param4, Module Param5, IStringLocalizer Param6) : base(Param1, Param2, Param3, Param4, Param5, Param6)
            {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(SustainabilityService enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private SustainabilityService enclosingInstance;
            public SustainabilityService Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public override void set_Renamed(object value_Renamed)
            {
                Enclosing_Instance.fIsSustainabilityReportEnabled = ((BooleanGlue)value_Renamed).booleanValue();
            }
        }

        /// <summary>
        /// Setter for the report frequency. It stores the value first, then closes any running
        /// behavior and starts a new one with that period; it is the only place the report behavior
        /// is started.
        /// </summary>
        private class AnonymousClassPositiveIntegerConfigurationProperty : PositiveIntegerConfigurationProperty
        {
            public AnonymousClassPositiveIntegerConfigurationProperty(SustainabilityService enclosingInstance, string Param1, IntegerGlue Param2, string Param3, IModuleFeedbackChannel Param4, Module Param5, IStringLocalizer Param6) : base(Param1, Param2, Param3, Param4, Param5, Param6)
            {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(SustainabilityService enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private SustainabilityService enclosingInstance;
            public SustainabilityService Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public override void set_Renamed(object value_Renamed)
            {
                Enclosing_Instance.fReportFrequency = ((IntegerGlue)value_Renamed).intValue();
                if (Enclosing_Instance.extractorBehavior != null)
                    Enclosing_Instance.extractorBehavior.close();
                Enclosing_Instance.extractorBehavior = Enclosing_Instance.startReportBehavior(Enclosing_Instance.getAgent());
            }
        }

        /// <summary>
        /// Setter for the main enable property. Turned on with no map, it creates the aging map,
        /// which stays null if the agent has no concurrent map factory. Turned on with a map
        /// already present, or turned off with a map, it clears the map. Turned off with no map, it
        /// does nothing.
        /// </summary>
        private sealed class AgentSustainabilityMetricsProperty : BooleanConfigurationProperty
        {
            public AgentSustainabilityMetricsProperty(SustainabilityService enclosingInstance, string name, BooleanGlue defaultValue, string descriptionKey, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer) : base(name, defaultValue, descriptionKey, feedback, module, localizer)
            {
                InitBlock(enclosingInstance);
            }
            private void InitBlock(SustainabilityService enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private SustainabilityService enclosingInstance;
            public SustainabilityService Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            public override void set_Renamed(object newValue)
            {
                Enclosing_Instance.fIsTracingSustainabilityMetrics = ((BooleanGlue)newValue).booleanValue();
                if (Enclosing_Instance.fIsTracingSustainabilityMetrics && Enclosing_Instance.fSustainabilityMap == null)
                {
                    IConcurrentMapFactory factory = Enclosing_Instance.agent.IAgent_getConcurrentMapFactory();
                    if (factory != null)
                        Enclosing_Instance.fSustainabilityMap = factory.getConcurrentAgingMap("sustainabilityMetrics");
                }
                else if (Enclosing_Instance.fSustainabilityMap != null)
                    ((MapGlue)Enclosing_Instance.fSustainabilityMap).clear();
            }
        }
    }
}
