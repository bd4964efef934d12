/*
 * Builds and wires the pieces an agent needs before any server connection, then serves most IAgent
 * calls by handing them to those pieces. The constructor runs in a fixed order, because later
 * steps use earlier results: the localizer, then the profile and its resource, then the
 * heartbeats, then configuration and logging, then the queue, the factories and the
 * administrators. Profile changes come back through onChange on the configuration heartbeat, and
 * hot properties are updated before the registered listeners. Listener lists are copied under
 * their own lock and called outside it. Subclasses supply the agent's name, its server connection
 * and how a transaction is queued.
 */
using System;
using System.Threading;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.security;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.blamestackfeature;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.agent.dns;
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.introscope.agent.environment;
using com.melsabex.introscope.agent.event_Renamed;
using com.melsabex.introscope.agent.@extension;
using com.melsabex.introscope.agent.recording;
using com.melsabex.introscope.agent.service;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.introscope.install;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.util.finder;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;
using com.melsabex.util.properties.hot;
using com.melsabex.util.resource;
using com.melsabex.util.task;
using com.melsabex.util.text;
using com.melsabex.util.thread;
using Module = com.melsabex.util.feedback.Module;

namespace com.melsabex.introscope.agent
{
	/// <summary>
	/// What every agent does before it talks to a server. The constructor finds the profile (the
	/// file named by the com.melsabex.introscope.agentProfile environment variable or system
	/// property, then IntroscopeAgent.profile in the working folder, then the embedded resource,
	/// then the built-in defaults), starts the heartbeats, the thread factory and the shared
	/// queue, configures logging from the profile, watches the profile for changes, loads the
	/// extensions and builds the administrators the tracers use. Subclasses add behaviour through
	/// the protected template methods.
	/// </summary>
	public abstract class ACommonAgent : IAgent, IMetricShutoffService, IDataAccumulatorTracker, IConfigurationListener, ITransactionTraceListener
	{
		/// <summary>
		/// Registered as a boolean hot property at construction, with false as its default.
		/// </summary>
		public const string kAgentBlameConfigurationOldKey = "introscope.agent.configuration.old";

		/// <summary>The log4net file of the agent's log file appender.</summary>
		public const string kAgentLogFileKey = "log4j.appender.logfile.File";

		/// <summary>
		/// Static, so every agent instance tags its log messages with the same module, and
		/// IAgent_getModule returns it.
		/// </summary>
		protected internal static readonly Module sModule = new Module("Agent");

		/// <summary>"true": the blame stacks and the transaction structure work the old way (hot).</summary>
		public ConfigurationProperty fAgentBlameConfigurationOldProperty;

		private AApplicationFeedbackChannel fFeedback;
		private string fMainClassName;
		private IStringLocalizer fLocalizer;
		private IndexedProperties fProperties;
		private IResource fProfileResource;
		private IThreadFactory fThreadFactory;
		private IntervalHeartbeat fCommonHeartbeat;
		private IntervalHeartbeat fConfigHeartbeat;
		private IntervalHeartbeat fThreadMonitorHeartbeat;
		private AsynchExecutionQueue fSharedAsyncQueue;
		private ConfigurationManager fConfigurationManager;
		private ConfigurationWatcher fConfigurationWatcher;
		/// <summary>
		/// Guarded by locking the list itself; onChange takes a copy before calling anyone.
		/// </summary>
		private ListGlue fConfigurationListeners = new ArrayListGlue();
		private IConcurrentMapFactory fConcurrentMapFactory;
		private IConcurrentLinkedQueueFactory fConcurrentLinkedQueueFactory;
		/// <summary>
		/// Made by a field initializer, so it exists before the constructor body runs.
		/// </summary>
		private IAtomicNumberFactory fAtomicNumberFactory = new AtomicNumberFactory();
		private EnvironmentAdministrator fEnvironmentAdministrator;
		private MetricRecordingAdministrator fMetricRecordingAdministrator;
		private DataAccumulatorFactory fDataAccumulatorFactory;
		private ExtensionAdministrator fExtensionAdministrator;
		private ComponentTracer fComponentTracer;
		private TransactionTraceController fTransactionTraceController;
		private ExtensionsTraceController fExtensionsTraceController;
		private ServiceAdministrator fServiceAdministrator;
		private EventAdministrator fEventAdministrator;
		private TracerAdministrator fTracerAdministrator;
		private TransformerAdministrator fTransformerAdministrator;
		private IDnsService fDnsService;
		/// <summary>
		/// Keeps the platform helpers registered through addCrossProcessDataHelper.
		/// </summary>
		private CrossProcessDataHelper fCrossProcessDataHelper = new CrossProcessDataHelper();
		private IAgentMetricCalculatorService fAgentCalculatorService;
		/// <summary>
		/// Guarded by locking the list itself; IAgent_queueEvent calls a copy.
		/// </summary>
		private ListGlue fEventListeners = new ArrayListGlue();
		/// <summary>
		/// Guarded by locking the list itself; postProcessTransactionTrace calls a copy.
		/// </summary>
		private ListGlue fTransactionTraceEventPostProcessors = new ArrayListGlue();
		/// <summary>
		/// Volatile, because it is set and read from different threads without a lock; this class
		/// only stores and returns it.
		/// </summary>
		private volatile bool fRetrievingValues;

