using System;
using System.Reflection;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.beans.remoteconfiguration;
using com.melsabex.introscope.agent.bizrecording;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.agent.environment;
using com.melsabex.introscope.agent.@extension;
using com.melsabex.introscope.agent.recording;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.install;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using KHandshakeOpcodes = com.melsabex.isengard.postofficehub.link.KHandshakeOpcodes;

namespace com.melsabex.introscope.agent.enterprise
{
	/// <summary>
	/// The agent that reports to an Enterprise Manager. After construction it names itself (from
	/// the profile, or from the application server environment), connects through the failover
	/// policy the profile describes, and reports its metrics and transaction traces each
	/// timeslice that the connection's harvest thread asks for.
	/// </summary>
	public class EnterpriseAgent : ACommonAgent, IAgentHarvester, IServerConnectionNotification
	{
		private string fHostName;
		private string fIPAddress;
		private string fProcessName;
		private bool fClonedAgent;
		private volatile string fAgentName;
		private volatile IServerConnectionManager fServerConnectionManager;
		private ListGlue fNameChangeListeners = new ArrayListGlue();
		private ListGlue fNegotiatedNameChangeListeners = new ArrayListGlue();
		private ListGlue fQueuedTransactions = new ArrayListGlue();

		/// <summary>More harvesters reported with each timeslice, after the agent's own metrics.</summary>
		protected internal static readonly ListGlue kAdditionalHarvesters = CollectionsGlue.synchronizedList(new ArrayListGlue());

		public EnterpriseAgent(AApplicationFeedbackChannel feedback, string mainClassName, IExtensionLocatorPolicy policy)
			: base(feedback, mainClassName, policy)
		{
			IndexedProperties properties = getProperties();
			fHostName = IAgent_getEnvironmentAdministrator().getHostName();
			fIPAddress = IAgent_getEnvironmentAdministrator().getIPAddress();
			fProcessName = findProcessName(properties);
			fClonedAgent = properties.getBooleanProperty(KIntroscopeConfigConstants.kClonedAgentPropertyKey, KIntroscopeConfigConstants.kClonedAgentDefaultValue);
		}

		/// <summary>
		/// The custom process name of the profile, else the name of the program's entry assembly,
		/// else the main class the shim was started with, else the profile's default process name.
		/// </summary>
		private string findProcessName(IndexedProperties properties)
		{
			string name = properties.getProperty(KIntroscopeConfigConstants.kAgentForceMainClassNamePropertyKey);
			if (String.IsNullOrEmpty(name))
			{
				Assembly entry = Assembly.GetEntryAssembly();
				name = entry == null ? null : entry.GetName().Name;
			}
			if (String.IsNullOrEmpty(name))
			{
				name = getMainClassName();
			}
			if (String.IsNullOrEmpty(name))
			{
				name = properties.getProperty(KIntroscopeConfigConstants.kAgentFallbackMainClassNamePropertyKey, KIntroscopeConfigConstants.kDefaultAgentFallbackMainClassName);
			}
			return name;
		}

		// ------------------------------------------------------------------
		// start-up

		/// <summary>Initializes, then names the agent, then goes on with what needs the name (the connection).</summary>
		public override void postConstructionInitialize()
		{
			base.postConstructionInitialize();
			string agentName = findAgentName();
			fAgentName = agentName;
			getModuleFeedback().info(sModule, "Agent name: " + agentName);
			notifyNameChangeListeners(agentName);
			doPostAgentNamingInitialization(agentName);
		}

