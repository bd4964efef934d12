/*
 * Finds candidate trace points by periodically sampling the call stacks of the process's own
 * threads, and appends any matches to a PBD file that several processes share. A heartbeat
 * behavior is registered only while the enable property is true, and it calls
 * ITimestampedRunnable_execute every kProcessingIntervalMs. Sampling runs either during
 * CPU-triggered sessions that UserCPUSamplingTrigger decides on, or while a transaction-trace
 * filter on the stack session attribute is active. Each tick ends every thread's
 * TraceProfileSession, runs its samples through the SampledFrameMatcher loaded from
 * discovery.yaml, writes new entry points under a named mutex, and queues deep traces and stitched
 * thread snapshots to the agent. It then opens a fresh session for each sampled thread.
 * fSamplingEnabled and fThreadDataMap are shared by the heartbeat and the filter listener
 * callbacks.
 */
using System;
using System.Collections.Generic;
using com.melsabex.util.heartbeat;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reflect;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.profiling;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.util;
using com.melsabex.introscope.autoprobe.dotnet;
using com.melsabex.introscope.spec.server.transactiontrace;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using com.melsabex.util;
using System.IO;
using com.melsabex.util.properties.hot;

namespace com.melsabex.introscope.agent.discovery
{
    /// <summary>
    /// Plays three roles: an agent service (doStartService wires everything), the heartbeat
    /// runnable that does the periodic sampling, and a filter-change listener that can start or
    /// stop sampling apart from the CPU trigger.
    /// </summary>
    public class TracePointDiscoveryService : com.melsabex.introscope.agent.service.ASimpleService, ITimestampedRunnable, ITransactionTraceFilterChangeListener
    {
        #region Fields

        /// <summary>
        /// Agent reference, captured at service initialization
        /// </summary>
        private IAgent fAgent;

        /// <summary>
        /// Logger module
        /// </summary>
        private com.melsabex.util.feedback.Module fModule = new com.melsabex.util.feedback.Module("Discovery");
        /// <summary>
        /// Created in doStartService from the agent's feedback channel and fModule, so no method
        /// that logs may run before the service has started.
        /// </summary>
        private IModuleFeedbackChannel fLogger;

        /// <summary>
        /// The sampling interval
        /// </summary>
        private const int kProcessingIntervalMs = 10 * 1000;
        /// <summary>
        /// Value in milliseconds between stack samples. The setter raises anything below 3 to 3,
        /// and MaxSamples and the logged samples-per-second figure are both derived from it.
        /// </summary>
        private const string kSamplingIntervalKey = "introscope.agent.discovery.sampling.interval.ms";
        /// <summary>
        /// Unsigned, so 1000 / fSamplingInterval in the start messages uses integer division: 10
        /// gives 100 samples/second, and the minimum of 3 gives 333.
        /// </summary>
        private uint fSamplingInterval; // assigned at service start
        
        //
        // A few flags to tweak how we report stuff
        //

        /// <summary>
        /// When set, each emitted entry point gets its own numbered flag in the PBD file
        /// instead of sharing a single flag per package and match.
        /// </summary>
        private const string kUniqueFlagsKey = "introscope.agent.discovery.unique.flags";
        /// <summary>
        /// Read only in EmitNewFrontendPBD: when true, a new SetFlag block and a "_&lt;count&gt;"
        /// suffix are written for every entry point, instead of one block per flag.
        /// </summary>
        private bool fUniqueFlags = false;

        /// <summary>
        /// Enable measuring the CPU activity in the agent's own threads
        /// </summary>
        private const string kSampleAgentThreadsKey = "introscope.agent.discovery.sample.agent.threads";
        /// <summary>
        /// When false, threads found to be agent threads are left out of matching and snapshots,
        /// and they get no new profile session after the current one closes.
        /// </summary>
        private bool fSampleAgentThreads = false;

        /// <summary>
        /// Filters the agent's own frames out of the logged thread samples.
        /// </summary>
        private const string kHideAgentFramesKey = "introscope.agent.discovery.hide.agent.frames";
        /// <summary>
        /// Read only by logThreadSamples, so it affects the debug output alone and not what is
        /// matched or sent.
        /// </summary>
        private bool fHideAgentFrames = true;

        /// <summary>
        /// If a traced method is sampled, there is no need to report the stack that led to it. By
        /// default, filter out any stack that has a traced method in it.
        /// </summary>
        private const string kHideTracedStacksKey = "introscope.agent.discovery.hide.traced.stacks";
        /// <summary>
        /// When true, a thread whose samples contain any method already traced is skipped entirely.
        /// The hot property registered in doStartService supplies false as its default.
        /// </summary>
        private bool fHideTracedStacks = true;

        /// <summary>
        /// When reporting a sampled stack trace, it has to first show up as a metric in EM.
        /// This is the metric prefix to be used, when using the default, modern approach.
        /// </summary>
        private const string kMetricPathKey = "introscope.agent.discovery.metric.path";
        /// <summary>
        /// Joined after fMetricPrefix by FullMetricPath, which becomes the metric path in a PBD
        /// entry whenever the match result carries no MetricPath property of its own.
        /// </summary>
        private string fMetricPath; // assigned at service start
        private const string kMetricPrefixKey = "introscope.agent.discovery.metric.prefix";
        /// <summary>
        /// May contain "{appname}", which FullMetricPath replaces with the agent name. No other
        /// placeholder is substituted here.
        /// </summary>
        private string fMetricPrefix; // assigned at service start

        /// <summary>
        /// In debug mode, print every single frame in a reported stack trace.
        /// </summary>
        private const string kLogReportedStacksKey = "introscope.agent.discovery.log.reported.stacks";
        private bool fLogReportedStacks = false;

        /// <summary>
        /// Allows disabling the feature entiredly.
        /// </summary>
        private const string kFeatureEnabledKey = "introscope.agent.threaddump.auto.stacktrace.enable";

        /// <summary>
        /// Set this to false to use the new mechanism to report frontends on the APM backends.
        /// Otherwise, will continue to report the traced stack traces as error snapshots.
        /// </summary>
        private const string kLegacyModeKey = "introscope.agent.threaddump.auto.stacktrace.legacy";
        /// <summary>
        /// Chooses the payload shape in sendThreadSnapshot: true sends an "ErrorSnapshot" with an
        /// HTML-joined stack string, false sends a "X" trace type carrying JSON.
        /// </summary>
        private bool fLegacyMode = true;

        /// <summary>
        /// Path to the dynamically generated portable byte descriptor (PBD file) with the
        /// suggested sampling ponts. First, it must be "enabled" via hot-properties configuration.
        /// The path is relative to the folder of the agent configuration file, but absolute paths are supported.
        /// </summary>
        private const string kDiscoveryPbdPathKey = "introscope.agent.discovery.pbd.path";
        /// <summary>
        /// Holds the value as configured, possibly relative. GetFullPbdPath resolves it against the
        /// configuration folder, while PBDMutexName is built from this raw value.
        /// </summary>
        private string fDiscoveryPbdPath;
        
        /// <summary>
        /// Once a flag has this many entry points in the PBD file, no more are emitted for it.
        /// </summary>
        private const string kDiscoveryMatcherClampKey = "introscope.agent.discovery.matcher.clamp";
        /// <summary>
        /// EmitNewFrontendPBD compares it for equality with the number of "SetFlag:" lines in the
        /// PBD file that begin with the flag. The setter raises negative values to 0.
        /// </summary>
        private int fMatcherClamp = 10; // assigned at service start

        /// <summary>
        /// Keeps track of the CheckCpuStats behavior, which starts/stops the sampling behavior.
        /// </summary>
        private IRegisteredBehavior fCheckCpuStatsBehavior = null;

        /// <summary>
        /// Used to detect agent stress / background threads
        /// </summary>
        private ulong fAgentThreadBindFunctionId = 0;

        /// <summary>
        /// Used to detect agent stress / background threads
        /// </summary>
        private ulong fAgentThreadRunFunctionId = 0;

        /// <summary>
        /// Indicates the sampling behavior is actually running.
        /// </summary>
        private bool fSamplingEnabled = false;
        
        /// <summary>
        /// Sampling state per native thread id
        /// </summary>
        private Dictionary<int, ThreadData> fThreadDataMap = new Dictionary<int, ThreadData>();

        /// <summary>
        /// Matcher loaded from discovery.yaml.
        /// </summary>
        private SampledFrameMatcher fFrontendFrameMatcher;
        /// <summary>
        /// Starts at the current time rather than at the file's time, so the first
        /// parseDiscoveryYaml call always sees a difference and loads the file.
        /// </summary>
        private DateTime fDiscoveryYamlModTime = DateTime.Now;
        /// <summary>
        /// Match results whose PBD write could not be done (mutex unavailable or write failed).
        /// Each sampling tick drains it before it samples new threads.
        /// </summary>
        private List<SampledFrameMatcher.MatchResult> fFailedToPersist = new List<SampledFrameMatcher.MatchResult>();
        // use this to only print the entry assembly once
        private static bool sLoggedEntryAssembly = false;
        // use this to prevent bookkeeping from becoming very expensive
        private static int MaxSampledThreads = 1024;

        #endregion
        #region Constructor and Service lifecycle

        /// <summary>
        /// Passes the display name of the service to the base class. All real setup is deferred to
        /// doStartService.
        /// </summary>
        public TracePointDiscoveryService() : base("Trace Point Discovery Service")
        {
        }