		protected internal ACommonAgent(AApplicationFeedbackChannel feedback, string mainClassName, IExtensionLocatorPolicy policy)
		{
			fFeedback = feedback;
			fMainClassName = mainClassName;
			// Made first, because findProfile, findProfileResource and the heartbeats all use
			// fLocalizer.
			fLocalizer = new MultipleResourceBundleStringLocalizer(feedback, ClassGlue.getClassLoader(typeof(ACommonAgent)), StringLocalizerHandle.kStringBundles, false);

			// The properties and the resource come from two separate searches that try the same
			// sources in the same order.
			fProperties = findProfile();
			fProfileResource = findProfileResource();

			// The heartbeats and the shared queue all get their threads from this one factory.
			fThreadFactory = new DefaultThreadFactory(DefaultThreadFactory.kGenerateDaemonThreads);
			// Each heartbeat is started as soon as it is made. The common one later carries async
			// logging and the trace controllers; the configuration one carries the profile
			// watcher.
			fCommonHeartbeat = new IntervalHeartbeat("Agent Heartbeat", fThreadFactory, feedback, fLocalizer);
			fCommonHeartbeat.start();
			fConfigHeartbeat = new IntervalHeartbeat("Agent Configuration Heartbeat", fThreadFactory, feedback, fLocalizer);
			fConfigHeartbeat.start();
			fThreadMonitorHeartbeat = new IntervalHeartbeat("Agent Thread Monitor Heartbeat", fThreadFactory, feedback, fLocalizer);
			fThreadMonitorHeartbeat.start();

			// Hot properties added to this manager, like the one at 622, are refreshed from
			// onChange.
			fConfigurationManager = new ConfigurationManager(fProperties, feedback, fLocalizer);
			// Must exist before initializeLogging, because setAgentFeedbackConfiguration hands
			// this watcher to the feedback channel.
			fConfigurationWatcher = new ConfigurationWatcher(fConfigHeartbeat, fProfileResource, feedback);
			// Profile changes reach this agent's onChange, which passes them on to the manager and
			// then to the listeners.
			fConfigurationWatcher.addConfigurationListener(this);
			initializeLogging();

			fAgentBlameConfigurationOldProperty = new BooleanConfigurationProperty(kAgentBlameConfigurationOldKey, BooleanGlue.kFalse, feedback, sModule, fLocalizer);
			fConfigurationManager.add(fAgentBlameConfigurationOldProperty);

			// Shared by the metric recording administrator and any other users of
			// IAgent_getSharedAsyncQueue.
			fSharedAsyncQueue = new AsynchExecutionQueue("Agent Shared Async Queue", feedback, fLocalizer, fThreadFactory);
			// The concurrent map and queue factories are picked from the profile's properties.
			fConcurrentMapFactory = ConcurrentFactoryLoader.getConcurrentMapFactory(feedback, fProperties);
			fConcurrentLinkedQueueFactory = ConcurrentFactoryLoader.getConcurrentLinkedQueueFactory(feedback, fProperties);
			fEnvironmentAdministrator = new EnvironmentAdministrator(feedback, fLocalizer);
			fMetricRecordingAdministrator = new MetricRecordingAdministrator(this, fSharedAsyncQueue);
			fDataAccumulatorFactory = new DataAccumulatorFactory(this, feedback, fLocalizer);

			// Built with the locator policy the subclass passes in, before the tracers and
			// administrators that reach it through this agent.
			fExtensionAdministrator = new ExtensionAdministrator(this, policy);

			fComponentTracer = new ComponentTracer(this, BlameStackSnapshotPolicy.kFullBlame);
			// Blame is set up before the transaction trace controller is handed the tracer.
			fComponentTracer.initializeBlame();
			fTransactionTraceController = new TransactionTraceController(fConfigurationManager, sModule, this, this, fMetricRecordingAdministrator, fComponentTracer, fCommonHeartbeat, feedback, fLocalizer);
			// The controller reads its starting settings from the profile found above.
			fTransactionTraceController.loadConfiguration(fProperties);
			// the blame stacks of the controller's filters record the transaction traces
			fComponentTracer.addBlameStackAllocator(fTransactionTraceController.getBlameStackAllocator());
			fExtensionsTraceController = new ExtensionsTraceController(this, this, fMetricRecordingAdministrator, fComponentTracer, fCommonHeartbeat, feedback, fLocalizer);

			// The administrators are built last; each takes this agent and so can reach everything
			// made above.
			fServiceAdministrator = new ServiceAdministrator(this);
			fEventAdministrator = new EventAdministrator(this);
			fTracerAdministrator = new TracerAdministrator(this);
			fTransformerAdministrator = new TransformerAdministrator(this);
			// setAgent returns the DNS service, which is kept for IAgent_getDnsService.
			fDnsService = DnsServiceLoader.getInstance().setAgent(this);
		}