		/// <summary>
		/// The system property the profile names, then (with auto naming on) the application
		/// server environment, then the profile's agent name, then the environment again, then
		/// "UnknownAgent".
		/// </summary>
		private string findAgentName()
		{
			IndexedProperties properties = getProperties();
			string name = null;
			string systemPropertyKey = properties.getProperty(KIntroscopeConfigConstants.kAgentNameSystemPropertyKey);
			if (systemPropertyKey != null)
			{
				name = SystemGlue.getProperty(systemPropertyKey);
			}
			if (String.IsNullOrEmpty(name) && properties.getBooleanProperty(KIntroscopeConfigConstants.kAgentAutoNamingEnabledKey, KIntroscopeConfigConstants.kDefaultAutoNamingEnabled))
			{
				int delayInSeconds = properties.getIntProperty(KIntroscopeConfigConstants.kAgentAutoNamingMaximumConnectionDelayInSeconds, KIntroscopeConfigConstants.kDefaultAgentAutoNamingMaximumConnectionDelay);
				name = getNameFromEnvironment(delayInSeconds * 1000L);
			}
			if (String.IsNullOrEmpty(name))
			{
				name = properties.getProperty(KIntroscopeConfigConstants.kAgentNamePropertyKey);
			}
			if (String.IsNullOrEmpty(name))
			{
				name = getNameFromEnvironment(0);
			}
			if (String.IsNullOrEmpty(name) || name.Trim().Length == 0)
			{
				name = KIntroscopeConfigConstants.kDefaultAgentName;
			}
			return name.Trim();
		}

		/// <summary>The name the application server callback gives; null without a callback or when it fails.</summary>
		private string getNameFromEnvironment(long maxWaitInMillis)
		{
			IAppserverEnvironmentInfoCallback callback = IAgent_getEnvironmentAdministrator().waitForAppserverEnvironmentInfoCallback(maxWaitInMillis);
			if (callback == null)
			{
				return null;
			}
			try
			{
				return callback.IAppserverEnvironmentInfoCallback_getAgentName();
			}
			catch (CallbackException e)
			{
				getModuleFeedback().warn(sModule, e.Message);
				getModuleFeedback().debug(e);
				return null;
			}
		}

		/// <summary>Connects to the Enterprise Manager under the given name.</summary>
		protected internal virtual void doPostAgentNamingInitialization(string agentName)
		{
			IServerFailoverPolicy policy = new FailoverPolicyFactory(this).getIsengardFailoverPolicy();
			IsengardServerConnectionManager manager = new IsengardServerConnectionManager(policy, fHostName, fIPAddress, fProcessName, agentName, fClonedAgent, getPreferredSerializationMode(), getModuleFeedback(), IAgent_getStringLocalizer(), IAgent_getAgentThreadFactory(), IAgent_getSharedAsyncQueue(), IAgent_getTransactionTraceController(), this, IAgent_getCommonHeartbeat(), IAgent_getConfigurationManager());
			setNewTransport(manager);
			manager.addConnectionObserver((IServerConnectionNotification) this);
			manager.addConnectionObserver(new TransactionTraceSessionObserver(IAgent_getTransactionTraceController()));
			manager.connect();
		}

		/// <summary>The isengard serialization mode the agent asks for (48: the default one).</summary>
		protected internal virtual int getPreferredSerializationMode()
		{
			return KHandshakeOpcodes.kOp_ImplicitJavaSerializeMode;
		}

		/// <summary>The agent's remote configuration service is offered on every new connection.</summary>
		public virtual void connectionUp()
		{
			IsengardServerConnectionManager manager = IAgent_getIsengardServerConnection();
			try
			{
				if (manager != null)
				{
					manager.addBean(typeof(AgentRemoteConfigurationBean), this);
				}
			}
			catch (Exception e)
			{
				getModuleFeedback().debug(sModule, "Unable to offer the remote configuration service: " + e.Message);
			}
		}

		public virtual void connectionDown()
		{
		}

		// ------------------------------------------------------------------
		// transport

		public override void setNewTransport(IServerConnectionManager manager)
		{
			object[] listeners;
			lock (fNegotiatedNameChangeListeners)
			{
				fServerConnectionManager = manager;
				listeners = fNegotiatedNameChangeListeners.toArray();
			}
			for (int i = 0; i < listeners.Length; i++)
			{
				manager.addNegotiatedNameChangeListener((INameChangeListener) listeners[i]);
			}
		}