        /// <summary>
        /// Initialize and request CPU deltas
        /// </summary>
        /// <param name="agent"></param>
        /// <param name="parameters"></param>
        protected internal override void doStartService(IAgent agent, MapGlue parameters)
        {
            // Must be stored before anything else here, because the logger, parseDiscoveryYaml and
            // the hot-property setters all reach the agent through fAgent.
            fAgent = agent;
            // Created before the trigger is initialised, because Init keeps this logger and uses
            // it to decide whether property changes are logged.
            fLogger = new ModuleFeedbackChannelWrapper(agent.IAgent_getModuleFeedback(), fModule);
            
            //
            // Setup the auto-start and user cpu trigger mechanism
            //
            fUserCPUTrigger = new UserCPUSamplingTrigger();
            // Registers the auto-start hot properties (threshold, session length, interval,
            // saturation) on the nested trigger, which holds back-references to this service and
            // its logger.
            fUserCPUTrigger.Init(agent, fLogger, this);

            //
            // Read the matching config file (if present)
            //
            parseDiscoveryYaml();
            
            //
            // Setup crazy sampling tricks
            //
            fAgent.IAgent_getTransactionTraceController().registerTransactionTraceFilterChangeListener(this);

            //
            // Setup the hot properties
            //
            HotUtil hotUtil = new HotUtil(fAgent, PropertyLogger, null, null);
            // Enabling registers the heartbeat behavior and disabling removes it. With the default
            // of false, no sampling tick runs until the property is turned on.
            hotUtil.DefineHotProperty(new BooleanConfigurationProperty.Setter(this.processFeatureEnabled), kFeatureEnabledKey, false, "");
            // Clamps the interval to at least 3 ms: a configured 1 becomes 3, and the default 10
            // gives 8000 / 10 = 800 maximum samples per session.
            hotUtil.DefineHotProperty(new IntegerConfigurationProperty.Setter((int val) => { this.fSamplingInterval = (uint)(val >= 3 ? val : 3); }), kSamplingIntervalKey, 10, "");
            // Negative clamps become 0. The default of 100 here is what EmitNewFrontendPBD
            // compares the SetFlag count against once this setter has run.
            hotUtil.DefineHotProperty(new IntegerConfigurationProperty.Setter((int val) => { this.fMatcherClamp = (val >= 0 ? val : 0); }), kDiscoveryMatcherClampKey, 100, "");
            hotUtil.DefineHotProperty(new BooleanConfigurationProperty.Setter((bool val) => { this.fSampleAgentThreads = val; }), kSampleAgentThreadsKey, false, "");
            hotUtil.DefineHotProperty(new BooleanConfigurationProperty.Setter((bool val) => { this.fUniqueFlags = val; }), kUniqueFlagsKey, false, "");
            hotUtil.DefineHotProperty(new BooleanConfigurationProperty.Setter((bool val) => { this.fHideAgentFrames = val; }), kHideAgentFramesKey, true, "");
            hotUtil.DefineHotProperty(new BooleanConfigurationProperty.Setter((bool val) => { this.fHideTracedStacks = val; }), kHideTracedStacksKey, false, "");
            // Together with the next default, FullMetricPath yields
            // "Apps|{appname}|{classname}|{method}", and only {appname} is then replaced, by the
            // agent name.
            hotUtil.DefineHotProperty(new ConfigurationProperty.StringSetter((string val) => { this.fMetricPrefix = val; }), kMetricPrefixKey, "Apps|{appname}", "");
            hotUtil.DefineHotProperty(new ConfigurationProperty.StringSetter((string val) => { this.fMetricPath = val; }), kMetricPathKey, "{classname}|{method}", "");
            hotUtil.DefineHotProperty(new BooleanConfigurationProperty.Setter((bool val) => { this.fLogReportedStacks = val; }), kLogReportedStacksKey, true, "");
            hotUtil.DefineHotProperty(new BooleanConfigurationProperty.Setter((bool val) => { this.fLegacyMode = val; }), kLegacyModeKey, true, "");
            // Routed through setPBDPath so that a changed path also drops and re-opens the named
            // mutex whose name is derived from it.
            hotUtil.DefineHotProperty(new ConfigurationProperty.StringSetter((string val) => { this.setPBDPath(val); }), kDiscoveryPbdPathKey, "hotdeploy/auto-discovery.pbd", "");
        }

        /// <summary>
        /// Parse the discovery.yaml file, if present.
        /// </summary>
        private void parseDiscoveryYaml()
        {
            // discovery.yaml is looked up next to the agent configuration file, in the same folder
            // that relative PBD paths are resolved against.
            string basedir = Path.GetDirectoryName(fAgent.IAgent_getConfigurationResource().IResource_getLocation());
            string destinationFile = basedir + Path.DirectorySeparatorChar + "discovery.yaml";
            // For a file that does not exist, File.GetLastWriteTime returns a fixed placeholder
            // time instead of throwing, so a missing file still passes through the change test
            // below.
            DateTime fileModTime = File.GetLastWriteTime(destinationFile);
            // Reloads when the timestamp differs from the one recorded last time, or when no
            // matcher has been built yet; otherwise the current matcher is kept.
            if (!fileModTime.Equals(fDiscoveryYamlModTime) || (null == fFrontendFrameMatcher))
            {
                // time to either load or re-load this file

                try
                {
                    // The new timestamp is recorded before parsing, so a file that fails to parse
                    // is not retried on every tick, only after it changes again.
                    fDiscoveryYamlModTime = fileModTime;
                    // The fresh matcher replaces the old one before parsing, so after a failure it
                    // holds only whatever the parser added before throwing (nothing if the file is
                    // missing).
                    fFrontendFrameMatcher = new SampledFrameMatcher();
                    DiscoveryYamlParser yamlParser = new DiscoveryYamlParser(fFrontendFrameMatcher);

                    // Opening a missing file throws here, and the catch below logs it; sampling
                    // then goes on with the empty matcher.
                    yamlParser.parse(new FileStream(destinationFile, FileMode.Open, FileAccess.Read));

                    if (fLogger.isDebugEnabled())
                    {
                        fFrontendFrameMatcher.debugDumpHierarchy(fLogger);
                    }
                }
                catch(System.Exception ex)
                {
                    fLogger.error("Error parsing discovery.yaml", ex);
                }
            }
        }


        /// <summary>
        /// Activate the special mechanism to detect trace point candidates.
        /// </summary>
        /// <param name="enabled"></param>
        private void processFeatureEnabled(bool enabled)
        {
            // Serialises hot-property updates so that the behavior handle is added or removed only
            // once, even if the setter is invoked concurrently.
            lock (this)
            {
                if (enabled)
                {
                    if (fCheckCpuStatsBehavior == null)
                    {
                        // The handle is kept both to remove the behavior later and to serve as the
                        // FeatureEnabled flag. Enabling twice does nothing because of the null
                        // check.
                        fCheckCpuStatsBehavior = fAgent.IAgent_getCommonHeartbeat().addBehavior((ITimestampedRunnable)this, "[Discovery] Check CPU Stats", true, kProcessingIntervalMs, false);
                    }
                }
                else if (fCheckCpuStatsBehavior != null)
                {
                    // Removing the behavior stops future ticks. Clearing the handle afterwards
                    // makes FeatureEnabled false, so sessionFilterAdd no longer starts sampling.
                    fAgent.IAgent_getCommonHeartbeat().removeBehavior(fCheckCpuStatsBehavior);
                    fCheckCpuStatsBehavior = null;
                }
            }
        }

        /// <summary>
        /// True while the heartbeat behavior is registered
        /// </summary>
        private bool FeatureEnabled {  get { return (this.fCheckCpuStatsBehavior != null); } }

        #endregion
        #region File I/O

        /// <summary>
        /// A named mutex so that all APM agent managed processes can write to the file one process at a time.
        /// </summary>
        private Mutex fPBDMutex;

        /// <summary>
        /// Called by the PBD path hot property; storing the path must come before GetMutex because
        /// the mutex name is computed from it.
        /// </summary>
        private void setPBDPath(string value)
        {
            this.fDiscoveryPbdPath = value;
            // Dropping the cached mutex forces GetMutex to open a mutex under the name derived
            // from the new path.
            fPBDMutex = null; // clear and force re-open when needed
            GetMutex();
        }

        private Mutex GetMutex()
        {
            // Opens lazily and caches the result. A failed open leaves the field null, so the next
            // call tries again.
            if (null == fPBDMutex)
            {
                bool wasCreated = false;

                // wasCreated only changes the debug wording below; callers use just the returned
                // mutex.
                fPBDMutex = ObjectSyncUtilities.GetNamedMutex(PBDMutexName, out wasCreated);

                // A null mutex makes EmitNewFrontendPBD skip the write and report failure, which
                // puts the match on the retry list.
                if (null == fPBDMutex)
                {
                    fLogger.error("Failed to open mutex " + PBDMutexName);
                }
                else
                {
                    fLogger.debug((wasCreated?"Created":"Opened") +" mutex " + PBDMutexName);
                }
            }

            return fPBDMutex;
        }

        #endregion
        #region Sampling and discovery entry point

        /// <summary>
        /// Strategy and machinery to identify a number of initial tracepoints based on user CPU time
        /// </summary>
        private UserCPUSamplingTrigger fUserCPUTrigger;
        /// <summary>
        /// Decides when a CPU-triggered sampling session starts and ends, from the process's total
        /// CPU time, and backs off for good after fSaturationCount sessions in a row add nothing to
        /// the PBD file.
        /// </summary>
        private class UserCPUSamplingTrigger
        {
            // config. key. Enables (default) or disables the feature
            private const string kEnableAutoStartKey = "introscope.agent.discovery.autostart.enable";
            /// <summary>
            /// Together with the saturation count, decides IsEnabled. Once disabled,
            /// ShouldStartSession never returns true, and ShouldStopSession still closes an open
            /// session.
            /// </summary>
            private bool fEnableAutoStart = true;

            // config key
            private const string kCPUThresholdKey = "introscope.agent.discovery.autostart.cpu.threshold";
            /// <summary>
            /// Percentage of total machine CPU (all cores) the process must reach, as computed in
            /// ShouldStartSession, for a session to begin.
            /// </summary>
            private Double fCPUThreshold;

            // config key
            private const string kSessionDurationKey = "introscope.agent.discovery.autostart.session.durationSeconds";
            /// <summary>
            /// Stored in milliseconds, so Init multiplies the configured seconds by 1000.
            /// </summary>
            private Int32 fSessionDuration;

            // config key
            private const string kSessionIntervalKey = "introscope.agent.discovery.autostart.session.intervalMinutes";
            /// <summary>
            /// Stored in milliseconds: the default 10 minutes becomes 600,000 ms.
            /// </summary>
            private Int32 fSessionInterval;

            // config key
            private const string kSaturationCountKey = "introscope.agent.discovery.autostart.saturation.count";
            private Int32 fSaturationCount;

            /// <summary>
            /// Starts at the minimum value so the first interval check always passes.
            /// </summary>
            private DateTime fLastStart = DateTime.MinValue;
            private TracePointDiscoveryService fService;
            private IModuleFeedbackChannel fLogger;
            /// <summary>
            /// Zero means there is no baseline yet. The next ShouldStartSession call only records
            /// one and cannot start a session.
            /// </summary>
            private TimeSpan fLastProcessorTime = TimeSpan.Zero;
            private bool fIsStarted = false;
            /// <summary>
            /// Counts sessions in a row that ended without a recent PBD write, and resets to 0 as
            /// soon as one session sees a write.
            /// </summary>
            private int fNoWritesCount = 0;
            /// <summary>
            /// Kept only so the caller can log the percentage that triggered the session just
            /// started.
            /// </summary>
            private double fLastCPUPercent = 0;