		// ------------------------------------------------------------------
		// profile

		/// <summary>
		/// The environment variable (or system property), the working folder, the embedded
		/// resource, in this order; the first profile found wins, none found gives the defaults.
		/// </summary>
		private IndexedProperties findProfile()
		{
			// The compound finder asks its finders in the order they are added, stopping at the
			// first profile found.
			CompoundIndexedPropertiesFinder finder = new CompoundIndexedPropertiesFinder();
			finder.addFinder(new SystemEnvironmentProfileFinder(fLocalizer, KIntroscopeConfigConstants.kAgentProfilePathKey));
			finder.addFinder(new WorkingDirectoryProfileFinder(fLocalizer, KIntroscopeConfigConstants.kDefaultAgentProfileFileName));
			finder.addFinder(new EmbeddedResourceProfileFinder(fLocalizer, KIntroscopeConfigConstants.kDefaultAgentProfileFileName, KIntroscopeConfigConstants.kAgentProfileResourceLocationKey));
			// Search messages go through a channel that wraps this agent's module feedback.
			IndexedProperties properties = finder.IIndexedPropertiesFinder_findProperties(new AgentProfileFeedbackChannel(getModuleFeedback()));
			// Null means no finder found a profile; a warning is logged and the built-in defaults
			// are used instead.
			if (properties == null)
			{
				getModuleFeedback().warn(sModule, fLocalizer.IStringLocalizer_getLocalizedString("Agent_Profile_Search_Falling_Back_On_Defaults_Message"));
				properties = new DefaultAgentIndexedProperties();
			}
			return properties;
		}

		/// <summary>
		/// Where the profile lives, to resolve the relative names it holds and to watch it. Without
		/// a profile file, the working folder's IntroscopeAgent.profile stands for it.
		/// </summary>
		private IResource findProfileResource()
		{
			// Tries the sources in the same order as findProfile, but returns a resource rather
			// than its properties.
			CompoundResourceFinder finder = new CompoundResourceFinder();
			finder.addResourceFinder(new FileResourceFinder(KIntroscopeConfigConstants.kAgentProfilePathKey, KIntroscopeConfigConstants.kDefaultAgentProfileFileName));
			finder.addResourceFinder(new MelsabexDirectoryResourceFinder(".", KIntroscopeConfigConstants.kDefaultAgentProfileFileName, KIntroscopeConfigConstants.kDefaultAgentProfileFileName));
			finder.addResourceFinder(new SystemResourceResourceFinder(KIntroscopeConfigConstants.kAgentProfileResourceLocationKey, KIntroscopeConfigConstants.kDefaultAgentProfileFileName));
			IResource resource = finder.IResourceFinder_findResource(new ProfileResourceFeedbackChannel(getModuleFeedback(), fLocalizer));
			// With no resource found, a file resource on the default profile path is used, so
			// fProfileResource is never null after construction.
			if (resource == null)
			{
				resource = new FileBasedResource(KIntroscopeConfigConstants.kDefaultAgentProfilePathKey);
			}
			return resource;
		}

		/// <summary>Resource search messages go to the agent log, failures as debug (the next finder may succeed).</summary>
		private sealed class ProfileResourceFeedbackChannel : IResourceFinderFeedback
		{
			/// <summary>
			/// Given at construction and never changed.
			/// </summary>
			private IModuleFeedbackChannel fFeedback;
			private IStringLocalizer fLocalizer;

