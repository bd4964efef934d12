/*
 * Watches the autoprobe compiler settings and, when they change, walks every loaded type to find
 * those the change affects, pacing the work through heartbeat behaviors. When the enabled property
 * is set, setup registers a polling sync behavior and a batch behavior that starts inactive. A
 * detected change starts a walk over a snapshot of the app domain's types; after
 * fRedefineClassLimit matches the walk saves its index and enables the batch behavior, which
 * resumes it every 30 seconds until wrap-up adopts the new settings. Whether enabled or not,
 * another behavior waits for the server connection, then registers the bean and listeners.
 */
using com.melsabex.introscope.agent.transformer;
using System;
using com.melsabex.introscope.api.instrument.dynamic;
using com.melsabex.dotnetglue.java.lang;
using IAgent = com.melsabex.introscope.agent.IAgent;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.autoprobe.dynamic;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.text;
using com.melsabex.util;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.util.classfile.dotnet;
using com.melsabex.isengard.container;

namespace com.melsabex.introscope.autoprobe.dynamic
{
	public class InstrumentationManager
	{
		public const char kDotSeparator = '.';

		public const char kJarSeparator = '/';

		public const string kClassExtension = ".class";

		/// <summary>
		/// Display names under which registerHeartBeat adds the sync behavior and the batch
		/// behavior to the config heartbeat.
		/// </summary>
		private const string kDynamicInstrumentBehaviorName = "Introscope Dynamic Instrumentation Behavior";

		private const string kDynamicInstrumentationBatchBehaviorName = "Introscope Dynamic Instrumentation Batch Behavior";

		/// <summary>
		/// Read as a boolean with default false, so nothing is polled or walked unless the property
		/// is set.
		/// </summary>
		public const string kDynamicInstrumentationEnabled = "introscope.autoprobe.dynamicinstrument.enabled";

		/// <summary>
		/// Given in whole minutes and converted to milliseconds during setup; zero, negative or
		/// absent values leave the current interval unchanged.
		/// </summary>
		public const string kDynamicInstrumentationPollingInterval = "introscope.autoprobe.dynamicinstrument.pollIntervalMinutes";

		public const string kDynamicInstrumentationBatchLimit = "introscope.autoprobe.dynamic.limitRedefinedClassesPerBatchTo";

		public const string kClassFileSizeLimit = "introscope.autoprobe.dynamicinstrument.classFileSizeLimitInMegs";

		/// <summary>
		/// Sync polling period in milliseconds, one minute by default; it is static, so every
		/// instance that reads a positive interval overwrites it for all instances.
		/// </summary>
		private static long sBehaviorInterval = 60000L;

		/// <summary>
		/// Period of the batch behavior, 30 seconds, used only while a throttled walk still has
		/// types left.
		/// </summary>
		private static long sBatchInterval = 30000L;

		/// <summary>
		/// Fallback for the per-pass redefinition limit when the batch-limit property is missing or
		/// not positive.
		/// </summary>
		private static int sBatchLimit = 10;

		/// <summary>
		/// Handle of the batch behavior, toggled on when a pass is throttled and off by wrap-up; it
		/// stays null when dynamic instrumentation is off.
		/// </summary>
		private IRegisteredBehavior fBatchBehavior;

		/// <summary>
		/// Static, so the connection-time setup in the wait runnable happens once per process even
		/// when several managers exist.
		/// </summary>
		protected internal static bool fHasInitialized = false;

		private int fClassFileSizeLimit;

		/// <summary>
		/// Maximum number of types a single pass may select before it pauses and hands the rest to
		/// the batch behavior.
		/// </summary>
		private int fRedefineClassLimit;

		private IAgent fAgent;

		private IAutoProbeConfig fAutoProbeConfig;

		private object fInstrumentation;

		private IModuleFeedbackChannel fFeedback;

		private IStringLocalizer fLocalizer;

		private IntervalHeartbeat fHeartbeat;

		/// <summary>
		/// Snapshot of the settings the current instrumentation reflects; syncDirectives compares
		/// against it and only wrap-up replaces it.
		/// </summary>
		private DGCompilerSettings fCompilerSettings;

		/// <summary>
		/// Position in fAllClassesInVM where the next pass starts; it is zero for a new walk and
		/// set past the last selected type when a pass is throttled.
		/// </summary>
		private int fCurrentClassesIndex = 0;

		private Type[] fAllClassesInVM;

