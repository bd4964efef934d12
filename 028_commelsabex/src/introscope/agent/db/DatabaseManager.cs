/*
 * Adds a database query delegate to the dynamic instrumentation service once the agent is
 * connected to a server. The constructor makes the service's repository name follow the agent's
 * negotiated name and registers a deep inheritance switch with the configuration manager. It then
 * queues an item on the agent's shared async queue; when that item runs, it adds a heartbeat
 * behavior that polls once a second. The behavior adds the delegate the first time the connection
 * and the class redefinition delegate are both present, then closes its own heartbeat
 * registration.
 */
using com.melsabex.introscope.spec.agent;
using com.melsabex.introscope.autoprobe;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.introscope.agent.transformer.@dynamic;
using com.melsabex.util;

using com.melsabex.util.properties;
using com.melsabex.util.classfile;
using com.melsabex.util.heartbeat;
using com.melsabex.util.feedback;

using com.melsabex.util.properties.hot;
using com.melsabex.util.task;
using com.melsabex.introscope.agent.connection;

using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.introscope.spec.agent.beans.dynamicinstrumentation;

namespace com.melsabex.introscope.agent.db
{

	/// <summary> Runs when the agent starts up and will install the DB delegate once the server connection is established.
	/// </summary>
	public class DatabaseManager
	{
        /// <summary>
        /// Configuration key for the deep inheritance switch; it is registered with a default of
        /// true.
        /// </summary>
        private const System.String kDeepInheritanceEnablingProperty = "introscope.autoprobe.deepinheritance.enabled";
		/// <summary>
		/// Keeps the dynamic instrumentation service's repository name equal to the agent's
		/// negotiated name.
		/// </summary>
		private class AnonymousClassINameChangeListener:INameChangeListener
		{
			public AnonymousClassINameChangeListener(IModuleFeedbackChannel feedback, IDynamicInstrumentationTransformer transformer, DatabaseManager enclosingInstance)
			{
				InitBlock(feedback, transformer, enclosingInstance);
			}
			private void  InitBlock(IModuleFeedbackChannel feedback, IDynamicInstrumentationTransformer transformer, DatabaseManager enclosingInstance)
			{
				this.feedback = feedback;
				this.transformer = transformer;
				this.enclosingInstance = enclosingInstance;
			}
			private IModuleFeedbackChannel feedback;
			private IDynamicInstrumentationTransformer transformer;
			private DatabaseManager enclosingInstance;
			public DatabaseManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public virtual void  INameChangeListener_nameChanged(System.String newName)
			{
				if (feedback.isDebugEnabled())
				{
					feedback.debug(DatabaseManager.fModule, "Dynamic Instrumentation is noticing that the negotiated name of the agent changed to " + newName);
				}
				
				// Runs on every reported name change with no check for an unchanged name, so a
				// repeat simply sets the same name again.
				transformer.getDynamicInstrumentationService().setRepositoryName(newName);
				if (feedback.isDebugEnabled())
				{
					feedback.debug(DatabaseManager.fModule, "Dynamic Instrumentation has reset the repository name");
				}
			}
		}
		/// <summary>
		/// Defers delegate registration to the shared async queue instead of doing it inside the
		/// constructor.
		/// </summary>
		private class AnonymousClassIExecutableItem:IExecutableItem
		{
			public AnonymousClassIExecutableItem(IAgent agent, IDynamicInstrumentationTransformer transformer, ICompilerLogger logger, DatabaseManager enclosingInstance)
			{
				InitBlock(agent, transformer, logger, enclosingInstance);
			}
			private void  InitBlock(IAgent agent, IDynamicInstrumentationTransformer transformer, ICompilerLogger logger, DatabaseManager enclosingInstance)
			{
				this.agent = agent;
				this.transformer = transformer;
				this.logger = logger;
				this.enclosingInstance = enclosingInstance;
			}
			private IAgent agent;
			private IDynamicInstrumentationTransformer transformer;
			private ICompilerLogger logger;
			private DatabaseManager enclosingInstance;
			public DatabaseManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public virtual void  IExecutableItem_execute()
			{
				Enclosing_Instance.registerDatabaseDelegate(this.agent, this.transformer, logger);
			}
			