			public ProfileResourceFeedbackChannel(IModuleFeedbackChannel feedback, IStringLocalizer localizer)
			{
				fFeedback = feedback;
				fLocalizer = localizer;
			}

			/// <summary>
			/// The finders use this localizer to build their messages.
			/// </summary>
			public IStringLocalizer IResourceFinderFeedback_getStringLocalizer()
			{
				return fLocalizer;
			}

			/// <summary>
			/// Status and success messages also go to debug, not only failures.
			/// </summary>
			public void IResourceFinderFeedback_feedbackStatus(string message)
			{
				fFeedback.debug(message);
			}

			public void IResourceFinderFeedback_feedbackSuccess(string message)
			{
				fFeedback.debug(message);
			}

			public void IResourceFinderFeedback_feedbackFailure(string message)
			{
				fFeedback.debug(message);
			}
		}

		// ------------------------------------------------------------------
		// logging

		/// <summary>
		/// Hands the profile's logging configuration to the feedback channel, then ends the start-up
		/// buffering: what was buffered is written, later messages go out through the heartbeat.
		/// </summary>
		private void initializeLogging()
		{
			// Read before the feedback configuration changes; logged only after buffering ends, so
			// it lands in the configured log.
			string logPath = doGetLogFilePath();
			setAgentFeedbackConfiguration();
			// The heartbeat is attached before buffering is turned off, so later messages have a
			// heartbeat to carry them.
			getAgentShimFeedback().addAsyncLoggingToHeartbeat(fCommonHeartbeat);
			getAgentShimFeedback().setShouldBuffer(false);
			// Logged only when the profile sets a log file.
			if (logPath != null)
			{
				getModuleFeedback().info(sModule, "Agent log configuration: " + logPath);
			}
			getModuleFeedback().info(sModule, "Agent profile: " + fProfileResource.IResource_getLocation());
		}

		/// <summary>The file of the profile's log file appender, resolved against the profile; null if none is set.</summary>
		protected internal virtual string doGetLogFilePath()
		{
			// Null when the profile has no such key.
			string logFile = fProperties.getProperty(kAgentLogFileKey);
			if (logFile == null)
			{
				return null;
			}
			// A relative file name is resolved against where the profile lives.
			return fProfileResource.IResource_getResourceReader().IResourceReader_getResourceLocation(logFile);
		}

		/// <summary>The profile configures the logging now and again each time it changes.</summary>
		protected internal virtual void setAgentFeedbackConfiguration()
		{
			// Both arguments must already be set, which is why the constructor calls
			// initializeLogging only after the watcher exists.
			getAgentShimFeedback().setConfiguration(getConfigurationWatcher(), getProfileResource());
		}

		// ------------------------------------------------------------------
		// start-up template

		/// <summary>Called by the shim once the agent (and any wrapper) exists.</summary>
		public virtual void postConstructionInitialize()
		{
			// Runs after construction, because the service plugins may need the finished agent and
			// any wrapper.
			doPostConstructionInitialize();
		}

		/// <summary>Starts the services the extensions bring.</summary>
		protected internal virtual void doPostConstructionInitialize()
		{
			// Passes this agent to the plugins it loads.
			fServiceAdministrator.loadServicePlugins(this);
		}

		/// <summary>The agent wrapper plugin of the extensions around this agent, or the agent itself.</summary>
		public virtual IAgent createAgentWrapper(IAgent agent)
		{
			// A loader is made for each call; the extensions it searches are those of
			// fExtensionAdministrator.
			return new AgentWrapperLoader(getModuleFeedback(), fLocalizer, fExtensionAdministrator).createAgentWrapper(agent);
		}

		// ------------------------------------------------------------------
		// accessors of the subclasses

		protected internal virtual IModuleFeedbackChannel getModuleFeedback()
		{
			return fFeedback;
		}

		protected internal virtual AsynchFeedbackChannel getAgentShimFeedback()
		{
			// The feedback channel passed to the constructor must be an AsynchFeedbackChannel;
			// otherwise this cast throws, and construction fails in initializeLogging.
			return (AsynchFeedbackChannel) fFeedback;
		}

		protected internal virtual IndexedProperties getProperties()
		{
			return fProperties;
		}

		protected internal virtual IResource getProfileResource()
		{
			return fProfileResource;
		}

		protected internal virtual ConfigurationWatcher getConfigurationWatcher()
		{
			return fConfigurationWatcher;
		}

		protected internal virtual ServiceAdministrator getServiceAdministrator()
		{
			return fServiceAdministrator;
		}

		protected internal virtual TransformerAdministrator getTransformerAdministrator()
		{
			return fTransformerAdministrator;
		}