		/// <summary>
		/// True from setup until a walk finishes or fails; while it is set, the sync behavior does
		/// nothing, so a walk is never restarted halfway.
		/// </summary>
		private volatile bool fRedefinitionInProgress = false;

		private static Module fModule = new Module("Instrumentation Manager");

		/// <summary>
		/// Non-null exactly while a walk is underway, which is how setupForRedefinition tells a new
		/// walk from a resumed one.
		/// </summary>
		private SettingsDiff fSettingsDiff;

		public InstrumentationManager()
		{
		}

		/// <summary>
		/// Must be called before InitAll, which dereferences the agent; the cast throws if the
		/// object is not an IAgent.
		/// </summary>
		public void SetIAgent(object agent)
		{
			fAgent = (IAgent) agent;
		}

		/// <summary>
		/// The object must implement IAutoProbeConfig here and also
		/// IDynamicInstrumentationTransformer, because InitAll casts it to that too.
		/// </summary>
		public void SetTransformer(object autoprobe)
		{
			fAutoProbeConfig = (IAutoProbeConfig) autoprobe;
		}


		/// <summary>
		/// Setup path for the parameterless constructor, run after both setters; it repeats the
		/// full constructor's steps but takes the transformer from the config object.
		/// </summary>
		public void InitAll()
		{
			fInstrumentation = null;
			fFeedback = fAgent.IAgent_getModuleFeedback();
			fLocalizer = fAgent.IAgent_getStringLocalizer();
			fHeartbeat = fAgent.IAgent_getConfigHeartbeat();
			if (fAgent.IAgent_getIndexedProperties().getBooleanProperty(kDynamicInstrumentationEnabled, false))
			{
				// The local shadows the static field; for example a property of 5 gives 5*60*1000
				// = 300000 ms.
				long sBehaviorInterval = fAgent.IAgent_getIndexedProperties().getLongProperty(kDynamicInstrumentationPollingInterval);
				if (sBehaviorInterval > 0)
				{
					InstrumentationManager.sBehaviorInterval = sBehaviorInterval*60*1000;
				}
				fFeedback.debug("Dynamic Instrument Polling interval set to :" + (InstrumentationManager.sBehaviorInterval/60000).ToString() + "minutes");

				// Baseline for change detection; the first walk starts only once the config
				// returns different settings.
				fCompilerSettings = fAutoProbeConfig.getCompilerSettings();

				fClassFileSizeLimit = (
					fAgent.IAgent_getIndexedProperties().safeGetPositiveIntProperty(kClassFileSizeLimit, 1, fFeedback,
						fLocalizer))*512;
				fFeedback.debug("Class File Limit set to :" + fClassFileSizeLimit.ToString());

				// Falls back to sBatchLimit, so with the property unset each pass selects at most
				// 10 types.
				fRedefineClassLimit =
					fAgent.IAgent_getIndexedProperties().safeGetPositiveIntProperty(kDynamicInstrumentationBatchLimit, sBatchLimit,
						fFeedback, fLocalizer);

				fFeedback.debug("Re-define Batch limit set to :" + fRedefineClassLimit.ToString());
				
				registerHeartBeat();

			}
			else
			{
				fFeedback.debug("Dynamic Instrumentation is turned off");
			}
			IDynamicInstrumentationTransformer transformer = (IDynamicInstrumentationTransformer) fAutoProbeConfig;
			// Runs whether or not dynamic instrumentation is enabled, so the bean and listeners
			// are set up either way.
			registerAgentBean(fAgent, transformer);
		}

