/*
 * Runs the background side of deep transaction tracing. Configuration properties and a listener,
 * registered at service start, write into shared static fields, and switching tracing on or off
 * starts or tears down the processing machinery. Producers call AddProfileData to put trace data
 * on a concurrent queue and signal an event; a worker thread wakes on that event, drains the queue
 * through TraceProfileUtils.ProcessSingleTrace and, in defer mode, sleeps between batches. A timer
 * resets a ten-minute session counter that ReachSessionLimit checks together with a concurrent
 * session count. A heartbeat behavior publishes per-interval sustainability metrics from counters
 * held in TraceProfileUtils.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.service;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties.hot;
using System;
using System.Threading;
using System.Collections.Generic;


namespace com.melsabex.introscope.agent.profiling
{
    public class TraceProfileProcessService : ASimpleService
    {
        public static Module kModule = TraceProfileUtils.TraceProfilerModule;

        /// <summary>
        /// Set once in doStartService and then read by the static methods and nested classes,
        /// including the worker thread and the timer callbacks; both are null before the service
        /// starts.
        /// </summary>
        private static IAgent fAgent;
        private static IModuleFeedbackChannel logger;

		public const String TTEnabledKey = "introscope.agent.deep.instrumentation.trace.enabled";
        public const String PBDEnableKey = "introscope.agent.deep.instrumentation.pbd.generate";
        public const String IgnoreKeyPrefix = "introscope.agent.deep.instrumentation.class.exclude";
        public const String MustIncludeKeyPrefix = "introscope.agent.deep.instrumentation.class.include";
        public const String EnableCorIDKey = "introscope.agent.deep.instrumentation.corid.enabled";
        public const String InstrumentEnableKey = "introscope.agent.deep.instrumentation.rejit.enabled";
        public const String InstrumentClassmethodFilterKey = "introscope.agent.deep.instrumentation.pbd.classmethod.filter";
        public const String TTProfilerProcessIntervalKey = "introscope.agent.deep.instrumentation.process.interval.seconds";
        public const String DeferProcessEnableKey = "introscope.agent.deep.instrumentation.defer.process.enabled";
        public const String MaxStackDepthKey = "introscope.agent.deep.instrumentation.trace.max.stacks";
        public const String MaxComponentCountKey = "introscope.agent.deep.instrumentation.trace.max.components";
        private const string EnableMethodInfoCacheKey = "introscope.agent.deep.instrumentation.method.cache.enabled";

        /// <summary>
        /// Stays null until doStartService creates it, so AddProfileData drops data offered before
        /// start and the worker's drain loop ends at once.
        /// </summary>
        public static IConcurrentQueue dataQueue = null;
        /// <summary>
        /// These three lists are created by Initialize when tracing is switched on and set back to
        /// null by CleanUp, so they are null while tracing is off.
        /// </summary>
        public static List<GapMethod> gapMethods = null;
        public static List<TraceProfiler.SampledMethodInfo> instrumentedMethods = null;
        public static List<ProbeIdentification> skipProbeIdentification = null;
        public static ProcessProfilerDataBehavior processBehavior = null;
        public static IRegisteredBehavior sustainabilityBehavior = null;

        /// <summary>
        /// Replaces totalSessionCountWithinFixedInterval with a fresh counter every ten minutes;
        /// CleanUp halts it with Change(-1, -1).
        /// </summary>
        private static System.Threading.Timer sessionResetTimer = null;
        /// <summary>
        /// Each count here is paired with the maximum below it, and ReachSessionLimit compares each
        /// count against its maximum minus one.
        /// </summary>
        public static AtomicInteger totalSessionCountWithinFixedInterval = null;
        public static int maxTotalSessionCountWithinFixedInterval = 20000;
        public static AtomicInteger concurrentSessionCount = null;
        public static int maxConcurrentSessionCount = 64;

        public static bool enableTTProfileDefaultValue = true;
        public static bool enableTTProfile = false;

        public static bool enablePBDDefaultValue = false;
        public static bool enablePBD = false;
        public static bool createPBD = false;
        private static System.Threading.Timer createPBDTimer = null;

        /// <summary>
        /// The published glob arrays are rebuilt by ConfigureIgnores and ConfigureMustInclude. The
        /// instance pattern arrays below hold the strings last applied, so a configuration change
        /// rebuilds only when the pattern list differs.
        /// </summary>
        public static Glob[] IgnoreGlobs = new Glob[] { };
        public static Glob[] MustIncludeGlobs = new Glob[] { };
        private IConfigurationListener fListener;
        private string[] fIgnoreGlobPatterns = new String[] { };
        private string[] fMustIncludeGlobPatterns = new String[] { };

        public static bool enableCorIDDefaultValue = false;
        public static bool enableCorID = false;

        public static bool enableInstrumentDefaultValue = false;
        public static bool enableInstrument = false;

        public static String[] instrumentClassmethodFilter = new String[] { };
        public static Glob[] instrumentClassmethodFilterGlobs = new Glob[] { };

        public static int ttProfilerProcessIntervalDefaultValue = 60;
        /// <summary>
        /// Milliseconds. 60 * 1000 matches the 60-second default of the interval property, and
        /// ProcessQueueSessionData sleeps this long after each batch when defer processing is on.
        /// </summary>
        public static int fBehaviorIntervalInMillis = 60 * 1000;
        public static bool enableDeferProcessDefaultValue = false;
        public static bool enableDeferProcess = false;

        public static int maxStackDepthDefaultValue = 200;
        public static long maxStackDepth = 200;
        public static int maxComponentCountDefaultValue = 1000;
        public static long maxComponentCount = 1000;

        /// <summary>
        /// Set to true in doStartService just before the class include/exclude listener is added;
        /// the listener ignores changes while this is false.
        /// </summary>
        public static bool fHasServiceStarted = false;

        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne and the event then returns to unsignaled.
        /// Several AddProfileData calls made before the worker wakes collapse into one wake-up,
        /// which works because the worker drains the whole queue each time.
        /// </summary>
        public static AutoResetEvent readyToProcess = new AutoResetEvent(false);
        /// <summary>
        /// Read by the worker loop and by its finally block; CleanUp clears it to end the loop and
        /// to stop the thread from restarting itself.
        /// </summary>
        static bool continueProcess = true;
        public static bool methodInfoCacheEnabled = true;
		
        public TraceProfileProcessService() :
            base("DeepInstrumentation  Service")
        {
        }
        public TraceProfileProcessService(string name) :
            base(name)
        {
        }

        //inherit doc
        protected internal override void doStartService(IAgent agent, MapGlue parameters)
        {
            // The agent and logger are stored before any property is registered, because a
            // property's set_Renamed can call Initialize or CleanUp, and both use them.
            fAgent = agent;
            logger = fAgent.IAgent_getModuleFeedback();

            logger.info(kModule, "Deep Instrumentation Process Service is started.");

            // Defaults to true when the key is absent.
            methodInfoCacheEnabled = agent.IAgent_getIndexedProperties().getBooleanProperty(EnableMethodInfoCacheKey, true);

            dataQueue = fAgent.IAgent_getConcurrentLinkedQueueFactory().getConcurrentQueue();
            TraceProfileUtils.Initialize(agent);

            // Each property's set_Renamed writes shared static state. The trace-enabled property,
            // which starts processing, is added last, after the interval, depth, count, CorID,
            // defer, instrument and PBD properties.
            agent.IAgent_getConfigurationManager().add(new ProfilerProcessIntervalProperty(this, agent), true);
            agent.IAgent_getConfigurationManager().add(new MaxComponentCountProperty(this, agent), true);
            agent.IAgent_getConfigurationManager().add(new MaxStackDepthProperty(this, agent), true);
            agent.IAgent_getConfigurationManager().add(new ProfilerCorIDEnabledProperty(this, agent), true);
            agent.IAgent_getConfigurationManager().add(new DeferProcessEnabledProperty(this, agent), true);
            agent.IAgent_getConfigurationManager().add(new ProfilerInstrumentEnabledProperty(this, agent), true);
            agent.IAgent_getConfigurationManager().add(new ProfilerPBDEnabledProperty(this, agent), true);
            agent.IAgent_getConfigurationManager().add(new ProfilerTransactionTraceEnabledProperty(this, agent), true);

            fHasServiceStarted = true;
            fListener = new ClassIgnoresAndMusthaveConfigurationListener(this);
            agent.addConfigurationListener(fListener);

            // The class-method filter is read only here, at start.
            InitInstrumentClassmethodFilter();
        }

        /// <summary>
        /// Reads a comma-separated list and turns each entry into a Glob; for example, "A.*,B.Run"
        /// gives two globs. If the property yields an empty array, the previous globs stay as they
        /// were.
        /// </summary>
        void InitInstrumentClassmethodFilter()
        {
            // The current array is passed as the default, so a missing key keeps the existing
            // patterns.
            instrumentClassmethodFilter = fAgent.IAgent_getIndexedProperties().safeGetSeparatedProperty(InstrumentClassmethodFilterKey, ",", instrumentClassmethodFilter);
            if (instrumentClassmethodFilter.Length != 0)
            {
                ArrayListGlue tempGlueList = new ArrayListGlue();
                for (int i = 0; i < instrumentClassmethodFilter.Length; i++)
                {
                    tempGlueList.add(new Glob(instrumentClassmethodFilter[i]));
                    if (logger.isDebugEnabled())
                    {
                        logger.debug(kModule, "Configured to filter classes(methods) while creating deep instrumentation pbd matching " + instrumentClassmethodFilter[i]);
                    };

                }
                // Calling toArray with a pre-sized array and then casting gives a typed Glob[]
                // from the untyped glue list.
                instrumentClassmethodFilterGlobs = (Glob[])tempGlueList.toArray(new Glob[tempGlueList.size()]);
            }
        }

        /// <summary>
        /// Runs each time tracing is switched on. It resets continueProcess, builds a new
        /// processing behavior, adds a heartbeat behavior, starts a worker thread, creates fresh
        /// tracking lists and starts the session-reset timer.
        /// </summary>
        static void Initialize()
        {
            continueProcess = true;
            processBehavior = new ProcessProfilerDataBehavior(fAgent, logger);
            // The returned registration is kept so that CleanUp can remove this behavior from the
            // heartbeat.
            sustainabilityBehavior = fAgent.IAgent_getCommonHeartbeat().addBehavior(new SustainabilityBehavior(fAgent), "Deep Instrumentation Sustainability Metrics", true, 15000, false);
            ThreadGlue thread = new ThreadGlue(new ThreadGlue.RunnableHandler(ProcessQueueSessionData));
            thread.start();
            logger.info(kModule,"Processing thread is started.");
            // Fresh lists replace the ones CleanUp set to null during an earlier off switch.
            gapMethods = new List<GapMethod>();
            instrumentedMethods = new List<TraceProfiler.SampledMethodInfo>();
            skipProbeIdentification = new List<ProbeIdentification>();
            concurrentSessionCount = new AtomicInteger(0);

            SetTimer();
        }

        /// <summary>
        /// Worker body: it waits for a signal, drains every queued item, logs the count and, in
        /// defer mode, sleeps before waiting again. Any exception ends the loop, and the finally
        /// block starts a replacement thread unless processing has been stopped.
        /// </summary>
        static void ProcessQueueSessionData()
        {
            try
            {
                while (continueProcess)
                {
                    // Blocks until AddProfileData or CleanUp sets the event.
                    readyToProcess.WaitOne();
                    Object javaObj = null;
                    int numTraceProcessed = 0;
                    // poll returns null on an empty queue, which ends the drain. Every item is
                    // cast to TraceProfileTransactionData, so an item of another type throws and
                    // takes the restart path below.
                    while ( (dataQueue != null) && ((javaObj = dataQueue.poll())) != null)
                    {
                        TraceProfileUtils.ProcessSingleTrace((TraceProfileTransactionData)javaObj);
                        numTraceProcessed++;
                    }
                    if (logger.isDebugEnabled())
                        logger.debug(kModule, "Processed " + numTraceProcessed.ToString() + " deep transaction trace(s)");
                    
                    // Sleeping here lets items pile up so that they are handled in one batch per
                    // interval; for example, with the interval property at 30, the worker sleeps
                    // 30000 ms after each drain.
                    if (enableDeferProcess)
                    {
                        if (logger.isDebugEnabled())
                            logger.debug(kModule, "Sleep for " + fBehaviorIntervalInMillis.ToString() + " ms");
                        Thread.Sleep(fBehaviorIntervalInMillis);
                    }

                }
            }
            catch (Exception exc)
            {
                if (logger.isDebugEnabled())
                    logger.debug(kModule, "Exception: ", exc);
            }
            finally
            {
                // Reset clears any pending signal, so a replacement thread blocks until the next
                // Set even if items remain queued.
                readyToProcess.Reset();
                // After CleanUp this is false and the thread simply exits; otherwise a failure on
                // one trace replaces the thread instead of ending processing.
                if (continueProcess)
                {
                    ThreadGlue thread = new ThreadGlue(new ThreadGlue.RunnableHandler(ProcessQueueSessionData));
                    thread.start();
                    logger.info(kModule, "Processing thread is restarted.");
                }
            }
        }

        /// <summary>
        /// A due time of 0 makes the first reset run at once; after that it repeats every
        /// 10*60*1000 = 600000 ms.
        /// </summary>
        static void SetTimer()
        {
            totalSessionCountWithinFixedInterval = new AtomicInteger(0);
            sessionResetTimer = new System.Threading.Timer(OnTimedEvent, null, 0, 10*60*1000);
        }
        /// <summary>
        /// Replaces the counter object rather than zeroing it, so code that reads the field
        /// afterwards counts from zero in the new ten-minute window.
        /// </summary>
        static void OnTimedEvent(Object state)
        {
            totalSessionCountWithinFixedInterval = new AtomicInteger(0);
        }

        /// <summary>
        /// Entry point for producers: the item is offered before Set, so it is already in the queue
        /// when the worker wakes.
        /// </summary>
        public static void AddProfileData(TraceProfileTransactionData profileData)
        {
            if (dataQueue != null)
            {
                dataQueue.offer(profileData);
                readyToProcess.Set();
            }
        }

        /// <summary>
        /// Undoes Initialize: it removes the heartbeat behavior and its three metrics, zeroes the
        /// interval counters, stops the worker, clears the lists and halts the reset timer.
        /// dataQueue is kept, so later AddProfileData calls still queue data.
        /// </summary>
        public static void CleanUp()
        {
            if (sustainabilityBehavior != null)
            {
                // The sustainability behavior is removed from the common heartbeat, where
                // Initialize added it.
                fAgent.IAgent_getCommonHeartbeat().removeBehavior(sustainabilityBehavior);
                fAgent.IAgent_getDataAccumulatorFactory().removeMetric(SustainabilityBehavior.TraceSessionCountMetricName);
                fAgent.IAgent_getDataAccumulatorFactory().removeMetric(SustainabilityBehavior.ProcessedTimeMetricName);
                fAgent.IAgent_getDataAccumulatorFactory().removeMetric(SustainabilityBehavior.ProcessedTraceCountMetricName);
                // Zeroed so that a later Initialize does not publish counts gathered before the
                // shutdown.
                TraceProfileUtils.sessionCountInterval = 0;
                TraceProfileUtils.processedSessionCountInterval = 0;
                TraceProfileUtils.processTimeTotalInterval = 0;
            }
            processBehavior = null;
            // continueProcess is cleared before Set, so when the worker finishes its loop, its
            // finally block does not start a new thread.
            continueProcess = false;
            readyToProcess.Set();
            // Code that uses these lists, such as SkipInstrumentedMethod, expects tracing to be
            // on, because the lists are null from here until the next Initialize.
            gapMethods = null;
            instrumentedMethods = null;
            skipProbeIdentification = null;
            concurrentSessionCount = null;
            if (sessionResetTimer !=null)
                sessionResetTimer.Change(-1, -1);
            logger.info(kModule, "Processing thread is stopped.");
        }
        /// <summary>
        /// Rebuilds IgnoreGlobs only when the condensed exclude patterns differ from the last
        /// applied list, checking first the count and then each element in order. For example,
        /// going from ["A.*"] to ["B.*"] keeps the same length, and the first mismatch triggers a
        /// full rebuild; an identical list changes and logs nothing.
        /// </summary>
        void ConfigureIgnores(com.melsabex.util.properties.IndexedProperties props)
        {
            String[] ignorePatterns = props.getAndCondenseAllTrimmedIndexedProperties(IgnoreKeyPrefix);
            // A null result is treated as no patterns.
            if (ignorePatterns == null)
            {
                ignorePatterns = new string[] { };
            }
            ArrayListGlue tempGlueList = new ArrayListGlue();
            if (fIgnoreGlobPatterns.Length != ignorePatterns.Length)
            {
                fIgnoreGlobPatterns = ignorePatterns;
                for (int i = 0; i < ignorePatterns.Length; i++)
                {
                    tempGlueList.add(new Glob(ignorePatterns[i]));
                    logger.info(kModule, "Configured to ignore classes matching " + ignorePatterns[i]);
                }
                // Logged only when the count drops to zero from a non-empty list; an empty first
                // configuration matches the empty starting array and logs nothing.
                if (ignorePatterns.Length == 0)
                {
                    logger.info(kModule, "Configured not to ignore any class. Ignore list was disabled");
                }
                IgnoreGlobs = (Glob[])tempGlueList.toArray(new Glob[tempGlueList.size()]);
            }
            else
            {
                for (int i = 0; i < fIgnoreGlobPatterns.Length; i++)
                {
                    // Order counts: the same patterns in a different order still trigger a
                    // rebuild.
                    if (!fIgnoreGlobPatterns[i].Equals(ignorePatterns[i]))
                    {
                        fIgnoreGlobPatterns = ignorePatterns;
                        for (int j = 0; j < ignorePatterns.Length; j++)
                        {
                            tempGlueList.add(new Glob(ignorePatterns[j]));
                            logger.info(kModule, "Configured to ignore classes matching " + ignorePatterns[j]);

                        }
                        IgnoreGlobs = (Glob[])tempGlueList.toArray(new Glob[tempGlueList.size()]);
                        // Returns after the first mismatch, since the rebuild has already used the
                        // whole new list.
                        return;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same change detection as ConfigureIgnores, applied to the include patterns and
        /// MustIncludeGlobs.
        /// </summary>
        void ConfigureMustInclude(com.melsabex.util.properties.IndexedProperties props)
        {
            String[] mustIncludePatterns = props.getAndCondenseAllTrimmedIndexedProperties(MustIncludeKeyPrefix);
            if (mustIncludePatterns == null)
            {
                mustIncludePatterns = new string[] { };
            }
            ArrayListGlue tempGlueList = new ArrayListGlue();
            if (fMustIncludeGlobPatterns.Length != mustIncludePatterns.Length)
            {
                fMustIncludeGlobPatterns = mustIncludePatterns;
                for (int i = 0; i < mustIncludePatterns.Length; i++)
                {
                    tempGlueList.add(new Glob(mustIncludePatterns[i]));
                    logger.info(kModule, "Configured to inlcude the classes matching " + mustIncludePatterns[i]);
                }
                if (mustIncludePatterns.Length == 0)
                {
                    logger.info(kModule, "Configured to no include-classes. Must-have list was disabled");
                }
                MustIncludeGlobs = (Glob[])tempGlueList.toArray(new Glob[tempGlueList.size()]);
            }
            else
            {
                for (int i = 0; i < fMustIncludeGlobPatterns.Length; i++)
                {
                    if (!fMustIncludeGlobPatterns[i].Equals(mustIncludePatterns[i]))
                    {
                        fMustIncludeGlobPatterns = mustIncludePatterns;
                        for (int j = 0; j < mustIncludePatterns.Length; j++)
                        {
                            tempGlueList.add(new Glob(mustIncludePatterns[j]));
                            logger.info(kModule, "Configured to include the classes matching " + mustIncludePatterns[j]);

                        }
                        MustIncludeGlobs = (Glob[])tempGlueList.toArray(new Glob[tempGlueList.size()]);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true once either count is within one of its maximum. For example, with a maximum
        /// of 64 it returns true when 63 sessions are active, and the ten-minute total trips at
        /// 19999. It needs Initialize to have run, because CleanUp sets concurrentSessionCount to
        /// null.
        /// </summary>
        public static bool ReachSessionLimit()
        {
            if (totalSessionCountWithinFixedInterval.get() >= maxTotalSessionCountWithinFixedInterval - 1
                || concurrentSessionCount.get() >= maxConcurrentSessionCount - 1)
                return true;
            return false;
        }

        /// <summary>
        /// Records the probe in skipProbeIdentification, which exists only while tracing is on,
        /// then asks the processing behavior, if there is one, to drop that class and method from
        /// its directive entries.
        /// </summary>
        public static void SkipInstrumentedMethod(ProbeIdentification probeInfo)
        {
            skipProbeIdentification.Add(probeInfo);
            //mark the directive entry for being skippable, to save cpu resource.
            if (processBehavior != null)
                processBehavior.RemoveDirectiveEntrys(probeInfo.getProbeClassName(), probeInfo.getProbeMethodName());
        }


        /// <summary>
        /// Master switch: the parsed value is stored in enableTTProfile first, then true runs
        /// Initialize and false runs CleanUp.
        /// </summary>
        private class ProfilerTransactionTraceEnabledProperty : BooleanConfigurationProperty
        {

            public ProfilerTransactionTraceEnabledProperty(TraceProfileProcessService traceProfilerProcessService, IAgent agent)

                : base(TTEnabledKey, new BooleanGlue(enableTTProfileDefaultValue),
                "Transaction Trace enable/disable", true, false, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
            {
            }

            /*inherit doc*/
            public override void set_Renamed(object newValue)
            {
                enableTTProfile = Boolean.Parse(newValue.ToString());
                if (enableTTProfile)
                {
                    Initialize();
                }
                else
                {
                    // Turning traces off sets continueProcess to false and signals the event, so
                    // a worker blocked in WaitOne wakes and sees it.
                    CleanUp();
                }
            }
        }

        /// <summary>
        /// Converts the configured seconds to milliseconds for the defer sleep; for example, 30
        /// becomes 30000. A value of zero or below is ignored and the previous interval is kept.
        /// </summary>
        class ProfilerProcessIntervalProperty : PositiveIntegerConfigurationProperty
        {
            internal TraceProfileProcessService parent;

            public ProfilerProcessIntervalProperty(TraceProfileProcessService traceProfilerProcessService, IAgent agent)
                : base(TTProfilerProcessIntervalKey, new IntegerGlue(ttProfilerProcessIntervalDefaultValue),//60 by default
                "Process Interval Time", agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
            {
                parent = traceProfilerProcessService;
            }

            /*inherit doc*/
            public override void set_Renamed(object value_Renamed)
            {
                // The as cast yields null for a value that is not an IntegerGlue, and intValue
                // then throws NullReferenceException.
                int value = (value_Renamed as IntegerGlue).intValue();
                if (value > 0)
                {
                    fBehaviorIntervalInMillis = value * 1000;
                }
            }
        }

        /// <summary>
        /// Stores the configured depth in maxStackDepth, widening the int to a long.
        /// </summary>
        class MaxStackDepthProperty : PositiveIntegerConfigurationProperty
        {
            internal TraceProfileProcessService parent;

            public MaxStackDepthProperty(TraceProfileProcessService traceProfilerProcessService, IAgent agent)
                : base(MaxStackDepthKey, new IntegerGlue(maxStackDepthDefaultValue),
                "Deep Transaction Trace Max Stack Depth property", agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
            {
                parent = traceProfilerProcessService;
            }

            public override void set_Renamed(Object value_Renamed)
            {
                maxStackDepth = (value_Renamed as IntegerGlue).intValue();
            }
        }

        /// <summary>
        /// Follows the same pattern as the stack depth property, for maxComponentCount.
        /// </summary>
        class MaxComponentCountProperty : PositiveIntegerConfigurationProperty
        {
            internal TraceProfileProcessService parent;

            public MaxComponentCountProperty(TraceProfileProcessService traceProfilerProcessService, IAgent agent)
                : base(MaxComponentCountKey, new IntegerGlue(maxComponentCountDefaultValue),
                "Deep Transaction Trace Max Component property", agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
            {
                parent = traceProfilerProcessService;
            }

            public override void set_Renamed(Object value_Renamed)
            {
                maxComponentCount = (value_Renamed as IntegerGlue).intValue();
            }
        }

        /// <summary>
        /// Forwards each configuration change to ConfigureIgnores and then ConfigureMustInclude on
        /// the owning service instance, because those methods keep per-instance pattern state.
        /// </summary>
        class ClassIgnoresAndMusthaveConfigurationListener : IConfigurationListener
        {
            internal TraceProfileProcessService parent;
            public ClassIgnoresAndMusthaveConfigurationListener(TraceProfileProcessService parent)
            {
                this.parent = parent;
            }
            public virtual void onChange(com.melsabex.util.properties.IndexedProperties props)
            {
                //do not process before the service has started
                if (fHasServiceStarted == false)
                {
                    return;
                };
                parent.ConfigureIgnores(props);
                parent.ConfigureMustInclude(props);
            }
        }

        /// <summary>
        /// Only stores the flag in enableInstrument; nothing in this class reacts to the change.
        /// </summary>
        class ProfilerInstrumentEnabledProperty : BooleanConfigurationProperty
        {

            public ProfilerInstrumentEnabledProperty(TraceProfileProcessService traceProfilerProcessService, IAgent agent)
                : base(InstrumentEnableKey, new BooleanGlue(enableInstrumentDefaultValue),
                "Enable/disable runtime instrumentation", true, false, null, kModule, agent.IAgent_getStringLocalizer())
            {
            }

            /*inherit doc*/
            public override void set_Renamed(Object newValue)
            {
                bool enableProfileInstrument = Boolean.Parse(newValue.ToString());
                enableInstrument = enableProfileInstrument;
            }
        }

        /// <summary>
        /// Stores enableDeferProcess, which the worker reads after each drain, so a change takes
        /// effect from its next batch.
        /// </summary>
        class DeferProcessEnabledProperty : BooleanConfigurationProperty
        {

            public DeferProcessEnabledProperty(TraceProfileProcessService traceProfilerProcessService, IAgent agent)
                : base(DeferProcessEnableKey, new BooleanGlue(enableDeferProcessDefaultValue),
                "Enable/disable defer process", true, false, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
            {
            }

            /*inherit doc*/
            public override void set_Renamed(Object newValue)
            {
                bool enableProfile = Boolean.Parse(newValue.ToString());
                enableDeferProcess = enableProfile;
            }
        }

        class ProfilerCorIDEnabledProperty : BooleanConfigurationProperty
        {

            public ProfilerCorIDEnabledProperty(TraceProfileProcessService traceProfilerProcessService, IAgent agent)
                : base(EnableCorIDKey, new BooleanGlue(enableCorIDDefaultValue),
                "Enable/disable add CorID", true, false, null, kModule, agent.IAgent_getStringLocalizer())
            {
            }

            /*inherit doc*/
            public override void set_Renamed(Object newValue)
            {
                bool enableProfile = Boolean.Parse(newValue.ToString());
                enableCorID = enableProfile;
            }
        }

        /// <summary>
        /// Switching PBD generation on schedules a one-shot timer; a period of 0 makes it fire
        /// once, five minutes after the change. Switching it off only clears enablePBD; it neither
        /// cancels a pending timer nor resets createPBD.
        /// </summary>
        class ProfilerPBDEnabledProperty : BooleanConfigurationProperty
        {

            public ProfilerPBDEnabledProperty(TraceProfileProcessService traceProfilerProcessService, IAgent agent)
                : base(PBDEnableKey, new BooleanGlue(enablePBDDefaultValue),
                "Enable/disable generate deep instrumentation pbd ", true, false, agent.IAgent_getModuleFeedback(), kModule, agent.IAgent_getStringLocalizer())
            {
            }

            /*inherit doc*/
            public override void set_Renamed(Object newValue)
            {
                bool enableProfileInstrument = Boolean.Parse(newValue.ToString());
                enablePBD = enableProfileInstrument;
                if (enablePBD)
                {
                    createPBDTimer = new System.Threading.Timer(OnTimedEventCreatePBD, null, 5 * 60 * 1000, 0); // five minutes delay
                }
            }

            /// <summary>
            /// Runs on a thread-pool thread: it sets createPBD, disposes the timer, then asks the
            /// current processing behavior to create the PBD.
            /// </summary>
            void OnTimedEventCreatePBD(Object state)
            {
                createPBD = true;
                createPBDTimer.Dispose();
                // Copying the field to a local means the null check and the call use the same
                // object even if CleanUp clears processBehavior in between.
                ProcessProfilerDataBehavior behavior = processBehavior;
                if (behavior != null)
                    behavior.CreatePBD();
            }
        }
    }


    /// <summary>
    /// Heartbeat task that publishes the counters gathered in TraceProfileUtils as three agent
    /// metrics. It zeroes each counter after reading it, so each published value covers one
    /// heartbeat interval.
    /// </summary>
    class SustainabilityBehavior : ITimestampedRunnable
    {

        private IAgent agent;
        private ILongIntervalCounterDataAccumulator sessionCountAccumulator;
        public const String TraceSessionCountMetricName = "Agent Stats|Sustainability|Deep Instrumentation: Number of Snapshot Sessions Started";
        private ILongIntervalCounterDataAccumulator processedSessionCountAccumulator;
        public const String ProcessedTraceCountMetricName = "Agent Stats|Sustainability|Deep Instrumentation: Number of Snapshots Processed";
        private IIntegerSaturationDataAccumulator processedSessionTimeAccumulator;
        public const String ProcessedTimeMetricName = "Agent Stats|Sustainability|Deep Instrumentation: Snapshots Processing Time (ms)";
        /// <summary>
        /// Accumulators are looked up by metric name, and CleanUp removes the same three names from
        /// the factory.
        /// </summary>
        public SustainabilityBehavior(IAgent fAgent)
        {
            agent = fAgent;
            sessionCountAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(TraceSessionCountMetricName);
            processedSessionCountAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(ProcessedTraceCountMetricName);
            processedSessionTimeAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerSaturationDataAccumulator(ProcessedTimeMetricName);
        }

        /* inherit doc */
        public void ITimestampedRunnable_execute(long nowInMillis)
        {
            // The time total is divided by 1000 and truncated to an int before publishing; for
            // example, 2500 becomes 2.
            processedSessionTimeAccumulator.IIntegerCounterDataAccumulator_setValue((int)(TraceProfileUtils.processTimeTotalInterval / 1000));
            TraceProfileUtils.processTimeTotalInterval = 0;
            processedSessionCountAccumulator.ILongAggregatingDataAccumulator_recordDataPoint(TraceProfileUtils.processedSessionCountInterval);
            TraceProfileUtils.processedSessionCountInterval = 0;
            sessionCountAccumulator.ILongAggregatingDataAccumulator_recordDataPoint(TraceProfileUtils.sessionCountInterval);
            TraceProfileUtils.sessionCountInterval = 0;
        }
    }
}