		protected internal virtual string getMainClassName()
		{
			return fMainClassName;
		}

		// ------------------------------------------------------------------
		// configuration changes

		/// <summary>The profile changed: the hot properties and then the agent's listeners hear it.</summary>
		public virtual void onChange(IndexedProperties newProps)
		{
			// The manager goes first, so the hot properties already hold the new values when the
			// listeners run.
			fConfigurationManager.onChange(newProps);
			object[] listeners;
			// The copy lets listeners add or remove listeners while being notified, and keeps the
			// lock from being held during their calls.
			lock (fConfigurationListeners)
			{
				listeners = fConfigurationListeners.toArray();
			}
			for (int i = 0; i < listeners.Length; i++)
			{
				// An exception from one listener is logged at debug, and the remaining listeners
				// are still notified.
				try
				{
					((IConfigurationListener) listeners[i]).onChange(newProps);
				}
				catch (Exception e)
				{
					getModuleFeedback().debug(e);
				}
			}
		}

		public virtual void addConfigurationListener(IConfigurationListener listener)
		{
			lock (fConfigurationListeners)
			{
				// Duplicates are not checked, so a listener added twice is notified twice.
				fConfigurationListeners.add(listener);
			}
		}

		public virtual void removeConfigurationListener(IConfigurationListener listener)
		{
			lock (fConfigurationListeners)
			{
				// Takes the same lock as onChange's copy, so a removal never interleaves with
				// taking that copy.
				fConfigurationListeners.remove(listener);
			}
		}

		// ------------------------------------------------------------------
		// IMetricShutoffService, IDataAccumulatorTracker

		/// <summary>The server hears which metrics are shut off, once there is a connection.</summary>
		public abstract void setMetricShutoffState(AgentMetric metric, bool isShutoff);

		public virtual void IDataAccumulatorTracker_trackAccumulator(IDataAccumulator accumulator)
		{
			// The accumulator is tracked under its own metric, so untracking needs only the
			// metric.
			fMetricRecordingAdministrator.trackMetric(accumulator.IDataAccumulator_getMetric(), accumulator);
		}

		public virtual void IDataAccumulatorTracker_untrackAccumulator(IDataAccumulator accumulator)
		{
			fMetricRecordingAdministrator.untrackMetric(accumulator.IDataAccumulator_getMetric());
		}

		// ------------------------------------------------------------------
		// IAgent

		public virtual void IAgent_setRecordingEnabled(bool isEnabled)
		{
			// Enabling recording clears the global shut-off, and disabling sets it.
			fMetricRecordingAdministrator.setGlobalShutOff(!isEnabled);
		}

		public virtual EnvironmentAdministrator IAgent_getEnvironmentAdministrator()
		{
			return fEnvironmentAdministrator;
		}

		public virtual DataAccumulatorFactory IAgent_getDataAccumulatorFactory()
		{
			return fDataAccumulatorFactory;
		}

		public virtual IDnsService IAgent_getDnsService()
		{
			return fDnsService;
		}

		public virtual IConcurrentMapFactory IAgent_getConcurrentMapFactory()
		{
			return fConcurrentMapFactory;
		}

		public virtual IConcurrentLinkedQueueFactory IAgent_getConcurrentLinkedQueueFactory()
		{
			return fConcurrentLinkedQueueFactory;
		}

		public virtual ServiceAdministrator IAgent_getServiceAdministrator()
		{
			return fServiceAdministrator;
		}

		public virtual ExtensionAdministrator IAgent_getExtensionAdministrator()
		{
			return fExtensionAdministrator;
		}

		public virtual TracerAdministrator IAgent_getTracerAdministrator()
		{
			return fTracerAdministrator;
		}

		public virtual EventAdministrator IAgent_getEventAdministrator()
		{
			return fEventAdministrator;
		}

		public virtual TransformerAdministrator IAgent_getTransformerAdministrator()
		{
			return fTransformerAdministrator;
		}

		public virtual ConfigurationManager IAgent_getConfigurationManager()
		{
			return fConfigurationManager;
		}

		/// <summary>
		/// The same resource the watcher polls and logging is configured from.
		/// </summary>
		public virtual IResource IAgent_getConfigurationResource()
		{
			return fProfileResource;
		}

		public virtual TransactionTraceController IAgent_getTransactionTraceController()
		{
			return fTransactionTraceController;
		}

		public virtual ExtensionsTraceController IAgent_getExtensionsTraceController()
		{
			return fExtensionsTraceController;
		}

		public virtual Module IAgent_getModule()
		{
			return sModule;
		}