            public void Init(IAgent agent, IModuleFeedbackChannel logger, TracePointDiscoveryService service)
            {
                fService = service;
                fLogger = logger;
                HotUtil hotUtil = new HotUtil(agent, logger.isDebugEnabled()?logger:null, null, null);
                hotUtil.DefineHotProperty(new BooleanConfigurationProperty.Setter((bool val) => { this.fEnableAutoStart = val; }), kEnableAutoStartKey, true, "");
                hotUtil.DefineHotProperty(new DoubleConfigurationProperty.Setter((double val) => { this.fCPUThreshold = val; }), kCPUThresholdKey, 15d, "");
                // The configured value is in seconds and is stored in milliseconds. A configured
                // 120 becomes 120,000 ms.
                hotUtil.DefineHotProperty(new IntegerConfigurationProperty.Setter((int val) => { this.fSessionDuration = (val * 1000); }), kSessionDurationKey, 120, "");
                // Example: the default 10 minutes gives 10 * 60 * 1000 = 600,000 ms, which
                // ShouldStartSession adds to the session duration.
                hotUtil.DefineHotProperty(new IntegerConfigurationProperty.Setter((int val) => { this.fSessionInterval = (val * 60 * 1000); }), kSessionIntervalKey, 10, "");
                // With the default of 5, the fifth session in a row without new PBD content makes
                // IsEnabled false.
                hotUtil.DefineHotProperty(new IntegerConfigurationProperty.Setter((int val) => { this.fSaturationCount = val; }), kSaturationCountKey, 5, "");
            }

            /// <summary>
            /// Simple test to disable the trigger loop at runtime.
            /// </summary>
            private bool IsEnabled
            {
                // Becomes false once fNoWritesCount reaches fSaturationCount, and nothing in this
                // class resets that count while disabled.
                get { return fEnableAutoStart && (fNoWritesCount < fSaturationCount); }
            }

            /// <summary>
            /// True if inside the auto start session
            /// </summary>
            public bool IsStarted { get { return fIsStarted; } }

            /// <summary>
            /// Only updated when a session starts, so it holds the value that caused the most
            /// recent start.
            /// </summary>
            public double LastCPUPercent { get { return fLastCPUPercent; } }

            /// <summary>
            /// Returns true to start a session
            /// </summary>
            /// <returns></returns>
            public bool ShouldStartSession()
            {
                // Never starts a session while one is open or after saturation. The CPU baseline
                // is not touched on these early exits.
                if (!IsEnabled || IsStarted) { return false; }

                // make sure enough time has passed since the last one
                if (DateTime.Now.Subtract(fLastStart) < TimeSpan.FromMilliseconds(fSessionInterval + fSessionDuration)){ return false; }

                bool result = false;
                // The process-wide total across all threads, so the delta from the previous call
                // is CPU used by the whole process between calls.
                TimeSpan nextProcessorTime = Process.GetCurrentProcess().TotalProcessorTime;

                // A zero baseline (first call, or just after a session ended) only primes the
                // value, so a start needs two checks in a row.
                if (fLastProcessorTime != TimeSpan.Zero)
                {
                    // Dividing the CPU milliseconds by 100 gives a percentage of a 10,000 ms
                    // window. Example: 12,000 ms of CPU over one tick on 4 cores gives 12000 / 100
                    // / 4 = 30%, which passes the default 15% threshold.
                    double proccessorPct = ((nextProcessorTime.Subtract(fLastProcessorTime).TotalMilliseconds / 100) / System.Environment.ProcessorCount);

                    // Only the triggering value is remembered; readings below the threshold are
                    // just logged.
                    if (proccessorPct >= fCPUThreshold)
                    {
                        fLastCPUPercent = proccessorPct;
                        result = true;
                    }

                    fLogger.debug(string.Format("CPU Time: {0:0.00}%", proccessorPct));
                }
                
                // Track and remember the last processor time
                fLastProcessorTime = nextProcessorTime;

                if (result)
                {
                    // Marks the start of the session; it times the session length in
                    // ShouldStopSession and the minimum gap before the next start.
                    fLastStart = DateTime.Now;
                    // The caller pushes the sampling interval only when this method returns true,
                    // so IsStarted and the pushed interval go on and off together.
                    fIsStarted = true;
                }

                return result;
            }

            /// <summary>
            /// Returns true if the profiling session should terminate
            /// </summary>
            /// <returns></returns>
            public bool ShouldStopSession()
            {
                // Returns true at most once per session, because a true result clears fIsStarted
                // below.
                bool result = false;

                // While enabled, a session ends only once it has run longer than fSessionDuration
                // (default 120,000 ms).
                if (IsEnabled && IsStarted)
                {
                    // Measured from fLastStart, which is set only when a session begins.
                    double timeInSession = DateTime.Now.Subtract(fLastStart).TotalMilliseconds;

                    if (timeInSession > fSessionDuration)
                    {
                        // if so, check for matcher back pressure, if the pbd file hasn't been written
                        // then, back off the CPU trigger logic to prevent overloading the system.
                        DateTime lastWriteTime = System.IO.File.GetLastWriteTime(fService.GetFullPbdPath());

                        // A PBD write in the last 10,000 ms counts as progress. A missing PBD file
                        // reports a placeholder time long past, so it counts as no progress.
                        if (DateTime.Now.Subtract(lastWriteTime).TotalMilliseconds < kProcessingIntervalMs)
                        {
                            // Any progress resets the streak, so saturation needs sessions without
                            // writes one straight after another.
                            fNoWritesCount = 0;
                        }
                        else
                        {
                            // no new pbd content
                            this.fNoWritesCount++;

                            // Reaching the count makes IsEnabled false from now on. This session
                            // still ends normally, because result is set just after.
                            if (this.fNoWritesCount >= fSaturationCount)
                            {
                                fLogger.info("Disabling Discovery CPU trigger due to tracer saturation (" + fSaturationCount + " consecutive sessions with no new tracers discovered)");
                            }   
                        }

                        // The session has outlived its duration, whether or not it made progress.
                        result = true;
                    }
                }
                else if (IsStarted) { result = true; } // remember to close local session too

                // A saturated trigger with an open session falls here too, through the branch
                // above, so the local session is always closed.
                if (result)
                {
                    fIsStarted = false;
                    // Clearing the baseline means the next start needs a fresh pair of CPU
                    // readings, taken after the interval since fLastStart has passed.
                    fLastProcessorTime = TimeSpan.Zero;
                }

                return result;
            }
        }

