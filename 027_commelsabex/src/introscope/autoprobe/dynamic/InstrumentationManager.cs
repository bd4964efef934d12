/*
 * Watches the agent's AutoProbe compiler settings and, when they change, walks every type loaded
 * in the AppDomain to find those the new settings affect. With dynamic instrumentation enabled, a
 * sync behavior polls on the config heartbeat, and a detected change starts a pass that builds a
 * SettingsDiff, snapshots all loaded types and hands matching ones to redefineClass. A pass stops
 * at a per-pass limit and a batch behavior resumes it from the saved index. Another behavior waits
 * for a server connection, then wires bean registration, status publishing and name-change
 * listeners once per process.
 */
using System;
using System.IO;
using com.melsabex.introscope.api.instrument;
using com.melsabex.introscope.autoprobe;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.introscope.agent.transformer.@dynamic;
using com.melsabex.introscope.api.instrument.@dynamic;
using com.melsabex.introscope.autoprobe.@dynamic;

using com.melsabex.util;
using com.melsabex.util.text;
using com.melsabex.util.feedback;
using com.melsabex.diagnos.cmp.directives;
using com.melsabex.isengard.container;
using com.melsabex.util.heartbeat;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.autoprobe.dynamic
{
	public class InstrumentationManager
	{
		public const char kDotSeparator = '.';
		public const char kJarSeparator = '/';
		public const System.String kClassExtension = ".class";
		private const System.String kDynamicInstrumentBehaviorName = "Introscope Dynamic Instrumentation Behavior";
		private const System.String kDynamicInstrumentationBatchBehaviorName = "Introscope Dynamic Instrumentation Batch Behavior";
		
		/// <summary>
		/// Static, so every instance shares it and the last InitAll or full constructor with a
		/// positive polling property overwrites it; defaults to 60000 ms, one minute.
		/// </summary>
		private static long sBehaviorInterval = 60000;
		/// <summary>
		/// Delay in ms between resumed passes run by the batch behavior once a pass has been
		/// throttled.
		/// </summary>
		private static long sBatchInterval = 30000;
		/// <summary>
		/// Default for fRedefineClassLimit when the batch-limit property is not set.
		/// </summary>
		private static int sBatchLimit = 10;
		
		//Dynamic Instrumentation properties
		public const System.String kDynamicInstrumentationEnabled = "introscope.autoprobe.dynamicinstrument.enabled";
		/// <summary>
		/// Read in minutes and converted to milliseconds into sBehaviorInterval; zero, negative or
		/// absent values keep the current interval.
		/// </summary>
		public const System.String kDynamicInstrumentationPollingInterval = "introscope.autoprobe.dynamicinstrument.pollIntervalMinutes";
		public const System.String kDynamicInstrumentationBatchLimit = "introscope.autoprobe.dynamic.limitRedefinedClassesPerBatchTo";
		/// <summary>
		/// Its value, default 1, is multiplied by 512 to give fClassFileSizeLimit.
		/// </summary>
		public const System.String kClassFileSizeLimit = "introscope.autoprobe.dynamicinstrument.classFileSizeLimitInMegs";
		
		//Dynamic Instrumentation fields
		private IRegisteredBehavior fBatchBehavior;
		private int fClassFileSizeLimit;
		/// <summary>
		/// Number of classes a single pass hands to redefineClass before it saves its position and
		/// leaves the rest to the batch behavior.
		/// </summary>
		private int fRedefineClassLimit;
		
		private com.melsabex.introscope.agent.IAgent fAgent;
		private IAutoProbeConfig fAutoProbeConfig;
		/// <summary>
		/// Set only by the full constructor; InitAll sets it to null.
		/// </summary>
		private System.Object fInstrumentation;
		
		private IModuleFeedbackChannel fFeedback;
		private IStringLocalizer fLocalizer;
		private IntervalHeartbeat fHeartbeat;
		
		/// <summary>
		/// Baseline settings object; syncDirectives compares the current settings to it by
		/// reference, and wrapUpRedefinition replaces it once a pass ends.
		/// </summary>
		private DGCompilerSettings fCompilerSettings;
		/// <summary>
		/// Index in fAllClassesInVM where the next throttled pass resumes; reset to 0 on setup and
		/// wrap-up.
		/// </summary>
		private int fCurrentClassesIndex;
		/// <summary>
		/// Type snapshot taken when a pass starts and kept across batch runs so resumed passes walk
		/// the same array; cleared at wrap-up.
		/// </summary>
		private Type[] fAllClassesInVM;
		/// <summary>
		/// True from setup until a pass reaches the end of the snapshot or fails; while true,
		/// DirectivesSyncBehavior does nothing and only the batch behavior advances the pass.
		/// </summary>
		private volatile bool fRedefinitionInProgress;
		/// <summary>
		/// Non-null while a pass is unfinished; setupForRedefinition uses this to tell a fresh pass
		/// from a resumed one.
		/// </summary>
		private SettingsDiff fSettingsDiff;
		/// <summary>
		/// Static: once any instance's connection runnable has wired the connection and name
		/// listeners, no later runnable in the process wires them again.
		/// </summary>
		protected internal static bool fHasInitialized = false;

		private static Module fModule = new Module("Instrumentation Manager");
		
		/// <summary>
		/// Used with SetIAgent and SetTransformer, which must both be called before InitAll because
		/// InitAll dereferences fAgent and fAutoProbeConfig.
		/// </summary>
		public InstrumentationManager()
		{}
		
		public void  SetIAgent(System.Object agent)
		{
			// The cast throws InvalidCastException if the object is not an IAgent; SetTransformer
			// behaves the same for IAutoProbeConfig.
			this.fAgent = (com.melsabex.introscope.agent.IAgent) agent;
		}
		
		public void  SetTransformer(System.Object autoprobe)
		{
			this.fAutoProbeConfig = (IAutoProbeConfig) autoprobe;
		}

        /// <summary>
        /// Does the same setup as the full constructor, except that fInstrumentation is null and
        /// the transformer is taken by casting the config object.
        /// </summary>
        public void InitAll()
        {
            this.fInstrumentation = null;
            this.fFeedback = fAgent.IAgent_getModuleFeedback();
            this.fLocalizer = fAgent.IAgent_getStringLocalizer();
            this.fHeartbeat = fAgent.IAgent_getConfigHeartbeat();
            //setup management for Dynamic Instrumentation
            if (fAgent.IAgent_getIndexedProperties().getBooleanProperty(kDynamicInstrumentationEnabled, false))
            {
                long temp;
                temp = fAgent.IAgent_getIndexedProperties().getLongProperty(kDynamicInstrumentationPollingInterval);
                if (temp > 0)
                {
                    // Minutes to milliseconds, e.g. a property of 5 gives 5 * 60 * 1000 = 300000
                    // ms.
                    sBehaviorInterval = temp * 60 * 1000;
                }
                fFeedback.debug("Dynamic Instrument Polling interval set to :" + (sBehaviorInterval / (60000)) + "minutes");

                fCompilerSettings = fAutoProbeConfig.getCompilerSettings();
				
                // Trace: property absent or invalid gives the default 1, so 1 * 512 = 512; a
                // property of 4 gives 2048.
                fClassFileSizeLimit = fAgent.IAgent_getIndexedProperties().safeGetPositiveIntProperty(kClassFileSizeLimit, 1, fFeedback, fLocalizer) * 512;
                fFeedback.debug("Class File Limit set to :" + fClassFileSizeLimit);
				
                fRedefineClassLimit = fAgent.IAgent_getIndexedProperties().safeGetPositiveIntProperty(kDynamicInstrumentationBatchLimit, sBatchLimit, fFeedback, fLocalizer);
                fFeedback.debug("Re-define Batch limit set to :" + fRedefineClassLimit);
				
                // Heartbeat behaviors are registered only on this enabled path, so with the
                // feature off no sync or batch pass ever runs.
                registerHeartBeat();
            }
            else
            {
                fFeedback.debug("Dynamic Instrumentation is turned off");
            }
			
            // The config object must also implement IDynamicInstrumentationTransformer or this
            // cast throws; the bean registration below runs whether or not dynamic instrumentation
            // is enabled.
            IDynamicInstrumentationTransformer di_transformer = (IDynamicInstrumentationTransformer) fAutoProbeConfig;
            registerAgentBean(fAgent, di_transformer);
        }

        public InstrumentationManager(com.melsabex.introscope.agent.IAgent agent, IDynamicInstrumentationTransformer transformer, ICompilerLogger logger, IAutoProbeConfig configRepository, System.Object instrumentation)
        {
            //Check to see if the DI is enabled
            fAgent = agent; 
            fAutoProbeConfig = configRepository;
            fInstrumentation = instrumentation;
            fFeedback = fAgent.IAgent_getModuleFeedback();
            fLocalizer = fAgent.IAgent_getStringLocalizer();
            fHeartbeat = fAgent.IAgent_getConfigHeartbeat();
            //setup management for Dynamic Instrumentation
            if (fAgent.IAgent_getIndexedProperties().getBooleanProperty(kDynamicInstrumentationEnabled, false))
            {
                long temp;
                temp = fAgent.IAgent_getIndexedProperties().getLongProperty(kDynamicInstrumentationPollingInterval);
                if (temp > 0)
                {
                    sBehaviorInterval = temp * 60 * 1000;
                }
                fFeedback.debug("Dynamic Instrument Polling interval set to :" + (sBehaviorInterval / (60000)) + "minutes");

                fCompilerSettings = fAutoProbeConfig.getCompilerSettings();
                // Same derivation as in InitAll: default 1 times 512 gives 512.
                fClassFileSizeLimit = fAgent.IAgent_getIndexedProperties().safeGetPositiveIntProperty(kClassFileSizeLimit, 1, fFeedback, fLocalizer) * 512;
                fFeedback.debug("Class File Limit set to :" + fClassFileSizeLimit);
				
                fRedefineClassLimit = fAgent.IAgent_getIndexedProperties().safeGetPositiveIntProperty(kDynamicInstrumentationBatchLimit, sBatchLimit, fFeedback, fLocalizer);
                fFeedback.debug("Re-define Batch limit set to :" + fRedefineClassLimit);
				
                registerHeartBeat();
            }
            else
            {
                fFeedback.debug("Dynamic Instrumentation is turned off");
            }
            //Registers the di beans after a link is available with the
            //IS.
            registerAgentBean(agent, transformer);
        }
		
        /// <summary>
        /// Adds a connection-waiting runnable to the common heartbeat, passing 1000 and the current
        /// time plus 5000 ms, and hands it the returned handle so the runnable can close its own
        /// registration.
        /// </summary>
        private void registerAgentBean(com.melsabex.introscope.agent.IAgent agent, IDynamicInstrumentationTransformer transformer)
        {
            WaitForConnectionRunnable myWaitFor = new AnonymousClassWaitForConnectionRunnable(agent, transformer, this);
            IRegisteredBehavior behaviorHandle = agent.IAgent_getCommonHeartbeat().addBehavior(myWaitFor, "Waiting for Dynamic",
                                                                                               true, 1000,
                                                                                               melsabex.dotnetglue.java.lang.SystemGlue.currentTimeMillis()+5000);
            // Assigned only after addBehavior returns; the null check in the runnable's execute
            // covers a run that happens before this line.
            myWaitFor.behaviorHandle = behaviorHandle;
        }
        
        /// <summary>
        /// Returns true only when a connected server exists and the bean is added; a missing server
        /// or a BeanActivationException yields false, and the exception is logged.
        /// </summary>
        private bool registerDynamicInstrumentationBeans(com.melsabex.introscope.agent.connection.IsengardServerConnectionManager serverConnection, com.melsabex.introscope.agent.IAgent agent)
        {
            ConnectedServer connectedServer = serverConnection.getConnectedServer();
            if (connectedServer == null)
            {
                return false;
            }
            try
            {
                connectedServer.addBean(typeof(AgentDynamicInstrumentationBean), agent);
                return true;
            }
            catch (BeanActivationException e)
            {
                fFeedback.error(fModule, "Unable to register Dynamic Instrumentation bean");
                fFeedback.verbose(fModule, "Unable to register Dynamic Instrumentation bean", e);
                return false;
            }
        }
        
        /// <summary>
        /// Logs the enabled message, then registers the sync behavior at the polling interval and
        /// the batch behavior at sBatchInterval.
        /// </summary>
        private void registerHeartBeat()
        {
            bool fStopNow = false;
            if (fStopNow)
            {
                fFeedback.warn(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Dynamic_Instrumentation_Disabled", ""));
                return;
            }
            else
            {
                fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Dynamic_Instrumentation_Enabled", ""));
            }
            DirectivesSyncBehavior directivesSyncBehavior = new DirectivesSyncBehavior(this);
			
            fHeartbeat.addBehavior(directivesSyncBehavior, kDynamicInstrumentBehaviorName, true, sBehaviorInterval, false);
			
            BatchBehavior batchBehavior = new BatchBehavior(this);
            // Registered with the flag false, unlike the sync behavior; processAllClasses switches
            // it on with setEnableState when it throttles, and wrapUpRedefinition switches it off.
            fBatchBehavior = fHeartbeat.addBehavior(batchBehavior, kDynamicInstrumentationBatchBehaviorName, false, sBatchInterval, false);
        }
		
        /// <summary>
        /// Returns true when the config's current settings are a different object from the
        /// baseline; the object casts force a reference comparison, so a new settings object with
        /// identical content still counts as a change.
        /// </summary>
        private bool syncDirectives()
        {
            fFeedback.debug("Syncing up directives");
            if ((System.Object) fAutoProbeConfig.getCompilerSettings() != (System.Object) fCompilerSettings)
            {
                fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Detected_Changed_Directives", ""));
                fFeedback.debug("[Dynamic Instrumentation]Compiler Settings changed");
                return true;
            }
            else
            {
                fFeedback.debug("[Dynamic Instrumentation]Compiler Settings did not change");
                return false;
            }
        }
        
        /// <summary>
        /// Runs one pass step. Trace with 25 matching classes and a limit of 10: the first call
        /// stops after the 10th, saves the next index and enables the batch behavior. The second
        /// call handles 10 more. The third handles the last 5, reaches the end and wraps up.
        /// </summary>
        private void processAllClasses()
        {
            int redefinedClassCount = 0;
            fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Processing_All_Classes", ""));
            //setup for Re-definition
            setupForRedefinition();
			
            if (fFeedback.isDebugEnabled())
            {
                fFeedback.debug("starting at index ->" + fCurrentClassesIndex + "Total Classes -" + fAllClassesInVM.Length);
            }
            try
            {
                for (int i = fCurrentClassesIndex; i < fAllClassesInVM.Length; i++)
                {
                    Type classToRedefine = fAllClassesInVM[i];
                    bool redefine = doesNeedsRedefine(classToRedefine);
                    if (redefine)
                    {
                        redefineClass(classToRedefine);
                        redefinedClassCount++;
                        // Counts only classes handed to redefineClass in this call, so every
                        // resumed pass gets a fresh quota.
                        if (redefinedClassCount >= fRedefineClassLimit)
                        {
                            fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Throttling_Redefine", Convert.ToString(redefinedClassCount)));
                            // Saves the position after the current type so the next batch run does
                            // not examine it twice.
                            fCurrentClassesIndex = i + 1;
                            if (!fBatchBehavior.IRegisteredBehavior_isActive())
                            {
                                fFeedback.debug("enabling batch behavior for re-define at classes index -" + i);
                                fBatchBehavior.IRegisteredBehavior_setEnableState(true);
                            }
                            // Returning here leaves fRedefinitionInProgress true, so the finally
                            // block skips wrap-up and the snapshot survives for the batch
                            // behavior.
                            return;
                        }
                    }
                }
                // Reaching the end of the snapshot ends the pass; the finally block then wraps up.
                fRedefinitionInProgress = false;
            }
            catch (System.Exception e)
            {
                // Any failure abandons the pass; clearing the flag makes the finally block wrap
                // up, so the next detected change starts from a fresh snapshot.
                fRedefinitionInProgress = false;
                fFeedback.debug(e);
                SupportClass.WriteStackTrace(e, System.Console.Error);
            }
            finally
            {
                if (!fRedefinitionInProgress)
                {
                    wrapUpRedefinition();
                }
            }
        }
        
        /// <summary>
        /// Does nothing while a pass is unfinished (fSettingsDiff non-null), so batch runs resume
        /// rather than restart.
        /// </summary>
        private void setupForRedefinition()
        {
            fFeedback.debug("Setting up for re-definition");
            if (fSettingsDiff == null)
            {
                // The diff is taken between the baseline and the current settings; it stays fixed
                // for the whole pass even if the settings change again.
                fSettingsDiff = new SettingsDiff(fCompilerSettings, fAutoProbeConfig.getCompilerSettings(), fFeedback);
                fAllClassesInVM = getAllLoadedTypes();
                fRedefinitionInProgress = true;
                fCurrentClassesIndex = 0;
                fFeedback.debug("total classes in the VM->" + fAllClassesInVM.Length);
            }
        }

        /// <summary>
        /// Collects the types of every assembly in the current AppDomain. An assembly that throws
        /// ReflectionTypeLoadException still contributes the types that did load, with the null
        /// entries left out; other exceptions propagate.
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
        /// Ends a pass: drops the diff and snapshot, resets the index, makes the current settings
        /// the new baseline and disables the batch behavior if it is active.
        /// </summary>
        private void wrapUpRedefinition()
        {
            fFeedback.info(fLocalizer.IStringLocalizer_getFormattedLocalizedString("Finished_Processing_All_Classes", ""));
            fSettingsDiff = null;
            fAllClassesInVM = null;
            fCurrentClassesIndex = 0;
            // Taking the baseline here, rather than at setup, means the next syncDirectives
            // compares against the settings current at the end of this pass.
            fCompilerSettings = fAutoProbeConfig.getCompilerSettings();
            if (fBatchBehavior.IRegisteredBehavior_isActive())
            {
                fBatchBehavior.IRegisteredBehavior_setEnableState(false);
            }
        }
        
        private bool doesNeedsRedefine(Type cls)
        {	
            // The skip check uses the baseline settings held in fCompilerSettings, not the new
            // ones.
            if (Util.shouldSkip(cls, fCompilerSettings))
            {
                return false;
            }
            
            if (fFeedback.isDebugEnabled())
            {
                fFeedback.debug("Checking to see if class " + cls.FullName + " needs to be re-defined.");
            }
            //Check classes in the settings diff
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

        #region WaitForConnectionRunnable


        /// <summary>
        /// Base for the connection-waiting runnable; the handle field lets the runnable close its
        /// own heartbeat registration.
        /// </summary>
        internal abstract class WaitForConnectionRunnable : ITimestampedRunnable
        {
            internal IRegisteredBehavior behaviorHandle;
            public abstract void  ITimestampedRunnable_execute(long param1);
        }


        sealed internal class AnonymousClassWaitForConnectionRunnable : WaitForConnectionRunnable
        {
            IAgent agent;
            IDynamicInstrumentationTransformer transformer;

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
            private InstrumentationManager enclosingInstance;
            public InstrumentationManager Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            /// <summary>
            /// Runs on each heartbeat until the agent has a connected server that reports
            /// isConnected. The first runnable in the process to see that wires the listeners.
            /// Every runnable that sees it connected then closes its own registration, so it stops
            /// polling.
            /// </summary>
            public override void ITimestampedRunnable_execute(long nowInMillis)
            {
                IsengardServerConnectionManager serverConnection = agent.IAgent_getIsengardServerConnection();
                if ((serverConnection != null) && (serverConnection.getConnectedServer() != null)
                    && serverConnection.getConnectedServer().isConnected())
                {
                    if (!InstrumentationManager.fHasInitialized)
                    {
                        // Registers a connection observer that re-adds the bean on each
                        // connectionUp; its result is not checked there.
                        serverConnection.addConnectionObserver(new AnonymousClassIServerConnectionNotification(agent, this));
                        //Start publishing DI status to IS after we find out connected to it
                        new UpdateDIStatusBehavior(agent, transformer).start();
                        // Both the agent name and the negotiated name get listeners; each forces
                        // the dynamic instrumentation service to broadcast its status again.
                        agent.IAgent_addNameChangeListener(new AnonymousClassINameChangeListener(agent, this));
                        agent.IAgent_addNegotiatedNameChangeListener(new AnonymousClassINameChangeListener1(agent, this));

                        InstrumentationManager.fHasInitialized = true;
                    }

					
                    // Also reached when another instance already initialized, so a later runnable
                    // just closes itself without wiring anything.
                    if (InstrumentationManager.fHasInitialized && behaviorHandle != null)
                    {
                        behaviorHandle.close();
                    }
                }
            }

            sealed private class AnonymousClassIServerConnectionNotification : IServerConnectionNotification
            {
                IAgent agent;

                public AnonymousClassIServerConnectionNotification(IAgent agent, AnonymousClassWaitForConnectionRunnable enclosingInstance)
                {
                    InitBlock(agent, enclosingInstance);
                }

                private void InitBlock(IAgent agent, AnonymousClassWaitForConnectionRunnable enclosingInstance)
                {
                    this.agent = agent;
                    this.enclosingInstance = enclosingInstance;
                }
                private AnonymousClassWaitForConnectionRunnable enclosingInstance;
                public AnonymousClassWaitForConnectionRunnable Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }

                }
                /// <summary>
                /// Registers the bean on the server each time the connection comes up; a false
                /// return is ignored.
                /// </summary>
                public void  connectionUp()
                {
                    Enclosing_Instance.Enclosing_Instance.registerDynamicInstrumentationBeans(
                        agent.IAgent_getIsengardServerConnection(), agent);
                }
                /// <summary>
                /// Nothing is done when the connection goes down.
                /// </summary>
                public void  connectionDown()
                {
                }
            }

            sealed private class AnonymousClassINameChangeListener : INameChangeListener
            {
                IAgent agent;

                public AnonymousClassINameChangeListener(IAgent agent, AnonymousClassWaitForConnectionRunnable enclosingInstance)
                {
                    InitBlock(agent, enclosingInstance);
                }

                private void InitBlock(IAgent agent, AnonymousClassWaitForConnectionRunnable enclosingInstance)
                {
                    this.agent = agent;
                    this.enclosingInstance = enclosingInstance;
                }
                private AnonymousClassWaitForConnectionRunnable enclosingInstance;
                public AnonymousClassWaitForConnectionRunnable Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }

                }
                public void  INameChangeListener_nameChanged(System.String newName)
                {
                    // Telling states to reset since name has been
                    // changed.
                    Enclosing_Instance.Enclosing_Instance.fFeedback.debug(
                        "Dynamic Instrumentation is noticing that the name of the agent changed");
                    // Reaches the service through the agent's transformer administrator rather
                    // than the transformer passed to the outer runnable.
                    agent.IAgent_getTransformerAdministrator().getDynamicInstrumentationTransformer().getDynamicInstrumentationService().forceBroadcast();
                    Enclosing_Instance.Enclosing_Instance.fFeedback.debug("Dynamic Instrumentation has reset the DI status");
                }
            }

            sealed private class AnonymousClassINameChangeListener1 : INameChangeListener
            {
                IAgent agent;

                public AnonymousClassINameChangeListener1(IAgent agent, AnonymousClassWaitForConnectionRunnable enclosingInstance)
                {
                    InitBlock(agent, enclosingInstance);
                }

                private void InitBlock(IAgent agent, AnonymousClassWaitForConnectionRunnable enclosingInstance)
                {
                    this.agent = agent;
                    this.enclosingInstance = enclosingInstance;
                }
                private AnonymousClassWaitForConnectionRunnable enclosingInstance;
                public AnonymousClassWaitForConnectionRunnable Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }

                }
                public void  INameChangeListener_nameChanged(System.String newName)
                {
                    // Telling states to reset since name has been
                    // changed.
                    Enclosing_Instance.Enclosing_Instance.fFeedback.debug(
                        "Dynamic Instrumentation is noticing that the negotiated name of the agent changed");
                    // Same broadcast as the plain name-change listener; only the debug message
                    // differs.
                    agent.IAgent_getTransformerAdministrator().getDynamicInstrumentationTransformer().getDynamicInstrumentationService().forceBroadcast();
                    Enclosing_Instance.Enclosing_Instance.fFeedback.debug("Dynamic Instrumentation has reset the DI status");
                }
            }
        }
        #endregion


        /// <summary>
        /// Periodic check run on the config heartbeat at the polling interval.
        /// </summary>
        sealed private class DirectivesSyncBehavior : ITimestampedRunnable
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
            public void  ITimestampedRunnable_execute(long nowInMillis)
            {
                // Skips while a throttled pass is unfinished, so a settings change seen now is
                // only compared after wrap-up sets the new baseline.
                if (Enclosing_Instance.fRedefinitionInProgress)
                {
                    return ;
                }
                bool retval = Enclosing_Instance.syncDirectives();
                if (retval)
                {
                    Enclosing_Instance.processAllClasses();
                }
			    
            }
        }


        /// <summary>
        /// Resumes a throttled pass; it is only enabled between a throttle and wrap-up.
        /// </summary>
        sealed private class BatchBehavior : ITimestampedRunnable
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
            public void  ITimestampedRunnable_execute(long nowInMillis)
            {
                // Calls processAllClasses directly, without syncDirectives, because
                // setupForRedefinition keeps the existing snapshot and diff.
                Enclosing_Instance.processAllClasses();
            }
        }
    }
}