		public virtual IModuleFeedbackChannel IAgent_getModuleFeedback()
		{
			// Returns the field directly, so an override of getModuleFeedback does not change what
			// this returns.
			return fFeedback;
		}

		public virtual IStringLocalizer IAgent_getStringLocalizer()
		{
			return fLocalizer;
		}

		public virtual IndexedProperties IAgent_getIndexedProperties()
		{
			return fProperties;
		}

		public virtual IntervalHeartbeat IAgent_getCommonHeartbeat()
		{
			return fCommonHeartbeat;
		}

		public virtual IntervalHeartbeat IAgent_getConfigHeartbeat()
		{
			return fConfigHeartbeat;
		}

		public virtual IntervalHeartbeat IAgent_getThreadMonitorHeartbeat()
		{
			return fThreadMonitorHeartbeat;
		}

		public virtual IExecutionQueue IAgent_getSharedAsyncQueue()
		{
			return fSharedAsyncQueue;
		}

		public virtual IThreadFactory IAgent_getAgentThreadFactory()
		{
			return fThreadFactory;
		}

		public virtual ComponentTracer IAgent_getComponentTracer()
		{
			return fComponentTracer;
		}

		public virtual MetricRecordingAdministrator IAgent_getMetricRecordingAdministrator()
		{
			return fMetricRecordingAdministrator;
		}