		public InstrumentationManager(IAgent agent, IDynamicInstrumentationTransformer transformer, ICompilerLogger logger, IAutoProbeConfig configRepository, object instrumentation)
		{
			fAgent = agent;
			fAutoProbeConfig = configRepository;
			fInstrumentation = instrumentation;
			fFeedback = fAgent.IAgent_getModuleFeedback();
			fLocalizer = fAgent.IAgent_getStringLocalizer();
			fHeartbeat = fAgent.IAgent_getConfigHeartbeat();
			if (fAgent.IAgent_getIndexedProperties().getBooleanProperty(kDynamicInstrumentationEnabled, false))
			{
				long sBehaviorInterval = fAgent.IAgent_getIndexedProperties().getLongProperty(kDynamicInstrumentationPollingInterval);
				if (sBehaviorInterval > 0)
				{
					InstrumentationManager.sBehaviorInterval = sBehaviorInterval*60*1000;
				}
				fFeedback.debug("Dynamic Instrument Polling interval set to :" + (InstrumentationManager.sBehaviorInterval/60000).ToString() + "minutes");

				fCompilerSettings = fAutoProbeConfig.getCompilerSettings();

				fClassFileSizeLimit = (
					fAgent.IAgent_getIndexedProperties().safeGetPositiveIntProperty(kClassFileSizeLimit, 1, fFeedback,
						fLocalizer))*512;
				fFeedback.debug("Class File Limit set to :" + fClassFileSizeLimit.ToString());

				fRedefineClassLimit =
					fAgent.IAgent_getIndexedProperties().safeGetPositiveIntProperty(kDynamicInstrumentationBatchLimit, sBatchLimit,
						fFeedback, fLocalizer);

				fFeedback.debug("Re-define Batch limit set to :" + fRedefineClassLimit.ToString());

				registerHeartBeat();

			}
			else
			{
				fFeedback.debug("Dynamic Instrumentation is turned off");
			}

			registerAgentBean(agent, transformer);
		}

		/// <summary>
		/// Polls the common heartbeat every 1000 ms, first about 5000 ms from now; the returned
		/// handle is given to the runnable afterwards so it can close its own behavior.
		/// </summary>
		private void registerAgentBean(IAgent agent, IDynamicInstrumentationTransformer transformer)
		{
			WaitForConnectionRunnable waitRunnable = new AnonymousClassWaitForConnectionRunnable(agent, transformer, this);
			IRegisteredBehavior behavior = agent.IAgent_getCommonHeartbeat().addBehavior(waitRunnable, "Waiting for Dynamic", true, 1000, SystemGlue.currentTimeMillis() + 5000);
			waitRunnable.behaviorHandle = behavior;
		}

		/// <summary>
		/// Returns true only when a server is present and the bean is added; a
		/// BeanActivationException is logged and yields false, while any other exception
		/// propagates.
		/// </summary>
		private bool registerDynamicInstrumentationBeans(IsengardServerConnectionManager serverConnection, IAgent agent)
		{
			ConnectedServer connectedServer = serverConnection.getConnectedServer();

			if (connectedServer == null)
			{
				return false;
			}

			try
			{
				// register the DC MBean Management Bean
				connectedServer.addBean(typeof (AgentDynamicInstrumentationBean), agent);
				return true;
			}
			catch (BeanActivationException e)
			{
				fFeedback.error(fModule, "Unable to register Dynamic Instrumentation bean");
				fFeedback.verbose(fModule, "Unable to register Dynamic Instrumentation bean", (Exception) e);

				return false;
			}
		}

		/// <summary>
		/// Keeps only the batch handle, because processAllClasses toggles that behavior; the sync
		/// behavior is added active, the batch one with false and is switched on when a pass is
		/// throttled.
		/// </summary>
		private void registerHeartBeat()
		{
			bool isTurnedOff = false;

			if (isTurnedOff)
			{
				fFeedback.warn(fLocalizer.IStringLocalizer_getFormattedLocalizedString(
					KDynamicAutoProbeStringKeys.kDynamicInstrumentationDisabled, ""));
				return;
			}
			fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString(
				KDynamicAutoProbeStringKeys.kDynamicInstrumentationEnabled, ""));

			ITimestampedRunnable directivesSyncBehavior = new DirectivesSyncBehavior(this);
			fHeartbeat.addBehavior(directivesSyncBehavior, kDynamicInstrumentBehaviorName, true, sBehaviorInterval, false);

			ITimestampedRunnable batchBehavior = new BatchBehavior(this);
			fBatchBehavior = fHeartbeat.addBehavior(batchBehavior, kDynamicInstrumentationBatchBehaviorName, false, sBatchInterval, false);
		}

		/// <summary>
		/// Compares with == against the snapshot and never updates it, so it keeps reporting a
		/// change until a walk wraps up.
		/// </summary>
		private bool syncDirectives()
		{
			fFeedback.debug("Syncing up directives");

			if (fAutoProbeConfig.getCompilerSettings() == fCompilerSettings)
			{
				fFeedback.debug("[Dynamic Instrumentation]Compiler Settings did not change");
				return false;
			}

			fFeedback.info(
				fLocalizer.IStringLocalizer_getFormattedLocalizedString(
					KDynamicAutoProbeStringKeys.kDetectedChangedDirectives, ""));

			fFeedback.debug("[Dynamic Instrumentation]Compiler Settings changed");
			return true;
		}