			/// <summary>
			/// Only logs a warning, so no heartbeat behavior is added and the delegate is never
			/// installed by this manager.
			/// </summary>
			public virtual void  IExecutableItem_executionAborted()
			{
				this.agent.IAgent_getModuleFeedback().warn(fModule, "Registration of Database Manager aborted");
			}
			
			/// <summary>
			/// Always true, so the item never asks the queue to skip it.
			/// </summary>
			public virtual bool IExecutableItem_shouldStillExecute()
			{
				return true;
			}
		}
		/// <summary>
		/// Holds the heartbeat registration so the runnable can close it; the field is filled in
		/// only after addBehavior returns.
		/// </summary>
		internal abstract class WaitForConnectionRunnable:ITimestampedRunnable
		{
			internal IRegisteredBehavior behaviorHandle;
			public abstract void  ITimestampedRunnable_execute(long param1);
		}
		private class AnonymousClassWaitForConnectionRunnable:WaitForConnectionRunnable
		{
			public AnonymousClassWaitForConnectionRunnable(IAgent agent, IDynamicInstrumentationTransformer transformer, IModuleFeedbackChannel feedback, ICompilerLogger logger, DatabaseManager enclosingInstance)
			{
				InitBlock(agent, transformer, feedback, logger, enclosingInstance);
			}
			private void  InitBlock(IAgent agent, IDynamicInstrumentationTransformer transformer, IModuleFeedbackChannel feedback, ICompilerLogger logger, DatabaseManager enclosingInstance)
			{
				this.agent = agent;
				this.transformer = transformer;
				this.feedback = feedback;
				this.logger = logger;
				this.enclosingInstance = enclosingInstance;
			}
			private IAgent agent;
			private IDynamicInstrumentationTransformer transformer;
			private IModuleFeedbackChannel feedback;
			private ICompilerLogger logger;
			private DatabaseManager enclosingInstance;
			public DatabaseManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			/// <summary>
			/// Called on each heartbeat tick; a tick that finds any precondition missing does
			/// nothing and the check is repeated on the next tick.
			/// </summary>
			public override void  ITimestampedRunnable_execute(long nowInMillis)
			{
				IsengardServerConnectionManager connectionManager = agent.IAgent_getIsengardServerConnection();
                // All four conditions must hold: a connection manager exists, it has a connected
                // server, that server reports connected, and the transformer has a class
                // redefinition delegate.
                if (connectionManager != null && connectionManager.getConnectedServer() != null && connectionManager.getConnectedServer().isConnected() && transformer.getClassRedefinitionDelegate() != null)
                {
                    // The flag is static, so it is shared by every DatabaseManager and the
                    // delegate is added at most once even when several managers poll.
                    if (!fHasInitialized)
                    {
                        feedback.info(fModule, "Initializing Database Delegate");
                        ICompilerLog log = logger.getCompilerLog();

                        if (feedback.isDebugEnabled())
                        {
                            feedback.debug(fModule, "Adding database query delegate to agent");
                        }

                        IDynamicInstrumentationDelegate serviceDelegate = new DatabaseQueryDelegate();
                        transformer.getDynamicInstrumentationService().addServiceDelegate(serviceDelegate);
                        if (feedback.isDebugEnabled())
                        {
                            feedback.debug(fModule, "Added database query delegate to agent");
                        }
                        feedback.info(fModule, "Database Delegate initialized successfully");

                        // Set only after the delegate has been added, so an exception from
                        // addServiceDelegate leaves the flag false.
                        fHasInitialized = true;
                    }

                    // If a tick ran before the handle was assigned, the handle is still null and
                    // the close happens on a later tick instead.
                    if (fHasInitialized && behaviorHandle != null)
                    {
                        ((ICloseable)behaviorHandle).close();
                    }
                }
			}
		}
        /// <summary>
        /// Enables/disables whether the delegate will manage inheritance.
        /// </summary>
        private sealed class DeepInheritanceEnabledConfigurationProperty : BooleanConfigurationProperty
        {
            private void  InitBlock(DatabaseManager enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private DatabaseManager enclosingInstance;
            public DatabaseManager Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }
            /// <summary>
            /// Holds the last value passed to set_Renamed and stays false until that has been
            /// called.
            /// </summary>
            internal bool value_Renamed;