		public virtual IMethodTracer IAgent_loadTracer(int probeHashCode, string probeClassName, string probeMethodName, string probeMethodDescriptor, object tracedObject, string tracerEncoding)
		{
			// Both loadTracer forms go straight to the tracer administrator; the second also
			// passes a wall clock delegate.
			return fTracerAdministrator.loadTracer(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
		}

		public virtual IMethodTracer IAgent_loadTracer(int probeHashCode, string probeClassName, string probeMethodName, string probeMethodDescriptor, object tracedObject, string tracerEncoding, IWallClockDelegate clockDelegate)
		{
			return fTracerAdministrator.loadTracer(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding, clockDelegate);
		}

		public virtual IParameterizedMethodTracer IAgent_loadParameterizedTracer(int probeHashCode, string probeClassName, string probeMethodName, string probeMethodDescriptor, object tracedObject, string tracerEncoding)
		{
			return fTracerAdministrator.loadParameterizedTracer(probeHashCode, probeClassName, probeMethodName, probeMethodDescriptor, tracedObject, tracerEncoding);
		}

		public virtual void IAgent_clearTracerLookup()
		{
			fTracerAdministrator.clearTracerLookup();
		}

		public virtual void IAgent_noticeEvent(string probeClassName, string probeMethodName, string probeMethodDescriptor, string eventNoticingClass, string eventType, object eventSpecificReference, string eventSpecificData, string eventSpecificData2)
		{
			// Event noticing is left wholly to the event administrator.
			fEventAdministrator.noticeEvent(probeClassName, probeMethodName, probeMethodDescriptor, eventNoticingClass, eventType, eventSpecificReference, eventSpecificData, eventSpecificData2);
		}

		public virtual void IAgent_transformAssembly(int assemblyID, string assemblyPath)
		{
			fTransformerAdministrator.transformAssembly(assemblyID, assemblyPath);
		}

		public virtual sbyte[] IAgent_transformClass(bool classLoaderIsAvailable, ClassLoaderGlue loader, string className, Type classBeingRedefined, ProtectionDomainGlue protectionDomain, sbyte[] classBytes)
		{
			// Class, assembly and method transformation are all left to the transformer
			// administrator.
			return fTransformerAdministrator.transformClass(classLoaderIsAvailable, loader, className, classBeingRedefined, protectionDomain, classBytes);
		}

		public virtual sbyte[] IAgent_transformMethod(IModeledClass modeledClass, IModeledMethod modeledMethod, sbyte[] methodBytes, object contextCallback)
		{
			return fTransformerAdministrator.transformMethod(modeledClass, modeledMethod, methodBytes, contextCallback);
		}

		public virtual bool IAgent_isMetricShutOff(AgentMetric metric)
		{
			return fMetricRecordingAdministrator.isMetricShutOff(metric);
		}

		public virtual void IAgent_writeDebugInfo(IModuleFeedbackChannel channel)
		{
			// Calls the abstract name accessor, so the subclass decides the name shown.
			channel.info("Agent name: " + IAgent_getName());
			channel.info("Agent profile: " + fProfileResource.IResource_getLocation());
			channel.info("Agent metric count: " + fMetricRecordingAdministrator.getMetricCount());
		}

		public virtual void IAgent_safeReportError(string message, Exception t)
		{
			// The three report methods differ only in level, and all go through this agent's
			// module feedback.
			AgentErrorReporter.safeReportError(getModuleFeedback(), message, t);
		}

		public virtual void IAgent_safeReportInfo(string message, Exception t)
		{
			AgentErrorReporter.safeReportInfo(getModuleFeedback(), message, t);
		}

		public virtual void IAgent_safeReportWarning(string message, Exception t)
		{
			AgentErrorReporter.safeReportWarning(getModuleFeedback(), message, t);
		}

		public abstract void IAgent_addNameChangeListener(INameChangeListener listener);

		public abstract void IAgent_removeNameChangeListener(INameChangeListener listener);

		public abstract void IAgent_addNegotiatedNameChangeListener(INameChangeListener listener);

		public abstract void IAgent_removeNegotiatedNameChangeListener(INameChangeListener listener);

		/// <summary>An event (a transaction component) for the server; its listeners hear it first.</summary>
		public virtual void IAgent_queueEvent(TransactionComponentData data)
		{
			// The listeners are copied under the lock and called outside it; each sees the event
			// before it is queued for the server.
			object[] listeners;
			lock (fEventListeners)
			{
				listeners = fEventListeners.toArray();
			}
			for (int i = 0; i < listeners.Length; i++)
			{
				((IEventListener) listeners[i]).noticeEvent(data);
			}
			// Left to the subclass, which decides how the data reaches the server.
			queueTransaction(data);
		}

		/// <summary>Queues a transaction trace or event for the server.</summary>
		protected internal abstract void queueTransaction(TransactionComponentData data);

		/// <summary>No result substitution is configured in this agent: the method's own result stays.</summary>
		public virtual object substituteResult(object sampleTracedObject, object origResult, string substituterName)
		{
			// The sample object and the substituter name are not used.
			return origResult;
		}

		public virtual bool IAgent_isIsengardEnabled()
		{
			return true;
		}

		public virtual bool IAgent_isLogFileAutoNamingEnabled()
		{
			// The property disables auto-naming, so its value is negated: a missing key gives the
			// negation of the default.
			return !fProperties.getBooleanProperty(KIntroscopeConfigConstants.kAgentDisableLogFileAutoNamingKey, KIntroscopeConfigConstants.kDefaultDisableLogFileAutoNaming);
		}

		public abstract IsengardServerConnectionManager IAgent_getIsengardServerConnection();

		public abstract string IAgent_getName();

		public abstract string[] IAgent_getHostProcessAgentTriplet();

		public virtual void addCrossProcessDataHelper(IPlatformCrossProcessDataHelper helper)
		{
			// Helpers accumulate in one shared object for the agent's lifetime.
			fCrossProcessDataHelper.register(helper);
		}

		public virtual IBlameStackFeatureAdministrator getBlameStackFeatureAdministrator()
		{
			// The component tracer also serves as the blame stack feature administrator.
			return fComponentTracer;
		}

		public abstract void setNewTransport(IServerConnectionManager manager);

		/// <summary>The current values of the metric's gatherer, without resetting it.</summary>
		public virtual ATimeslicedValue[] debug_retrieveCurrentValues(AgentMetric attribute)
		{
			// Null means no accumulator is tracked for the metric, which gives an empty array
			// rather than null.
			IDataAccumulator accumulator = fMetricRecordingAdministrator.getDataAccumulator(attribute);
			if (accumulator == null)
			{
				return new ATimeslicedValue[0];
			}
			// Harvests at the current wall-clock time in milliseconds.
			return accumulator.IDataAccumulator_getGatherer().IGatherer_harvest(SystemGlue.currentTimeMillis());
		}

		public virtual bool debug_isRetrievingValues()
		{
			return fRetrievingValues;
		}

		public virtual void debug_setRetrievingValues(bool flip)
		{
			fRetrievingValues = flip;
		}

		public virtual void addEventListener(IEventListener eventListener)
		{
			lock (fEventListeners)
			{
				// The same event listener list that IAgent_queueEvent copies.
				fEventListeners.add(eventListener);
			}
		}

		public virtual void removeEventListener(IEventListener eventListener)
		{
			lock (fEventListeners)
			{
				fEventListeners.remove(eventListener);
			}
		}

		/// <summary>Processors see each transaction trace before it is queued for the server.</summary>
		public virtual void addTransactionTraceEventPostProcessor(IEventListener eventProccesor)
		{
			lock (fTransactionTraceEventPostProcessors)
			{
				fTransactionTraceEventPostProcessors.add(eventProccesor);
			}
		}

		/// <summary>A finished transaction trace: its processors see it, then it is queued for the server.</summary>
		public virtual void ITransactionTraceListener_reportTransaction(TransactionComponentData root)
		{
			// Processors run first, so their changes to the trace are in what is queued.
			postProcessTransactionTrace(root);
			queueTransaction(root);
		}

		protected internal virtual void postProcessTransactionTrace(TransactionComponentData root)
		{
			object[] processors;
			// Copied under the lock and called outside it, as for event listeners.
			lock (fTransactionTraceEventPostProcessors)
			{
				processors = fTransactionTraceEventPostProcessors.toArray();
			}
			for (int i = 0; i < processors.Length; i++)
			{
				((IEventListener) processors[i]).noticeEvent(root);
			}
		}

		public virtual bool isTestAgent()
		{
			return false;
		}

		public virtual IGuaranteedCounter IAgent_getGuaranteedCounter()
		{
			// A new counter for each call, so callers do not share a count.
			return new com.melsabex.introscope.agent.runtime.dotnet.enterprise.ASimpleCounter();
		}

		public virtual IAtomicNumberFactory IAgent_getAtomicNumberFactory()
		{
			return fAtomicNumberFactory;
		}

		/// <summary>A monotonic clock in nanoseconds (only differences mean anything).</summary>
		public virtual long getNanoTime()
		{
			// Stopwatch ticks are scaled to nanoseconds; with a Frequency of 10,000,000 ticks a
			// second, the factor is 100, so 5 ticks give 500.
			return (long) (System.Diagnostics.Stopwatch.GetTimestamp() * (1000000000.0 / System.Diagnostics.Stopwatch.Frequency));
		}

		/// <summary>Keeps the service the harvest passes the timeslices through, and returns it.</summary>
		public virtual IAgentMetricCalculatorService IAgent_setAgentCalculatorService(IAgentMetricCalculatorService service)
		{
			// Replaces any earlier service; the getter returns null until this is called.
			fAgentCalculatorService = service;
			return service;
		}

		public virtual IAgentMetricCalculatorService IAgent_getAgentCalculatorService()
		{
			return fAgentCalculatorService;
		}

		/// <summary>Atomic numbers on one long, through Interlocked.</summary>
		private sealed class AtomicNumberFactory : IAtomicNumberFactory
		{
			/// <summary>
			/// The int seed widens to the long constructor, so both forms share one implementation.
			/// </summary>
			public IAtomicNumber getInstance(int seed)
			{
				return new AtomicNumber(seed);
			}

			public IAtomicNumber getInstance(long seed)
			{
				return new AtomicNumber(seed);
			}
		}

		private sealed class AtomicNumber : IAtomicNumber
		{
			/// <summary>
			/// Only changed through Interlocked, so each operation is atomic even where a plain
			/// 64-bit read or write would not be.
			/// </summary>
			private long fValue;

			public AtomicNumber(long seed)
			{
				fValue = seed;
			}

			public int getIntAtomic()
			{
				// The int view keeps the low 32 bits: a value of 4,294,967,297 reads as 1.
				return (int) Interlocked.Read(ref fValue);
			}

			public long getLongAtomic()
			{
				return Interlocked.Read(ref fValue);
			}

			public int getIntAndSet(int value_Renamed)
			{
				// Returns the value held before the exchange, cut to an int.
				return (int) Interlocked.Exchange(ref fValue, value_Renamed);
			}

			public long getLongAndSet(long value_Renamed)
			{
				return Interlocked.Exchange(ref fValue, value_Renamed);
			}

			public int addIntAndGet(int addition)
			{
				// The int addition widens to a long; the sum after adding is returned.
				return (int) Interlocked.Add(ref fValue, addition);
			}

			public long addLongAndGet(long addition)
			{
				return Interlocked.Add(ref fValue, addition);
			}

			public int incrementIntAndGet()
			{
				// The long does not wrap at the int limit, but this view does: 2,147,483,647 plus
				// one is 2,147,483,648, which reads as -2,147,483,648.
				return (int) Interlocked.Increment(ref fValue);
			}

			public long incrementLongAndGet()
			{
				return Interlocked.Increment(ref fValue);
			}

			public int decrementIntAndGet()
			{
				// Returns the value after the decrement, cut to an int like the other int forms.
				return (int) Interlocked.Decrement(ref fValue);
			}

			public long decrementLongAndGet()
			{
				return Interlocked.Decrement(ref fValue);
			}
		}
	}
}