		/// <summary>
		/// Runs one pass of a walk, starting or resuming through setupForRedefinition; for example
		/// with a limit of 10 and 25 matching types, two passes stop after ten matches each and the
		/// third reaches the end and wraps up.
		/// </summary>
		private void processAllClasses()
		{
			int classesProcessed = 0;
			fFeedback.info(fLocalizer
				.IStringLocalizer_getFormattedLocalizedString(
					KDynamicAutoProbeStringKeys.kProcessingAllClasses, ""));
			setupForRedefinition();
			if (fFeedback.isDebugEnabled())
			{
				fFeedback.debug("starting at index ->" + fCurrentClassesIndex.ToString() + "Total Classes -" + fAllClassesInVM.Length.ToString());
			}
			try
			{
				for (int i = fCurrentClassesIndex; i < fAllClassesInVM.Length; i++)
				{
					Type classDefinition = fAllClassesInVM[i];

					bool redefine = doesNeedsRedefine(classDefinition);
					if (redefine)
					{
						redefineClass(classDefinition);
						classesProcessed++;
						if (classesProcessed >= fRedefineClassLimit)
						{
							fFeedback.info(fLocalizer
								.IStringLocalizer_getFormattedLocalizedString(
									KDynamicAutoProbeStringKeys.kThrottlingRedefine, System.Convert.ToString(classesProcessed)));
							// Resumes after the type just selected so it is not counted twice; the
							// return leaves the in-progress flag set, so the finally block skips
							// wrap-up.
							fCurrentClassesIndex = i + 1;
							if (!fBatchBehavior.IRegisteredBehavior_isActive())
							{
								fFeedback.debug("enabling batch behavior for re-define at classes index -" + i.ToString());
								fBatchBehavior.IRegisteredBehavior_setEnableState(true);
							}
							return;
						}
					}
				}
				fRedefinitionInProgress = false;
			}
			catch (Exception e)
			{
				// Clearing the flag makes the finally block wrap up, abandoning the walk and
				// adopting the current settings.
				fRedefinitionInProgress = false;
				fFeedback.debug(e);
				SupportClass.WriteStackTrace(e, System.Console.Error);
			}
			finally
			{
				// The finally runs on every exit, including the throttled return, and this flag
				// tells a paused walk from a finished or failed one.
				if (!fRedefinitionInProgress)
				{
					wrapUpRedefinition();
				}
			}
		}

		/// <summary>
		/// On a resumed pass this does nothing, keeping the index, types and diff, so settings
		/// changed after a walk starts are only seen by a later walk.
		/// </summary>
		private void setupForRedefinition()
		{
			fFeedback.debug("Setting up for re-definition");
			// A walk takes the types loaded when it starts; wrap-up sets fAllClassesInVM back to
			// null.
			if (fSettingsDiff == null)
			{
				// The diff pairs the snapshot with the settings current when the walk starts.
				fSettingsDiff = new SettingsDiff(fCompilerSettings, fAutoProbeConfig.getCompilerSettings(), fFeedback);
				fAllClassesInVM = getAllLoadedTypes();
				fRedefinitionInProgress = true;
				fCurrentClassesIndex = 0;
				fFeedback.debug("total classes in the VM->" + fAllClassesInVM.Length.ToString());
			}
		}