            /// <summary>
            /// Registers the key with kTrue as its default and logs through this manager's module.
            /// </summary>
            internal DeepInheritanceEnabledConfigurationProperty(DatabaseManager enclosingInstance, IAgent agent)
                : base(DatabaseManager.kDeepInheritanceEnablingProperty, BooleanGlue.kTrue, agent.IAgent_getModuleFeedback(), DatabaseManager.fModule, agent.IAgent_getStringLocalizer())
            {
                InitBlock(enclosingInstance);
            }

            public bool isEnabled()
            {
                return value_Renamed;
            }

            public override void set_Renamed(System.Object newValue)
            {
                // The cast throws if the configuration system passes anything other than a
                // BooleanGlue.
                value_Renamed = ((BooleanGlue)newValue).booleanValue();
            }
        }
        private DeepInheritanceEnabledConfigurationProperty fDeepInheritanceEnabledProperty;

		public DatabaseManager(IAgent agent, IDynamicInstrumentationTransformer transformer, ICompilerLogger logger, IAutoProbeConfig configRepository, System.Object instrumentation)
		{
			IModuleFeedbackChannel feedback = agent.IAgent_getModuleFeedback();
			
			if (feedback.isDebugEnabled())
			{
				feedback.debug(fModule, "Adding listener to EM");
			}
			INameChangeListener nameChangeListener = new AnonymousClassINameChangeListener(feedback, transformer, this);
			agent.IAgent_addNameChangeListener(nameChangeListener);
			if (feedback.isDebugEnabled())
			{
				feedback.debug(fModule, "Listener to EM added");
			}
			
			if (feedback.isDebugEnabled())
			{
				feedback.debug(fModule, "Adding Deep Inheritance helper to Service");
			}
            // The property is added to the configuration manager before it is read, so isEnabled
            // reflects whatever the manager set during add.
            fDeepInheritanceEnabledProperty = new DeepInheritanceEnabledConfigurationProperty(this, agent);
		    ConfigurationManager mgr = agent.IAgent_getConfigurationManager();
            mgr.add(fDeepInheritanceEnabledProperty, true);
            if (fDeepInheritanceEnabledProperty.isEnabled())
            {
                feedback.info(fModule, "Enabled support for deep inheritance");
            }
		    if (feedback.isDebugEnabled())
			{
				feedback.debug(fModule, "Helper added to Service");
			}
			// Queued last, so the listener and the configuration property are already in place
			// when registration begins.
			agent.IAgent_getSharedAsyncQueue().IExecutionQueue_addExecutableItem(new AnonymousClassIExecutableItem(agent, transformer, logger, this));
		}
		
		private void  registerDatabaseDelegate(IAgent agent, IDynamicInstrumentationTransformer transformer, ICompilerLogger logger)
		{
			IModuleFeedbackChannel feedback = agent.IAgent_getModuleFeedback();
			WaitForConnectionRunnable waitForConnectedServerRunner = new AnonymousClassWaitForConnectionRunnable(agent, transformer, feedback, logger, this);
			// Polls every 1000 ms, with the first run at the current time plus 1000 ms.
			IRegisteredBehavior behaviorHandle = agent.IAgent_getCommonHeartbeat().addBehavior(waitForConnectedServerRunner, "Waiting for Database Dynamic", true, 1000L, SystemGlue.currentTimeMillis() + 1000L);
            // Assigned after registration so the runnable can close its own behavior once the
            // delegate is added.
            waitForConnectedServerRunner.behaviorHandle = behaviorHandle; 
		}
        protected internal static bool fHasInitialized = false;

        /// <summary>
        /// Module tag attached to every log line written by this class and its nested classes.
        /// </summary>
        private static readonly Module fModule = new Module("Database Manager");
	}
}