		/// <summary>
		/// The active trace reporter's metric reporter when one is loaded (its reporter harvests
		/// the agent itself), else the server connection.
		/// </summary>
		protected internal virtual IAgentMetricReporter getAgentMetricReporter()
		{
			com.melsabex.introscope.agent.trace.TracerAdministrator tracers = IAgent_getTracerAdministrator();
			com.melsabex.introscope.agent.trace.common.ITraceReporterFramework reporter = tracers == null ? null : tracers.getTraceReporter();
			if (reporter != null && reporter.MetricReporter != null)
			{
				return reporter.MetricReporter;
			}
			return fServerConnectionManager;
		}

		public override IsengardServerConnectionManager IAgent_getIsengardServerConnection()
		{
			return fServerConnectionManager as IsengardServerConnectionManager;
		}

		public override void setMetricShutoffState(AgentMetric metric, bool isShutoff)
		{
			IServerConnectionManager manager = fServerConnectionManager;
			if (manager != null)
			{
				manager.setMetricShutoffState(metric, isShutoff);
			}
		}

		public virtual BizRecordingAdministrator getBizRecordingAdministrator()
		{
			return BizRecordingAdministrator.getBizRecordingAdministrator(this);
		}

		// ------------------------------------------------------------------
		// naming

		/// <summary>The name the server gave, else the name the agent chose, else "UnknownAgent" (before naming).</summary>
		public override string IAgent_getName()
		{
			IServerConnectionManager manager = fServerConnectionManager;
			if (manager != null)
			{
				return manager.getActualAgentName();
			}
			string name = fAgentName;
			return name == null ? KIntroscopeConfigConstants.kDefaultAgentName : name;
		}

		public override string[] IAgent_getHostProcessAgentTriplet()
		{
			return new string[]{fHostName, fProcessName, IAgent_getName()};
		}

		public override void IAgent_addNameChangeListener(INameChangeListener listener)
		{
			lock (fNameChangeListeners)
			{
				fNameChangeListeners.add(listener);
			}
		}

		public override void IAgent_removeNameChangeListener(INameChangeListener listener)
		{
			lock (fNameChangeListeners)
			{
				fNameChangeListeners.remove(listener);
			}
		}

		private void notifyNameChangeListeners(string name)
		{
			object[] listeners;
			lock (fNameChangeListeners)
			{
				listeners = fNameChangeListeners.toArray();
			}
			for (int i = 0; i < listeners.Length; i++)
			{
				((INameChangeListener) listeners[i]).INameChangeListener_nameChanged(name);
			}
		}

		/// <summary>Negotiated names come from the server; listeners added before the connection wait for it.</summary>
		public override void IAgent_addNegotiatedNameChangeListener(INameChangeListener listener)
		{
			IServerConnectionManager manager;
			lock (fNegotiatedNameChangeListeners)
			{
				fNegotiatedNameChangeListeners.add(listener);
				manager = fServerConnectionManager;
			}
			if (manager != null)
			{
				manager.addNegotiatedNameChangeListener(listener);
			}
		}

		public override void IAgent_removeNegotiatedNameChangeListener(INameChangeListener listener)
		{
			IServerConnectionManager manager;
			lock (fNegotiatedNameChangeListeners)
			{
				fNegotiatedNameChangeListeners.remove(listener);
				manager = fServerConnectionManager;
			}
			if (manager != null)
			{
				manager.removeNegotiatedNameChangeListener(listener);
			}
		}

		// ------------------------------------------------------------------
		// harvest

		public virtual int getHarvestPeriodInMillis()
		{
			return (int) Frequency.kDefaultAgentFrequencyInMillis;
		}

		public virtual void resendConstantMetricsAtNextHarvest()
		{
			IAgent_getMetricRecordingAdministrator().resendConstantMetricsAtNextHarvest();
		}