        /// <summary>
        /// Sample a few threads in each sampling iteration
        /// </summary>
        /// <param name="nowInMillis"></param>
        void ITimestampedRunnable.ITimestampedRunnable_execute(long nowInMillis)
        {
            // Any exception that escapes the per-thread handling is logged below, so one bad tick
            // does not stop the heartbeat behavior.
            try
            {
                // The CPU trigger is consulted only outside its own session. Sampling started by a
                // trace filter leaves IsStarted false.
                if (!fUserCPUTrigger.IsStarted)
                {
                    if (fUserCPUTrigger.ShouldStartSession())
                    {
                        //
                        // Start sampling (until we are done profiling with this process)
                        //
                        TraceProfiler.PushSamplingInterval(fSamplingInterval);
                        // Set only after the interval has been pushed. StopSampling relies on this
                        // flag to pop exactly once.
                        fSamplingEnabled = true;
                        fLogger.info("Started call stack tracing at " + (1000 / fSamplingInterval) + String.Format(" samples/second due to CPU time trigger ({0:0.00}%)",fUserCPUTrigger.LastCPUPercent));
                        // The tick that starts a session returns here: no profile sessions are
                        // open yet, so the next tick is the first to have samples.
                        return;
                    }
                }
                else
                {
                    // During a CPU session each tick first asks whether to stop; a tick that stops
                    // does no sampling work.
                    if (fUserCPUTrigger.ShouldStopSession())
                    {
                        // StopSampling closes every open profile session and pops the interval
                        // pushed when the session began.
                        StopSampling("CPU time triggered session elapsed.");
                        return;
                    }
                }
                
                // Not enough additional info to work on, time to terminate
                if (!fSamplingEnabled) { return; }


                //
                // Read and update discovery.yaml as necessary
                //
                parseDiscoveryYaml();

                //
                // Process any failed stuff from last iteration
                // 
                if (this.fFailedToPersist.Count > 0)
                {
                    // Copied and cleared before the retries run, because processFrontendMatch adds
                    // results that fail again back into fFailedToPersist.
                    List<SampledFrameMatcher.MatchResult> failures = new List<SampledFrameMatcher.MatchResult>(this.fFailedToPersist);
                    this.fFailedToPersist.Clear();

                    foreach (SampledFrameMatcher.MatchResult failure in failures)
                    {
                        this.processFrontendMatch(failure);
                    }
                }


                Process currentProcess = Process.GetCurrentProcess();
                // The array is sized from the thread count read once; the loop below fills it from
                // the same Threads collection.
                ProcessThread[] threads = new ProcessThread[currentProcess.Threads.Count];

                // Locked because CloseAllOpenSessions, run from the filter callbacks, also changes
                // the sessions held in this map.
                lock (fThreadDataMap)
                {
                    //
                    // Touch seen threads
                    //

                    for (int t = 0; t < threads.Length; t++)
                    {
                        ProcessThread thread = currentProcess.Threads[t];
                        threads[t] = thread;
                        if (fThreadDataMap.ContainsKey(thread.Id))
                        {
                            ThreadData threadData = fThreadDataMap[thread.Id];
                            try
                            {
                                // Updated before the CPU reads, so a thread whose counters throw
                                // below still counts as alive and is not removed.
                                threadData.touchTime = nowInMillis;
                                // On the first touch lastCpuTime is zero, so the elapsed value is
                                // the thread's whole CPU time; after that it is the CPU used since
                                // the previous tick.
                                threadData.elapsedCpuTime = thread.TotalProcessorTime - threadData.lastCpuTime;
                                threadData.lastCpuTime = thread.TotalProcessorTime;
                                threadData.elapsedUserCpuTime = thread.UserProcessorTime - threadData.lastUserCpuTime;
                                threadData.lastUserCpuTime = thread.UserProcessorTime;
                            }
                            catch { }
                        }
                    }

                    //
                    // Remove terminated threads
                    //

                    List<int> terminatedThreadIds = new List<int>();

                    foreach (var pair in fThreadDataMap)
                    {
                        // A thread not found in this tick's process list keeps an older touchTime.
                        // Threads added this tick start at 0 and are removed on the next tick if
                        // they have already ended.
                        if (pair.Value.touchTime < nowInMillis)
                        {
                            terminatedThreadIds.Add(pair.Key);
                        }
                    }

                    foreach (var threadId in terminatedThreadIds)
                    {
                        fLogger.trace("Removing terminated thread " + threadId);

                        ThreadData threadData = fThreadDataMap[threadId];
                        // Open sessions of vanished threads are closed before the entry is
                        // dropped, so no sampling handle is left with no owner.
                        if (threadData.profileSession != null && threadData.profileSession.Handle >= 0)
                        {
                            threadData.profileSession.CloseSession();
                            threadData.profileSession = null;
                        }

                        // Collected into a list first and removed after the loop, because the
                        // dictionary cannot be changed while it is being enumerated.
                        fThreadDataMap.Remove(threadId);
                    }
                }

                //
                // Sort threads by CPU usage
                // 

                Array.Sort(threads, CompareThreads);

                //
                // Determine the entry assembly name (do once)
                // 

                AssemblyName entryAssemblyName = CoreCompat.EntryAssemblyName();
                // Looked up on every tick; only the log line below is limited to one per process,
                // through the static flag.
                string entryModuleName = entryAssemblyName.FullName;
                if (!sLoggedEntryAssembly)
                {
                    fLogger.info("Entry Assembly: " + entryModuleName);
                    sLoggedEntryAssembly = true;
                }

                //
                // Finish the previous sampling phase
                //

                foreach (ProcessThread thread in threads)
                {
                    try
                    {
                        //
                        // Active thread, check for stack trace
                        //

                        fLogger.trace("Inpecting thread " + thread.Id);

                        // Terminated threads keep any map entry and open session until the next
                        // tick's cleanup removes them.
                        if (thread.ThreadState == System.Diagnostics.ThreadState.Terminated)
                        {
                            fLogger.debug("Skipping terminated thread " + thread.Id);
                            continue;
                        }

                        // Counts only matches flagged "Frontend" in this thread, and is used only
                        // for the trace message about multiple frontends.
                        int maxWinners = 0;

                        // Held for the whole handling of one thread, so closing and re-opening its
                        // session cannot interleave with CloseAllOpenSessions.
                        lock (fThreadDataMap)
                        {
                            if (fThreadDataMap.ContainsKey(thread.Id))
                            {
                                ThreadData threadData = fThreadDataMap[thread.Id];

                                // A thread has samples to read only if a session was opened on an
                                // earlier tick and is still open.
                                if (threadData.profileSession != null && threadData.profileSession.Handle >= 0)
                                {
                                    //
                                    // Sample Stack Traces
                                    //
                                    threadData.profileSession.EndSampling();
                                    //
                                    // Examine the sampled data
                                    //
                                    List<TraceProfileSession.TraceProfileFrame> threadTrace = threadData.profileSession.GetSamples();

                                    // we use this flag as an optimization to skip off stacks that
                                    // are startup threads, if the flag indicates we should no do that.
                                    bool skipThisThreadStack = false;

                                    // The frame scan below is needed only when agent threads must
                                    // be detected or traced stacks hidden; with both checks off
                                    // every stack is processed.
                                    if (!fSampleAgentThreads || fHideTracedStacks)
                                    {
                                        // if is of interest, log it now
                                        if (!fSampleAgentThreads && threadData.isAgentThread)
                                        {
                                            fLogger.debug("Agent Thread: " + thread.Id + " time: " + thread.TotalProcessorTime + " samples: " + threadTrace.Count);
                                        }

                                        // Once a traced method is found, the traced check is no
                                        // longer repeated for the remaining frames.
                                        bool isinstrumentedThreadTrace = false;

                                        foreach (TraceProfileSession.TraceProfileFrame frame in threadTrace)
                                        {
                                            // A frame leaves the scan with valid still true only
                                            // when neither check below needed it, which ends the
                                            // scan early.
                                            bool valid = true;
                                            // Method info is looked up lazily, at most once per
                                            // frame, and only by the checks that need it.
                                            TraceProfiler.SampledMethodInfo sampledInfo = null;

                                            //
                                            // IF true, look for, and find the terminator of each agent thread
                                            //
                                            if (!fSampleAgentThreads && !threadData.isAgentThread)
                                            {
                                                // Until the thread is classed as an agent thread,
                                                // each frame is examined for agent markers.
                                                valid = false;
                                                // Only depth-2 frames are checked by class name: one
                                                // whose class starts with the agent's own namespace
                                                // prefix marks the whole thread as an agent thread.
                                                if (frame.stackDepth == 2)
                                                {
                                                    if (sampledInfo == null)
                                                    {
                                                        sampledInfo = TraceProfiler.GetSampledMethodInfo(frame.functionId);
                                                    }
                                                    if (sampledInfo.ClassName.StartsWith("com.melsabex."))
                                                    {
                                                        fLogger.trace("Skipping agent runnable " + sampledInfo.ClassName + "::" + sampledInfo.Name);

                                                        // This is an agent runnable
                                                        threadData.isAgentThread = true;

                                                        valid = true;
                                                    }
                                                }

                                                // After the two ThreadGlue function ids are learned,
                                                // they are compared as plain numbers, which avoids a
                                                // method-info lookup per frame.
                                                if (frame.functionId == fAgentThreadBindFunctionId ||
                                                    frame.functionId == fAgentThreadRunFunctionId)
                                                {
                                                    threadData.isAgentThread = true;
                                                }
                                                else if (fAgentThreadBindFunctionId == 0 || fAgentThreadRunFunctionId == 0)
                                                {
                                                    if (sampledInfo == null)
                                                    {
                                                        sampledInfo = TraceProfiler.GetSampledMethodInfo(frame.functionId);
                                                    }

                                                    if (sampledInfo.ClassName == "com.melsabex.dotnetglue.java.lang.ThreadGlue")
                                                    {
                                                        if (sampledInfo.Name == "bindThenRun")
                                                        {
                                                            threadData.isAgentThread = true;
                                                            // Caches the id of the first sampled bindThenRun
                                                            // frame for every later thread and tick.
                                                            fAgentThreadBindFunctionId = frame.functionId;
                                                        }
                                                        else if (sampledInfo.Name == "run")
                                                        {
                                                            threadData.isAgentThread = true;
                                                            fAgentThreadRunFunctionId = frame.functionId;
                                                        }
                                                    }
                                                }
                                            }

                                            //
                                            // IF false, useless frames, not intrumented
                                            //

                                            // prevent the "fHideTracedStacks" flag from killing perf, by caching the result of this test
                                            // at all times during which its useful to do so.
                                            if (fHideTracedStacks && !isinstrumentedThreadTrace)
                                            {
                                                // Cleared again even if the agent check set it, so
                                                // the scan continues until both questions are
                                                // settled.
                                                valid = false;
                                                if (sampledInfo == null)
                                                {
                                                    sampledInfo = TraceProfiler.GetSampledMethodInfo(frame.functionId);
                                                }

                                                if (PreAgentShim.isTraced(sampledInfo.GetMethodBase()))
                                                { isinstrumentedThreadTrace = true; }
                                            }

                                            // Example: with agent sampling off and hiding on, a
                                            // thread already known as an agent thread whose stack
                                            // is already known to be traced reaches a frame where
                                            // both checks are skipped, and the scan stops.
                                            if (valid) { break; }
                                        }

                                        // Agent threads are skipped unless agent sampling is on.
                                        // The session below is still closed and is not re-opened
                                        // for them.
                                        if (!fSampleAgentThreads && threadData.isAgentThread)
                                        {
                                            fLogger.debug("Agent Thread: " + thread.Id + " time: " + thread.TotalProcessorTime + " samples: " + threadTrace.Count);
                                            skipThisThreadStack = true;
                                        }

                                        // A thread that ran any traced method is skipped, because
                                        // its work is already visible through existing tracers.
                                        if (fHideTracedStacks && isinstrumentedThreadTrace)
                                        {
                                            fLogger.debug("Traced Thread: " + thread.Id + " time: " + thread.TotalProcessorTime + " samples: " + threadTrace.Count);
                                            skipThisThreadStack = true;
                                        }

                                        // No user CPU since the last tick, and the first frame
                                        // holding every successful sample (for example 800 of
                                        // 800), means the thread sat in one place the whole time.
                                        if (threadData.elapsedUserCpuTime.TotalMilliseconds == 0 && threadTrace.Count > 0 &&
                                            threadTrace[0].count == threadData.profileSession.SampleCount - threadData.profileSession.FailedSampleCount)
                                        {
                                            fLogger.trace("Idle Thread: " + thread.Id + " time: " + thread.TotalProcessorTime + " samples: " + threadTrace.Count);

                                            // idle thread, all samples are in the same frame, no more information available here, so skip
                                            skipThisThreadStack = true;
                                        }
                                    }

                                    //
                                    // Process the thread trace
                                    //
                                    if (!skipThisThreadStack)
                                    {
                                        // An empty sample list skips matching and snapshots; the
                                        // session is still recycled below.
                                        if (threadTrace.Count > 0)
                                        {
                                            //
                                            // Analyze the sampled stack traces for known traceable methods
                                            //

                                            List<SampledFrameMatcher.MatchResult> matchResultList = 
                                                new List<SampledFrameMatcher.MatchResult>();
                                            // The collection is the structure the matcher walks,
                                            // and match result frames keep a link back to it (used
                                            // by sendDeepTraceFromFrontendMatch).
                                            SampledFrameCollection sampledFrameCollection = new SampledFrameCollection(threadTrace);

                                            // fFrontendFrameMatcher is always set by this point,
                                            // because parseDiscoveryYaml ran earlier in the tick
                                            // and creates it before parsing.
                                            if (fFrontendFrameMatcher.match(sampledFrameCollection, matchResultList))
                                            {
                                                // Each result is first persisted to the PBD file (or
                                                // queued for retry) and then sent as a deep trace,
                                                // so one match does both.
                                                foreach (SampledFrameMatcher.MatchResult matchResult in matchResultList)
                                                {
                                                    //
                                                    // Create Method Entry Points (MEPs) from any trace point candidates that
                                                    // are not yet in the agent's loaded configuration.
                                                    // 
                                                    this.processFrontendMatch(matchResult);

                                                    // Properties is indexed by "Flag" directly, so a
                                                    // missing key is handled by that type's indexer, not
                                                    // here.
                                                    string flagValue = matchResult.Properties["Flag"];
                                                    if ("Frontend" == flagValue)
                                                    {
                                                        // Only the count is kept; every frontend result is
                                                        // still processed and traced.
                                                        if (++maxWinners > 1)
                                                        {
                                                            fLogger.trace("Matched multiple frontends in thread: " + thread.Id + ". Only one will appear in metrics when enabled.");
                                                        }
                                                    }
                                                    //
                                                    // create a new ProfileTrace section starting inthe sampled frame and that frame all the way down
                                                    //
                                                    this.sendDeepTraceFromFrontendMatch(threadData, matchResult);
                                                }
                                            }
                                            

                                            // Snapshots need user CPU since the last tick, so
                                            // threads that only waited produce none.
                                            if (threadData.elapsedUserCpuTime.TotalMilliseconds > 0)
                                            {
                                                //
                                                // Extract an extrapolated thread snapshot from the sampled data
                                                //
                                                extractAndSendThreadSnapshot(threadData, threadTrace);
                                            }

                                            //
                                            //Log sample
                                            //
                                            if (fLogger.isDebugEnabled())
                                            {
                                                // Debug only, because logThreadSamples looks up
                                                // method info for every frame.
                                                logThreadSamples(thread, threadData, threadTrace);
                                            }
                                        }
                                        else
                                        {

                                            //
                                            // Nothing sampled in this thread
                                            //
                                            if (!skipThisThreadStack && fLogger.isTraceEnabled())
                                            {
                                                // Reached only when the thread had a session but it
                                                // returned no samples.
                                                fLogger.trace("Thread: " + thread.Id + " time: " + thread.TotalProcessorTime + " state: " + thread.ThreadState + " (no samples)");
                                            }
                                        }
                                    }
                                    //
                                    // Next sampling phase
                                    //
                                    threadData.profileSession.CloseSession();
                                    // The session is closed every tick whether or not it was
                                    // skipped, so each session covers at most one heartbeat
                                    // interval.
                                    threadData.profileSession = null;
                                }

                                // Agent threads get no new session unless agent sampling is
                                // enabled, so once classified they stop being sampled.
                                if (threadData.profileSession == null && (!threadData.isAgentThread || fSampleAgentThreads))
                                {
                                    // MaxSamples is derived from the current interval when the
                                    // session is opened, so interval changes apply from the next
                                    // session.
                                    threadData.profileSession = new TraceProfileSession(thread.Id, MaxSamples);
                                }
                            }
                            else if (fThreadDataMap.Count < MaxSampledThreads)
                            {
                                // First sighting of a thread: its session starts right away, and
                                // its samples are read on the next tick.
                                ThreadData newThreadData = new ThreadData();
                                newThreadData.processThread = thread;
                                newThreadData.nativeId = thread.Id;
                                newThreadData.profileSession = new TraceProfileSession(thread.Id, MaxSamples);

                                // The new entry keeps touchTime 0 and zero CPU baselines, so its
                                // first elapsed CPU is the thread's whole CPU time.
                                fThreadDataMap[thread.Id] = newThreadData;
                            }
                            else
                            {
                                // give up on adding new threads, for whatever reasons.
                                fLogger.warn("Skipping thread due to full data map " + thread.Id);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // A failure on one thread is only logged at debug level, and the loop goes
                        // on to the next thread.
                        fLogger.debug("Skipping thread due to error " + thread.Id);
                    }
                }
            }
            catch (Exception e)
            {
                fLogger.error("Error in sampling loop: ", e);
            }
        }

        /// <summary>
        /// Create MEPs from any trace point candidates that are not yet in the agent's loaded configuration.
        /// </summary>
        /// <param name="matchResult"></param>
        private void processFrontendMatch(SampledFrameMatcher.MatchResult matchResult)
        {
            // The out value tells an entry that was already in the file apart from one written
            // just now.
            bool wasPersisted = false;
            if (!EmitNewFrontendPBD(matchResult, out wasPersisted))
            {
                // retry next time
                fFailedToPersist.Add(matchResult);
            }
            else if (!wasPersisted)
            {
                // we found a match on something that didn't previously exist in our PBD file!
                string profilingDepthStr = matchResult.Properties["Tracer"].Replace("Marker", "").Replace("Tracer", "");
                fLogger.debug("Found a possible "+ profilingDepthStr +": " + matchResult.Frame.Method.DeclaringType.FullName + "::" + matchResult.Frame.Method.Name);
                string[] lines = matchResult.MatchTrace.Split('\n');

                foreach (var line in lines)
                {
                    fLogger.debug(line);
                }
                fLogger.debug("Stack:");
                // Walks Parent links from the matched frame upward until the root, whose Parent is
                // null.
                for (SampledFrame frame = matchResult.Frame; frame != null; frame = frame.Parent)
                {
                    fLogger.debug("\t" + frame.Method.DeclaringType.FullName + "::" + frame.Method.Name);
                }
            }
        }


        /// <summary>
        /// Create deep traces from already known and matched stacks
        /// </summary>
        /// <param name="threadData"></param>
        /// <param name="matchResult"></param>
        private void sendDeepTraceFromFrontendMatch(ThreadData threadData, SampledFrameMatcher.MatchResult matchResult)
        {
            // The matched frame is the root of the trace; its collection supplies the samples
            // beneath it from the thread's session.
            SampledFrame sampledFrame = matchResult.Frame;
            SampledFrameCollection collection= sampledFrame.Collection;
            ITraceProfileSessionData rootInstru = collection.GetSessionDataWithRoot(sampledFrame, threadData.profileSession);
            // The trace starts at the session's start time, and its duration comes from the rooted
            // session data, so it covers only the sampled span.
            TraceProfileTransactionData data = new TraceProfileTransactionData(threadData.profileSession.StartTime, rootInstru, sampledFrame.Method, null);
            data.Duration = rootInstru.DurationMs;
            string methodName = sampledFrame.Method.DeclaringType.FullName + "::" + sampledFrame.Method.Name;
            
            data.Parameters["Trace Type"] = "Sampled";
            // The frame count in the name is the number of samples returned under the matched
            // root.
            data.Parameters["RootComponentName"] = "Thread Snapshot ( "+ rootInstru.GetSamples().Count +" frames) " + methodName;
            
            // Hands the data to the profile processing service, which is separate from the PBD
            // write done for the same match.
            TraceProfileProcessService.AddProfileData(data);
            fLogger.debug("Created new deep trace session from frontend " + methodName);
        }

        /// <summary>
        /// Extract a logger-friendly thread dump for debugging purposes
        /// </summary>
        /// <param name="thread"></param>
        /// <param name="threadData"></param>
        /// <param name="samples"></param>
        private void logThreadSamples(ProcessThread thread, ThreadData threadData, List<TraceProfileSession.TraceProfileFrame> samples)
        {
            AssemblyName entryAssemblyName = CoreCompat.EntryAssemblyName();
            string entryModuleName = entryAssemblyName.FullName;
            // Compression applies only to stacks of more than 50 frames; smaller stacks are always
            // printed in full.
            bool isCompressed = false;
            // The number of successful samples; each frame's count is divided by it below to give
            // a percentage.
            int verboseSampleCount = threadData.profileSession.SampleCount - threadData.profileSession.FailedSampleCount;

            List<ulong> verboseIds = new List<ulong>();

            int maxCount = 0;

            if (samples.Count > 50)
            {
                isCompressed = true;
                // Compressed list of frames
                foreach (TraceProfileSession.TraceProfileFrame sampledFrame in samples)
                {
                    // maxCount ignores frames present in every sample, so it is the hottest frame
                    // below the common trunk.
                    if (sampledFrame.count != verboseSampleCount && sampledFrame.count > maxCount) { maxCount = sampledFrame.count; }

                    TraceProfiler.SampledMethodInfo candidateInfo = TraceProfiler.GetSampledMethodInfo(sampledFrame.functionId);

                    // Entry-assembly frames are remembered so that their direct callees are still
                    // printed when compression is on.
                    if (candidateInfo.Module == entryModuleName)
                    {
                        verboseIds.Add(sampledFrame.functionId);
                    }
                }
            }

            //
            // Log stack trace for debugging purposes
            //
            fLogger.debug("Thread: " + thread.Id + " time (ms): " + threadData.elapsedCpuTime.TotalMilliseconds + " user (ms): " + threadData.elapsedUserCpuTime.TotalMilliseconds + " state: " + thread.ThreadState + (isCompressed ? " (compressed)" : "") + " Sample count: " + verboseSampleCount + "("+ threadData.profileSession.FailedSampleCount +")");

            int compressedFrames = 0;

            foreach (TraceProfileSession.TraceProfileFrame sampledFrame in samples)
            {
                TraceProfiler.SampledMethodInfo candidateInfo = TraceProfiler.GetSampledMethodInfo(sampledFrame.functionId);
                if (isCompressed)
                {
                    // omit frames that are in the dotnet-core runtime.
                    if ((sampledFrame.count < (maxCount / 3))
                        && candidateInfo.Module != entryModuleName
                        && !verboseIds.Contains(sampledFrame.parentId)
                        && !PreAgentShim.isTraced(candidateInfo.GetMethodBase()))
                    {
                        compressedFrames++;
                        continue;
                    }
                    else if (sampledFrame.count == verboseSampleCount && sampledFrame.parentId != 0)
                    {
                        compressedFrames++;
                        continue;
                    }
                }

                // Frames in the agent's own namespace are hidden, except those whose class name
                // contains PreAgentShim.
                if (fHideAgentFrames && candidateInfo.ClassName.StartsWith("com.melsabex"))
                {
                    if (!candidateInfo.ClassName.Contains("PreAgentShim"))
                        continue;
                }

                string mark = "  ";
                // "* " marks an entry-assembly frame, "x " a frame whose parent is one (only when
                // compressed, since verboseIds fills only then), and "t " a traced method.
                if (candidateInfo.Module == entryModuleName) { mark = "* "; }
                else if (verboseIds.Contains(sampledFrame.parentId)) { mark = "x "; }// parent of a frame with more detail
                else if (PreAgentShim.isTraced(candidateInfo.GetMethodBase())) { mark = "t "; } // traced method

                // The percentage uses float division, so 45 of 800 samples prints as 5.625%.
                fLogger.debug("  "
                    + mark + sampledFrame.functionId + " " + candidateInfo.ClassName + "::" + candidateInfo.Name 
                    + " [" + sampledFrame.stackDepth + "] <= " + sampledFrame.parentId 
                    + " (" +  (((float)sampledFrame.count / verboseSampleCount)  * 100d).ToString("F3") + "%)");
            }

            if (compressedFrames > 0)
            {
                fLogger.debug("\tRemoved " + compressedFrames + " frames");
            }
        }

        /// <summary>
        /// Stitch a thread stack from sampled frames
        /// </summary>
        /// <param name="threadData"></param>
        /// <param name="samples"></param>
        private void extractAndSendThreadSnapshot(ThreadData threadData, List<TraceProfileSession.TraceProfileFrame> samples)
        {
            // Looked up again for each snapshot; only frames whose Module equals this full name
            // count as application frames.
            AssemblyName entryAssemblyName = CoreCompat.EntryAssemblyName();
            string entryModuleName = entryAssemblyName.FullName;

            // A frame whose functionId is 0 stands for "not found". traceHead is replaced by the
            // first frame with a positive count.
            TraceProfileSession.TraceProfileFrame traceHead = new TraceProfileSession.TraceProfileFrame();
            int maxSampleCount = 0;

            TraceProfileSession.TraceProfileFrame appFrame = new TraceProfileSession.TraceProfileFrame();
            int appFrameCount = 0;

            // Keyed by "functionId@depth", so the same method at two depths stays two nodes of the
            // sampled call tree.
            Dictionary<string, TraceProfileSession.TraceProfileFrame> frameLookup = new Dictionary<string, TraceProfileSession.TraceProfileFrame>();
            // Groups frames under their parent's key, so a walk can go from any frame down to its
            // callees.
            Dictionary<string, List<TraceProfileSession.TraceProfileFrame>> childLookup = new Dictionary<string, List<TraceProfileSession.TraceProfileFrame>>();

            foreach (TraceProfileSession.TraceProfileFrame sampledFrame in samples)
            {
                frameLookup[GetKey(sampledFrame)] = sampledFrame;
                string parentKey = GetParentKey(sampledFrame);

                List<TraceProfileSession.TraceProfileFrame> childList = null;
                if (!childLookup.TryGetValue(parentKey, out childList))
                {
                    childList = new List<TraceProfileSession.TraceProfileFrame>();
                    childLookup[parentKey] = childList;
                }

                childList.Add(sampledFrame);

                // Strictly greater, so among equal counts the first frame in sample order wins.
                if (sampledFrame.count > maxSampleCount)
                {
                    // Remember the deepest, most relevant frame sampled
                    traceHead = sampledFrame;
                    maxSampleCount = sampledFrame.count;
                }

                //
                // Remember the deepsest, most relevant (and sampled) frame in a method from the entry assembly
                //
                TraceProfiler.SampledMethodInfo candidateInfo = TraceProfiler.GetSampledMethodInfo(sampledFrame.functionId);

                // The same rule, limited to entry-assembly methods, finds the hottest application
                // frame.
                if (sampledFrame.count > appFrameCount && candidateInfo.Module == entryModuleName)
                {
                    appFrame = sampledFrame;
                    appFrameCount = sampledFrame.count;
                }
            }
            

            //
            // Republish thread snapshot (Scary!)
            //
            List<SampledStackFrame> loggedStackTrace = null;

            //
            // Prefer the most frequently sampled method from this module's code over a potentially unknown (and not in cache aka native) callee frame
            //

            if (appFrame.functionId != 0)
            {
                loggedStackTrace = extrackStackWithFrame(threadData, appFrame, frameLookup, childLookup);
                sendThreadSnapshot(threadData, loggedStackTrace.ToArray());
            }
            else
            {
                loggedStackTrace = extrackStackWithFrame(threadData, traceHead, frameLookup, childLookup);
                sendThreadSnapshot(threadData, loggedStackTrace.ToArray());
            }
        }

        /// <summary>
        /// Extract a stack-trace looking array from a sampled frame
        /// </summary>
        /// <param name="keyFrame"></param>
        /// <param name="frameLookup"></param>
        /// <param name="childLookup"></param>
        /// <returns></returns>
        private List<SampledStackFrame> extrackStackWithFrame(ThreadData threadData, TraceProfileSession.TraceProfileFrame keyFrame, Dictionary<string, TraceProfileSession.TraceProfileFrame> frameLookup, Dictionary<string, List<TraceProfileSession.TraceProfileFrame>> childLookup)
        {
            // Built in stack-trace order: deepest callee first, then the key frame, then its
            // callers up to the root.
            List<SampledStackFrame> loggedStackTrace = new List<SampledStackFrame>();

            //
            // Syntesize the highest probability child's path from the highest relevance method
            //
            string keyFrameKey = GetKey(keyFrame);

            List<TraceProfileSession.TraceProfileFrame> childrenInCache = null;

            // Goes down from the key frame, at each level taking the child with the highest count,
            // until a frame has no sampled children.
            while (childLookup.TryGetValue(keyFrameKey, out childrenInCache))
            {
                TraceProfileSession.TraceProfileFrame bestChild = new TraceProfileSession.TraceProfileFrame();
                foreach (TraceProfileSession.TraceProfileFrame childInCache in childrenInCache)
                {
                    // A child replaces the current best only with a strictly higher count, so on
                    // ties the first child in list order is kept.
                    if (bestChild.functionId == 0 || bestChild.count < childInCache.count) { bestChild = childInCache; }
                }

                // Inserted at the front, so each deeper callee ends up before its caller.
                loggedStackTrace.Insert(0, new SampledStackFrame(bestChild));

                // Built like GetKey, so the next lookup finds this child's own children.
                keyFrameKey = bestChild.functionId + "@" + bestChild.stackDepth;
            }

            //
            // Log stack trace for debugging purposes
            //

            bool keepGoing = true;
            // The key frame is added first and unconditionally, then callers through GetParentKey.
            // The loop stops at the first parent key not in frameLookup, normally at the root.
            TraceProfileSession.TraceProfileFrame sampledFrame = keyFrame;
            do
            {
                loggedStackTrace.Add(new SampledStackFrame(sampledFrame));
                keepGoing = frameLookup.TryGetValue(GetParentKey(sampledFrame), out sampledFrame);
            }
            while (keepGoing);

            // On by default, this logs every frame of the synthesized stack, in the order it will
            // be sent.
            if (fLogReportedStacks)
            {
                fLogger.debug("Thread " + threadData.nativeId);
                foreach (SampledStackFrame stackFrame in loggedStackTrace)
                {
                    fLogger.debug("\t - " + stackFrame.GetMethod().DeclaringType.FullName + "::" + stackFrame.GetMethod().Name);
                }
            }
            return loggedStackTrace;
        }

        /// <summary>
        /// Helper method
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        private static string GetKey(TraceProfileSession.TraceProfileFrame frame)
        {
            // Example: functionId 7 at depth 3 gives "7@3". Pairing id with depth keeps recursive
            // calls distinct.
            return frame.functionId + "@" + frame.stackDepth;
        }

        /// <summary>
        /// Helper method
        /// </summary>
        /// <param name="frame"></param>
        /// <returns></returns>
        private static string GetParentKey(TraceProfileSession.TraceProfileFrame frame)
        {
            // Points at the parent's own key: a frame with parentId 5 at depth 3 looks up "5@2".
            return frame.parentId + "@" + (frame.stackDepth - 1);
        }

        private void sendThreadSnapshot(ThreadData threadData, SampledStackFrame[] stackTrace)
        {
            // Every snapshot uses the same component name; the same name is written as fComponent
            // in the JSON form.
            string threadName = "Frontends";

            //
            // Build a fake TransactionComponent
            //
            long elapsedStart = 0;
            // A zero-length component at elapsed time 0 only carries the parameters set below.
            TransactionComponentData transactionComponent = TransactionComponentData.createMilliSecTransactionComponentData(threadName, elapsedStart, 0);

            if (fLegacyMode)
            {
                transactionComponent.setParameterValue("Trace Type", "ErrorSnapshot");

                // Legacy mode joins the frames with "<br>", deepest first, into one parameter
                // string.
                StringBuilder threadStackString = new StringBuilder();
                foreach (SampledStackFrame stackFrame in stackTrace)
                {
                    threadStackString.Append(stackFrame.GetMethod().DeclaringType.FullName + "::" + stackFrame.GetMethod().Name);
                    threadStackString.Append("<br>");
                }

                transactionComponent.setParameterValue("Thread Id", threadData.nativeId.ToString());

                transactionComponent.setParameterValue("Thread Stack", threadStackString.ToString());
                transactionComponent.setParameterValue("Thread Stack Length", stackTrace.Length.ToString());
                transactionComponent.setParameterValue("Thread State", threadData.processThread.ThreadState.ToString());
            }
            else
            {
                // The non-legacy form puts the whole stack into one JSON "Thread Info" parameter.
                transactionComponent.setParameterValue("Trace Type", "X");

                string threadStackJson = getThreadSnapshotJson(threadData, stackTrace);

                transactionComponent.setParameterValue("Thread Info", threadStackJson);

                if (fLogger.isTraceEnabled())
                { fLogger.trace(threadStackJson); }
            }
            // Both forms are queued the same way; only the parameters differ.
            fAgent.IAgent_queueEvent(transactionComponent);
        }

        /// <summary>
        /// Make a thread dump in APM JSON format
        /// </summary>
        /// <param name="threadData"></param>
        /// <param name="stackTrace"></param>
        /// <returns></returns>
        private string getThreadSnapshotJson(ThreadData threadData, SampledStackFrame[] stackTrace)
        {
            com.melsabex.util.JsonUtil json = new com.melsabex.util.JsonUtil();

            // JsonObject/JsonArray calls open scopes that JsonEnd closes, so every opening call
            // below has a matching JsonEnd in the same order.
            json.JsonObject();
            {
                json.Json("fThreadID", threadData.nativeId);
                // Fixed values: the stack comes from sampling, so no lock owner, native or
                // suspended state is known.
                json.Json("fLockOwnerID", -1);
                json.Json("fInNative", false);
                json.Json("fSuspended", false);
                json.Json("fThreadState", threadData.processThread.ThreadState.ToString());

                json.JsonArray("fStackTrace");
                {
                    foreach (SampledStackFrame stackFrame in stackTrace)
                    {
                        json.JsonObject();

                        // Uses the short type name, unlike the full names used in logs and PBD
                        // entries.
                        json.Json("declaringClass", stackFrame.GetMethod().DeclaringType.Name);
                        json.Json("methodName", stackFrame.GetMethod().Name);
                        // The file name key is written only when the frame reports one; the line
                        // number is always written.
                        if (stackFrame.GetFileName() != null)
                        {
                            json.Json("fileName", stackFrame.GetFileName());
                        }
                        json.Json("lineNumber", stackFrame.GetFileLineNumber());

                        json.JsonEnd(); // stackFrame
                    }
                }
                json.JsonEnd(); // fStackTrace

                json.Json("fIsDeadlocked", false);
                json.Json("fComponent", "Frontends");

                // don't include sequence data, to save space
            }
            json.JsonEnd(); // root object

            return json.ToString();
        }

        #endregion
        #region Configuration file IO

        /// <summary>
        /// Used during mutex open/creation
        /// </summary>
        private string PBDMutexName
        {
            // Named mutexes cannot contain path separators, so they are replaced:
            // "hotdeploy/auto-discovery.pbd" gives "APM_hotdeploy_auto-discovery.pbd". The raw
            // configured path is used, not the resolved one.
            get { return "APM_" + fDiscoveryPbdPath.Replace("\\\\", "_").Replace("\\", "_").Replace("/", "_").Replace(":", "_"); }
        }

        /// <summary>
        /// Return true if a each new frontend result has been sucessfully emitted to disk
        /// </summary>
        /// <param name="match"></param>
        /// <returns></returns>
        private bool EmitNewFrontendPBD(SampledFrameMatcher.MatchResult match, out bool alreadyPresisted)
        {
            SampledFrame sampled = match.Frame;
            bool madeChange = false;
            Mutex mutex = GetMutex();
            bool needRetry = false;
            alreadyPresisted = false;

            // Waits up to 3 seconds for the other processes sharing the file. On timeout or with
            // no mutex nothing is read or written, and the method returns false.
            if ((null != mutex) && mutex.WaitOne(3000)) // three second timeout
            {
                try
                {
                    string fullPbdPath = GetFullPbdPath();
                    string uniqueFlagValue = match.Properties["Flag"];
                    // Example: a method in "Shop.Web.Controllers" with Flag "Frontend" gets flag
                    // "Shop_Frontend". A namespace with no dot is used whole.
                    string methodPackageName = match.Frame.Method.DeclaringType.Namespace;
                    int firstPeriodPos = methodPackageName.IndexOf(".");
                    if (firstPeriodPos > 0)
                    {
                        // first package element is probably the company name 
                        // if (everyone is correct on naming conventions ...)
                        methodPackageName = methodPackageName.Substring(0,firstPeriodPos);
                    }

                    // make the unique flag include the company name
                    uniqueFlagValue = methodPackageName + "_" + uniqueFlagValue;

                    var flagSetCounts= new Dictionary<string,int>();

                    // One read pass answers two questions: is this class and method already
                    // present, and how many SetFlag lines already exist for this flag.
                    if (File.Exists(fullPbdPath))
                    {
                        bool identify = false;
                        bool accumulate = false;
                        using (StreamReader sr = new StreamReader(new FileStream(fullPbdPath, FileMode.Open)))
                        {
                            string line = null;
                            while ((line = sr.ReadLine()) != null)
                            {
                                // The trailing space stops "Shop.Cart" from matching
                                // "Shop.CartItem".
                                if (line.StartsWith("IdentifyClassAs: " + sampled.Method.DeclaringType.FullName + " "))
                                {
                                    identify = true;
                                }
                                // Checked only after the class line has been seen, and the method
                                // name must be set off by spaces, as in the lines this method
                                // writes.
                                if (identify && line.StartsWith("TraceOneMethodWithParametersIfFlagged: ") && line.Contains(" "+ sampled.Method.Name +" "))
                                {
                                    accumulate = true;
                                }
                                // A prefix match, so with unique flags "SetFlag: Shop_Frontend_0",
                                // "_1" and so on each add to the count for "Shop_Frontend".
                                if (line.StartsWith("SetFlag: " + uniqueFlagValue))
                                {
                                    if (!flagSetCounts.ContainsKey(uniqueFlagValue)) { flagSetCounts[uniqueFlagValue] = 0; }
                                    flagSetCounts[uniqueFlagValue]++;
                                }
                            }

                            // Both flags are file-wide, not tied to one entry block, so the class
                            // and the method line may come from different entries.
                            alreadyPresisted = identify & accumulate;
                        }
                    }
                    else
                    {
                        //
                        // Make sure the folder exists
                        //

                        string containingFolder = Path.GetDirectoryName(fullPbdPath);
                        // With no file yet, only the folder is created here; the file itself is
                        // created by the append below.
                        if (!Directory.Exists(containingFolder))
                        {
                            try
                            {
                                Directory.CreateDirectory(containingFolder);
                            }
                            catch
                            {
                                // The static field limits the warning to once per folder. The
                                // later write then fails and the match is retried.
                                if (containingFolder != sReportMkdirOnce)
                                {
                                    sReportMkdirOnce = containingFolder;
                                    fLogger.warn("Failed to create directory for " + fullPbdPath);
                                }
                            }
                        }
                    }

                    int matchCount = 0;

                    // Example: with unique flags and a clamp of 3, SetFlag lines "_0", "_1" and
                    // "_2" give a count of 3 and no further entries for that flag are written.
                    if (flagSetCounts.TryGetValue(uniqueFlagValue, out matchCount) && (matchCount == fMatcherClamp))
                    {
                        // Marking it persisted makes the caller treat it as handled, so a clamped
                        // match is neither retried nor logged as new.
                        alreadyPresisted = true;
                        needRetry = true; // metric has clamped!
                        if (fLogger.isDebugEnabled())
                        {
                            // The static dictionary makes the message appear once per flag for
                            // each clamp value, even across many ticks.
                            if (!sReportedClamp.ContainsKey(uniqueFlagValue) || sReportedClamp[uniqueFlagValue] != fMatcherClamp)
                            {
                                fLogger.debug("Flag " + uniqueFlagValue + " reached clamp of " + fMatcherClamp);
                                sReportedClamp[uniqueFlagValue] = fMatcherClamp;
                            }
                        }
                    }
                    else if (!alreadyPresisted)
                    {

                        string flagValue = uniqueFlagValue;
                        if (fUniqueFlags)
                        {
                            // The suffix is the current SetFlag count, so flags are numbered 0, 1,
                            // 2 in the order they are written.
                            flagValue = flagValue + "_" + matchCount;
                        }

                        string profilingDepth = match.Properties["Tracer"];
                        // A MetricPath property from the matcher takes precedence over the
                        // configured prefix and path.
                        string metricsPath = match.Properties.Get("MetricPath", FullMetricPath);

                        try
                        {
                            // Append mode creates the file if it is missing. The mutex held above
                            // keeps writes from several processes from interleaving.
                            using (StreamWriter sw = new StreamWriter(new FileStream(fullPbdPath, FileMode.Append)))
                            {
                                sw.Write('\n');  // start with a space for safety

                                // A flag header is written for a new flag, or every time with
                                // unique flags, so each flag in the file has exactly one SetFlag
                                // block per suffix.
                                if (fUniqueFlags || !flagSetCounts.ContainsKey(uniqueFlagValue))
                                { 
                                    // new flag
                                    sw.WriteLine("######");
                                    sw.WriteLine("### " + flagValue);
                                    sw.WriteLine("SetFlag: " + flagValue);
                                    // Only an "Enable" property equal to "true" (case-insensitive)
                                    // activates the flag; otherwise the TurnOn line is written
                                    // commented out.
                                    if (match.Properties.Get("Enable", "false").ToLower() == "true")
                                    {
                                        sw.WriteLine("TurnOn: " + flagValue);
                                    }
                                    else
                                    {
                                        sw.WriteLine("#TurnOn: " + flagValue);
                                    }
                                    sw.Write('\n');
                                }

                                // new entry point
                                sw.WriteLine("######");
                                sw.WriteLine("# " + sampled.Method.DeclaringType.FullName + "::" + sampled.Method.Name);
                                // Every match property is echoed as a comment line, including
                                // repeated values through GetAll.
                                foreach (string comment in match.Properties.Keys)
                                {
                                    List<string> values = match.Properties.GetAll(comment);
                                    foreach (string value in values)
                                    {
                                        sw.WriteLine("#   " + comment + ": " + value);
                                    }
                                }
                                // Writes the "IdentifyClassAs: <class> " and " <method> " text
                                // that the scan above looks for when deciding whether an entry is
                                // already present.
                                sw.WriteLine("IdentifyClassAs: " + sampled.Method.DeclaringType.FullName + " " + flagValue);
                                sw.WriteLine("TraceOneMethodWithParametersIfFlagged: " + flagValue + " " + sampled.Method.Name +" "+ profilingDepth + " \"" + metricsPath + "\"");

                                // Optional line 1 -- load a second, "correlation" tracer:
                                if (!profilingDepth.Contains("Frontend"))
                                {
                                    sw.WriteLine("TraceOneMethodWithParametersIfFlagged: " + flagValue + " " + sampled.Method.Name + " AsyncCorrelationTracer \"Not used\"");
                                }
                                // Every entry also gets a TraceProfileTracer line under the fixed
                                // "DeepTracing" flag, not under the entry's own flag.
                                sw.WriteLine("TraceOneMethodWithParametersIfFlagged: DeepTracing " + sampled.Method.Name + " TraceProfileTracer \"Not used\"");
                            }

                            // Set only after the writer has been disposed without an exception, so
                            // a failed write leaves the match for a retry.
                            madeChange = true;
                        }
                        catch (Exception e)
                        {
                            fLogger.error("Failed to update "+ fullPbdPath +" ("+ e.Message +")", e);
                        }
                    }
                }
                finally
                {
                    // Released on every path through the try, including exceptions from the read
                    // or write.
                    mutex.ReleaseMutex();
                }
            }

            return (alreadyPresisted || madeChange || needRetry);
        }

        //
        // Static state that only applies to this process instance
        //
        private static Dictionary<string, int> sReportedClamp = new Dictionary<string, int>();
        /// <summary>
        /// Holds the last folder that could not be created, so repeated failures for the same
        /// folder are warned about once.
        /// </summary>
        private static string sReportMkdirOnce = null;

        private string GetFullPbdPath()
        {
            // Calculate the fully qualified destination path
            string destinationValue = fDiscoveryPbdPath;
            // Relative paths are joined to the configuration file's folder, the same folder
            // discovery.yaml is read from. Absolute paths are used as they are.
            if (!System.IO.Path.IsPathRooted(destinationValue)) { destinationValue = Path.GetDirectoryName(fAgent.IAgent_getConfigurationResource().IResource_getLocation()) + Path.DirectorySeparatorChar + fDiscoveryPbdPath; } //relative path to the config file, apply it
            return destinationValue;
        }

        private string FullMetricPath
        {
            get
            {
                // Only "{appname}" is replaced, anywhere in the joined string; other braces pass
                // through unchanged.
                return (fMetricPrefix + "|" + fMetricPath).Replace("{appname}", this.fAgent.IAgent_getName());
            }
        }

        private int CompareThreads(ProcessThread a, ProcessThread b)
        {
            Int64 diff = 0;
            try
            {
                // Called from Array.Sort outside the map lock. When both threads have data they
                // are ordered by CPU used since the last tick, highest first.
                if (fThreadDataMap.ContainsKey(a.Id) && fThreadDataMap.ContainsKey(b.Id))
                {
                    ThreadData data1 = fThreadDataMap[a.Id];
                    ThreadData data2 = fThreadDataMap[b.Id];
                    diff = (Int64)(data2.elapsedCpuTime.TotalMilliseconds - data1.elapsedCpuTime.TotalMilliseconds);
                }
                else
                {
                    // If either thread is not in the map, the comparison falls back to total CPU
                    // over the thread's lifetime, still highest first.
                    diff = (Int64)(b.TotalProcessorTime.TotalMilliseconds - a.TotalProcessorTime.TotalMilliseconds);
                }
            }
            catch (Exception) { }
            // An exception reading either thread leaves diff at 0, so that pair compares as equal.
            return (int)diff;
        }

        #endregion
        #region Control Profiling (start/stop)

        void ITransactionTraceFilterChangeListener.sessionFilterAdd(ITransactionTraceFilter filter)
        {
            // Filter-driven sampling starts only while the heartbeat is registered and sampling is
            // not already running, so the interval is pushed once per start.
            if (this.FeatureEnabled && !fSamplingEnabled && isCollectStackFilter(filter))
            {
                TraceProfiler.PushSamplingInterval(fSamplingInterval);
                fSamplingEnabled = true;
                // Uses the same integer division as the CPU-trigger message: an interval of 10 ms
                // reports 100 samples/second.
                fLogger.info("Started call stack tracing at " + (1000 / fSamplingInterval) + " samples/second");
            }
        }

        /// <summary>
        /// Caps a session at about 8 seconds of samples: 8000 / 10 = 800, or 8000 / 3 = 2666 at the
        /// minimum interval.
        /// </summary>
        private int MaxSamples { get { return 8000 / (int)fSamplingInterval; } }

        void ITransactionTraceFilterChangeListener.sessionFilterRemove(ITransactionTraceFilter filter)
        {
            // Removing a stack-collecting filter stops sampling, even if a CPU-triggered session
            // is running.
            if (isCollectStackFilter(filter))
            {
                StopSampling();
            }
        }

        void ITransactionTraceFilterChangeListener.sessionFilterReset()
        {
            // A reset clears all filters, so any running sampling is stopped whatever started it.
            if (fSamplingEnabled)
            {
                StopSampling();
            }
        }

        private void StopSampling(string reason = null)
        {
            // The flag makes repeated calls harmless: the interval is popped only once per start.
            if (fSamplingEnabled)
            {
                fSamplingEnabled = false;
                fLogger.info("Stopped call stack tracing." + (reason != null ? " " + reason : ""));
                // Sessions are closed before the interval is popped, so no session is left open
                // when sampling ends.
                CloseAllOpenSessions();
                TraceProfiler.PopSamplingInterval();
            }
        }

        private bool isCollectStackFilter(ITransactionTraceFilter filter)
        {
            // Filter lists are searched recursively, so a stack filter nested at any depth counts.
            AFilterListTransactionTraceFilter filterList = filter as AFilterListTransactionTraceFilter;
            if (filterList != null)
            {
                foreach (ITransactionTraceFilter query in filterList.getContainedTransactionFilters())
                {
                    if (isCollectStackFilter(query))
                    {
                        return true;
                    }
                }
            }
            else
            {
                ParameterValueTransactionTraceFilter valuefilter = filter as ParameterValueTransactionTraceFilter;
                // Only a parameter-value filter on the "httpsession.attribute.stack" parameter
                // switches sampling on or off.
                if (valuefilter != null && valuefilter.getParameterName() == "httpsession.attribute.stack")
                {
                    return true;
                }
            }
            return false;
        }

        private void CloseAllOpenSessions()
        {
            // Takes the same lock as the sampling tick, so sessions are not closed while a tick is
            // reading them.
            lock (fThreadDataMap)
            {
                foreach (var pair in fThreadDataMap)
                {
                    TraceProfileSession session = pair.Value.profileSession;
                    if (session != null)
                    {
                        session.CloseSession();
                        // Clearing the reference makes the next tick open a fresh session for the
                        // thread instead of reading a closed one.
                        pair.Value.profileSession = null;
                    }
                }
            }
        }

        #endregion
        #region HotProperty boilerplate

        /// <summary>
        /// Returns the circonscribed logger for property updates
        /// </summary>
        private com.melsabex.util.feedback.IModuleFeedbackChannel PropertyLogger
        {
            get
            {
                // Property changes are logged only when debug logging is on; otherwise HotUtil
                // gets no logger.
                if (!fLogger.isDebugEnabled())
                {
                    return null;
                }

                return fLogger;
            }
        }

        private ConfigurationProperty defineHotProperty(BooleanConfigurationProperty.Setter setter, string key, bool defaultValue, string description = "")
        {
            BooleanConfigurationProperty configurationProperty = new BooleanConfigurationProperty(key, new BooleanGlue(defaultValue), description, PropertyLogger, fModule, fAgent.IAgent_getStringLocalizer());
            configurationProperty.Set = setter;
            return configurationProperty;
        }

        private ConfigurationProperty defineHotProperty(IntegerConfigurationProperty.Setter setter, string key, int defaultValue, string description = "")
        {
            IntegerConfigurationProperty configurationProperty = new IntegerConfigurationProperty(key, new IntegerGlue(defaultValue), description, PropertyLogger, fModule, fAgent.IAgent_getStringLocalizer());
            configurationProperty.Set = setter;
            return configurationProperty;
        }


        private ConfigurationProperty defineHotProperty(ConfigurationProperty.StringSetter setter, string key, string defaultValue, string description = "")
        {
            ConfigurationProperty configurationProperty = new ConfigurationProperty(key, defaultValue, description, PropertyLogger, fModule, fAgent.IAgent_getStringLocalizer());
            configurationProperty.SetString = setter;
            return configurationProperty;
        }

        #endregion

        #region Nesting classes

        /// <summary>
        /// Records info about thread level activity
        /// </summary>
        class ThreadData
        {
            /// <summary>
            /// Kept so that sendThreadSnapshot can report the thread's state when it builds a
            /// snapshot.
            /// </summary>
            public ProcessThread processThread;
            /// <summary>
            /// The heartbeat time when the thread was last seen in the process list. Any entry with
            /// an older value is removed as ended.
            /// </summary>
            public long touchTime = 0;
            public TimeSpan lastCpuTime = TimeSpan.Zero;
            /// <summary>
            /// CPU time used since the previous tick. CompareThreads sorts on it, and the debug log
            /// prints it.
            /// </summary>
            public TimeSpan elapsedCpuTime = TimeSpan.Zero;
            public TimeSpan lastUserCpuTime = TimeSpan.Zero;
            /// <summary>
            /// User-mode CPU since the previous tick. Zero suppresses snapshots and is part of the
            /// idle-thread test.
            /// </summary>
            public TimeSpan elapsedUserCpuTime = TimeSpan.Zero;
            /// <summary>
            /// The operating-system thread id: it is the map key, and it is also reported as the
            /// thread id in snapshots.
            /// </summary>
            public int nativeId;
            /// <summary>
            /// Null between ticks for agent threads, and after CloseAllOpenSessions. Otherwise one
            /// open session per sampled thread.
            /// </summary>
            public TraceProfileSession profileSession;
            /// <summary>
            /// Set once during the frame scan and never cleared, so an agent thread stays excluded
            /// for the life of its entry.
            /// </summary>
            public Boolean isAgentThread;
        }

        /// <summary>
        /// A stack frame built from a sampled frame
        /// </summary>
        private class SampledStackFrame : StackFrame
        {
            /// <summary>
            /// Resolved once in the constructor from the sampled function id; every name shown in
            /// logs, PBD-free snapshots and JSON comes from it.
            /// </summary>
            private MethodBase fMethodBase;
            private string fFileName;
            private int fColumn;
            private int fLineNumber;

            public TraceProfileSession.TraceProfileFrame SampledFrame { get; private set; }

            /// <summary>
            /// Keeps the raw sampled frame alongside the resolved method.
            /// </summary>
            public SampledStackFrame(TraceProfileSession.TraceProfileFrame sampledFrame)
            {
                this.SampledFrame = sampledFrame;
                TraceProfiler.SampledMethodInfo stackFrame = TraceProfiler.GetSampledMethodInfo(sampledFrame.functionId);
                fMethodBase = stackFrame.GetMethodBase();
            }

            public virtual int GetFileColumnNumber()
            {
                return fColumn;
            }

            public virtual int GetFileLineNumber()
            {
                return fLineNumber;
            }

            public virtual string GetFileName()
            {
                return fFileName;
            }

            public virtual int GetILOffset()
            {
                return 0;
            }

            public virtual MethodBase GetMethod()
            {
                return fMethodBase;
            }

            public virtual int GetNativeOffset()
            {
                return 0;
            }
        }

        #endregion
    }
}