		/// <summary>
		/// Gathers every type of every assembly loaded in the current AppDomain; when an assembly
		/// throws ReflectionTypeLoadException, the non-null entries of its partial type list are
		/// kept instead.
		/// </summary>
		private static Type[] getAllLoadedTypes()
		{
			System.Collections.ArrayList types = new System.Collections.ArrayList();
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				try
				{
					types.AddRange(assembly.GetTypes());
				}
				catch (System.Reflection.ReflectionTypeLoadException e)
				{
					foreach (Type type in e.Types)
					{
						if (type != null)
						{
							types.Add(type);
						}
					}
				}
			}
			return (Type[]) types.ToArray(typeof(Type));
		}

		/// <summary>
		/// Clears all walk state and adopts the current settings as the new snapshot, so the sync
		/// behavior reports no change until the config changes again.
		/// </summary>
		private void wrapUpRedefinition()
		{
			fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString(KDynamicAutoProbeStringKeys.kFinishedProcessingAllClasses, ""));
			fSettingsDiff = null;
			fAllClassesInVM = null;
			fCurrentClassesIndex = 0;
			fCompilerSettings = fAutoProbeConfig.getCompilerSettings();

			if (fBatchBehavior.IRegisteredBehavior_isActive())
			{
				fBatchBehavior.IRegisteredBehavior_setEnableState(false);
			}
		}

		/// <summary>
		/// Checks to see if the classfile, bytecode contents or method signature has changed that needs to
		/// be re-defined.
		/// </summary>
		/// <param name="cls">class to check</param>
		private bool doesNeedsRedefine(Type cls)
		{
			// Skips are judged against the old snapshot, not the settings the walk is moving to.
			if (Util.shouldSkip(cls, fCompilerSettings))
			{
				return false;
			}

			if (fFeedback.isDebugEnabled())
			{
				fFeedback.debug("Checking to see if class " + cls.FullName + " needs to be re-defined.");
			}

			if (fSettingsDiff.doesClassNeedRedefine(cls))
			{
				fFeedback.debug("Class " + cls.FullName + " needs to be re-defined.");
				return true;
			}

			return false;
		}

		private void redefineClass(Type cls)
		{
		}


		#region Inner class definitions

		/// <summary>
		/// Polls until the server connection is up; it then does the one-time setup if no manager
		/// has done it yet and closes its own behavior.
		/// </summary>
		class AnonymousClassWaitForConnectionRunnable : WaitForConnectionRunnable
		{
			public AnonymousClassWaitForConnectionRunnable(IAgent agent, IDynamicInstrumentationTransformer transformer, InstrumentationManager enclosingInstance)
			{
				InitBlock(agent, transformer, enclosingInstance);
			}

			private void InitBlock(IAgent agent, IDynamicInstrumentationTransformer transformer, InstrumentationManager enclosingInstance)
			{
				this.agent = agent;
				this.transformer = transformer;
				this.enclosingInstance = enclosingInstance;
			}

			private IAgent agent;
			private IDynamicInstrumentationTransformer transformer;
			private InstrumentationManager enclosingInstance;

			public InstrumentationManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}

			public override void ITimestampedRunnable_execute(long nowInMillis)
			{
				IsengardServerConnectionManager serverConnection = agent.IAgent_getIsengardServerConnection();

				// Server Connection has valid connection
				if (serverConnection != null && serverConnection.getConnectedServer() != null && serverConnection.getConnectedServer().
					isConnected())
				{
					// A second manager finds the static flag set and only closes its behavior, so
					// observers and listeners are never added twice.
					if (!fHasInitialized)
					{
						serverConnection.addConnectionObserver(new AnonymousClassIServerConnectionNotification(agent, this));
						
						// make sure we force the new directive, and the status of DI
						new UpdateDIStatusBehavior(agent, transformer).start();

						agent.IAgent_addNameChangeListener(new AnonymousClassINameChangeListener(agent, this));
						agent.IAgent_addNegotiatedNameChangeListener(new AnonymousClassINameChangeListener1(agent, this));
						fHasInitialized = true;

					}

					// The handle is null only if this runs before registerAgentBean assigns it.
					if (fHasInitialized && behaviorHandle != null)
					{
						behaviorHandle.close();
					}
				}
			}

			/// <summary>
			/// Registers the bean again on each connection-up event; connection loss needs no
			/// action.
			/// </summary>
			private class AnonymousClassIServerConnectionNotification : com.melsabex.introscope.agent.connection.IServerConnectionNotification
			{
				public AnonymousClassIServerConnectionNotification(IAgent agent, AnonymousClassWaitForConnectionRunnable enclosingInstance)
				{
					InitBlock(agent, enclosingInstance);
				}

				private void InitBlock(IAgent agent, AnonymousClassWaitForConnectionRunnable enclosingInstance)
				{
					this.agent = agent;
					this.enclosingInstance = enclosingInstance;
				}

				private IAgent agent;
				private AnonymousClassWaitForConnectionRunnable enclosingInstance;

				public AnonymousClassWaitForConnectionRunnable Enclosing_Instance
				{
					get
					{
						return enclosingInstance;
					}
				}

				public void connectionUp()
				{
					// Two hops reach the manager: listener to wait runnable, then wait runnable to
					// manager.
					Enclosing_Instance.Enclosing_Instance.registerDynamicInstrumentationBeans(agent.IAgent_getIsengardServerConnection(), agent);
				}

				public void connectionDown()
				{
				}
			}

			/// <summary>
			/// On an agent name change, forces the dynamic instrumentation service to broadcast its
			/// status again.
			/// </summary>
			private class AnonymousClassINameChangeListener : com.melsabex.util.INameChangeListener
			{
				public AnonymousClassINameChangeListener(IAgent agent, AnonymousClassWaitForConnectionRunnable enclosingInstance)
				{
					InitBlock(agent, enclosingInstance);
				}

				private void InitBlock(IAgent agent, AnonymousClassWaitForConnectionRunnable enclosingInstance)
				{
					this.agent = agent;
					this.enclosingInstance = enclosingInstance;
				}

				private IAgent agent;
				private AnonymousClassWaitForConnectionRunnable enclosingInstance;

				public AnonymousClassWaitForConnectionRunnable Enclosing_Instance
				{
					get
					{
						return enclosingInstance;
					}
				}

				public void INameChangeListener_nameChanged(string newName)
				{
					Enclosing_Instance.Enclosing_Instance.fFeedback.debug(
						"Dynamic Instrumentation is noticing that the name of the agent changed");
					agent.IAgent_getTransformerAdministrator().getDynamicInstrumentationTransformer().getDynamicInstrumentationService().forceBroadcast();
					Enclosing_Instance.Enclosing_Instance.fFeedback.debug("Dynamic Instrumentation has reset the DI status");
				}
			}

			/// <summary>
			/// Same as the listener above, but for the negotiated agent name.
			/// </summary>
			private class AnonymousClassINameChangeListener1 : com.melsabex.util.INameChangeListener
			{
				public AnonymousClassINameChangeListener1(IAgent agent, AnonymousClassWaitForConnectionRunnable enclosingInstance)
				{
					InitBlock(agent, enclosingInstance);
				}

				private void InitBlock(IAgent agent, AnonymousClassWaitForConnectionRunnable enclosingInstance)
				{
					this.agent = agent;
					this.enclosingInstance = enclosingInstance;
				}

				private IAgent agent;
				private AnonymousClassWaitForConnectionRunnable enclosingInstance;

				public AnonymousClassWaitForConnectionRunnable Enclosing_Instance
				{
					get
					{
						return enclosingInstance;
					}
				}

				public void INameChangeListener_nameChanged(string newName)
				{
					Enclosing_Instance.Enclosing_Instance.fFeedback.debug(
						"Dynamic Instrumentation is noticing that the negotiated name of the agent changed");
					agent.IAgent_getTransformerAdministrator().getDynamicInstrumentationTransformer().getDynamicInstrumentationService().forceBroadcast();
					Enclosing_Instance.Enclosing_Instance.fFeedback.debug("Dynamic Instrumentation has reset the DI status");
				}
			}
		}


		/// <summary>
		/// Holds the heartbeat handle so a subclass can close the behavior that runs it.
		/// </summary>
		internal abstract class WaitForConnectionRunnable : ITimestampedRunnable
		{
			internal IRegisteredBehavior behaviorHandle;
			public abstract void ITimestampedRunnable_execute(long param1);
		}

		/// <summary>
		/// Periodic trigger for a walk; it does nothing while one is in progress, which leaves the
		/// batch behavior to advance a paused walk.
		/// </summary>
		private sealed class DirectivesSyncBehavior : ITimestampedRunnable
		{
			public DirectivesSyncBehavior(InstrumentationManager enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void InitBlock(InstrumentationManager enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			private InstrumentationManager enclosingInstance;
			public InstrumentationManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}

			public void ITimestampedRunnable_execute(long nowInMillis)
			{
				if (Enclosing_Instance.fRedefinitionInProgress)
				{
					return;
				}
				bool isChanged = Enclosing_Instance.syncDirectives();
				if (isChanged)
				{
					Enclosing_Instance.processAllClasses();
				}
			}
		}

		/// <summary>
		/// Runs the next pass of a paused walk; setupForRedefinition sees the diff still set and
		/// resumes at the saved index.
		/// </summary>
		private sealed class BatchBehavior : ITimestampedRunnable
		{
			public BatchBehavior(InstrumentationManager enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void InitBlock(InstrumentationManager enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private InstrumentationManager enclosingInstance;
			public InstrumentationManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}

			public void ITimestampedRunnable_execute(long nowInMillis)
			{
				Enclosing_Instance.processAllClasses();
			}
		}
		#endregion

	}

}