		/// <summary>
		/// Harvests every tracked accumulator (the initial and first timeslices also carry the
		/// metric definitions) and reports the timeslice; the queued transaction traces go with it
		/// when traces are harvested, else they are dropped.
		/// </summary>
		public virtual void harvest(long nowInMillis, int timesliceType, bool harvestTraces)
		{
			bool firstTimeslice = timesliceType != IAgentHarvester_Fields.kRegularTimeslice;
			TimesliceMetricSnapshot snapshot = IAgent_getMetricRecordingAdministrator().getTimesliceMetricSnapshot(firstTimeslice);
			Frequency frequency = Frequency.getFrequencyInMillis((long) getHarvestPeriodInMillis());
			ListGlue bindings = new ArrayListGlue();
			EnumerationGlue accumulators = snapshot.getAccumulators();
			while (accumulators.hasMoreElements())
			{
				IDataAccumulator accumulator = (IDataAccumulator) accumulators.nextElement();
				ATimeslicedValue[] values = accumulator.IDataAccumulator_getGatherer().IGatherer_harvestAndReset(nowInMillis);
				for (int i = 0; i < values.Length; i++)
				{
					bindings.add(new AgentMetricData(accumulator.IDataAccumulator_getMetric(), frequency, values[i]));
				}
			}
			// the values the transaction structure (hc2 tracers) gathered in this timeslice, for the metrics no accumulator above reported
			System.Collections.Generic.HashSet<string> bound = new System.Collections.Generic.HashSet<string>();
			foreach (object binding in bindings.toArray())
			{
				bound.Add(((AgentMetricData) binding).getAgentMetric().ToString(null));
			}
			AgentMetricData[] structureBindings = com.melsabex.introscope.agent.trace.hc2.MelsabexTransactionStructure.getInstance().harvestForTimeslice();
			for (int i = 0; i < structureBindings.Length; i++)
			{
				if (!bound.Contains(structureBindings[i].getAgentMetric().ToString(null)))
				{
					bindings.add(structureBindings[i]);
				}
			}
			AgentMetricData[] timeslicedBindings = (AgentMetricData[]) bindings.toArray(new AgentMetricData[bindings.size()]);
			doReportTimeslice(snapshot.getNewMetrics(), timeslicedBindings, snapshot.getDeadMetrics(), timesliceType);

			TransactionComponentData[] transactions;
			lock (fQueuedTransactions)
			{
				transactions = (TransactionComponentData[]) fQueuedTransactions.toArray(new TransactionComponentData[fQueuedTransactions.size()]);
				fQueuedTransactions.clear();
			}
			IServerConnectionManager manager = fServerConnectionManager;
			if (harvestTraces && transactions.Length > 0 && manager != null)
			{
				manager.reportTransactions(transactions);
			}
		}

		protected internal virtual void doReportTimeslice(AgentMetric[] newMetrics, AgentMetricData[] timeslicedBindings, AgentMetric[] deadMetrics, int timesliceType)
		{
			IAgentMetricReporter reporter = getAgentMetricReporter();
			if (reporter != null)
			{
				reporter.reportTimeslice(newMetrics, timeslicedBindings, deadMetrics, timesliceType);
			}
		}

		protected internal override void queueTransaction(TransactionComponentData data)
		{
			lock (fQueuedTransactions)
			{
				fQueuedTransactions.add(data);
			}
		}

		/// <summary>
		/// Hands the transaction trace sessions the server starts and ends (its updateTTFilter calls)
		/// to the transaction trace controller; the observer's other events are not its concern.
		/// </summary>
		private sealed class TransactionTraceSessionObserver : IServerConnectionObserver
		{
			private com.melsabex.introscope.agent.transactiontrace.TransactionTraceController fController;

			public TransactionTraceSessionObserver(com.melsabex.introscope.agent.transactiontrace.TransactionTraceController controller)
			{
				fController = controller;
			}

			public void agentControlAddTTFilter(ITransactionTraceFilter filter)
			{
				fController.addEMFilter(filter);
			}

			public void agentControlRemoveTTFilter(ITransactionTraceFilter filter)
			{
				fController.removeFilter(filter);
			}

			public void serverConnected()
			{
			}

			public void serverDisconnected()
			{
			}

			public void serverConnectionCycleFailed(int cycleCount)
			{
			}

			public void agentControlSetReportingState(bool report)
			{
			}

			public void agentControlStopReportingMetric(AgentMetric metric)
			{
			}

			public void agentControlStartReportingMetric(AgentMetric metric)
			{
			}
		}
	}
}
