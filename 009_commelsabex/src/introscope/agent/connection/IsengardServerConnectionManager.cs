using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.wilyassert;
using com.melsabex.isengard;
using com.melsabex.isengard.message;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.api;
using System.Collections.Generic;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.introscope.agent.recording;
using com.melsabex.util.thread;
using com.melsabex.util.task;
using com.melsabex.util.text;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties.hot;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.postofficehub.link.http.client;
using com.melsabex.util;
using com.melsabex.util.clock;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.beans;
using com.melsabex.introscope.spec.server.beans.agent;
using com.melsabex.introscope.spec.server.beans.loadbalancing;
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.spec.server.beans.properties;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.introscope.stat.blame;
using System;
using System.Text;

namespace com.melsabex.introscope.agent.connection
{
	public class IsengardServerConnectionManager:IIsengardClient, IServerConnectionManager, IMetricShutoffService, IAgentMetricReporter
	{
        // constants
        private const int kDefaultAgentBridgeCommandTimeout = 30000; // 30 seconds.

        /// <summary>
        /// List of filter types the Agent supports in Transaction Traces
        /// </summary>
        public static readonly int[] kSupportedTransactionTraceFilterTypes = KTransactionTraceConstants.kAgentTransactionTraceFilterTypes;
        
        private static readonly Module sModule = new Module("IsengardServerConnectionManager");
		
		// name of the JVM
		private volatile System.String fRequestedAgentName;
		
		// name of the JVM returned by the EM which overrides any requested name
		private volatile System.String fActualAgentName;
		
		// observers to be notified when there is a change in connection state.  This list is guaranteed not to change
		// while a notification is in process.
		private ObserverTracker fClientObservers;
		
		// handles the connection to the EM
		private ThreadGlue fConnectionThread;
		
		// runnable that acts as the connection thread.  This object creates a connection to the EM.
		// the runnable breaks off the thread and continues to monitor that connection.
		private ConnectionThread fConnectionRunnable;
		
		// handles the periodic harvest function
		private ThreadGlue fHarvestThread;
		
		// runnable that acts as the harvest thread.  This object executes the harvest of the metric system as
		// required by the EM
		private HarvestThread fHarvestRunnable;
		
		// feedback channel
		private IModuleFeedbackChannel fFeedbackChannel;
		
		private IStringLocalizer fLocalizer;
		
		private TransportConfiguration fTransportConfig;
		
		// interface used to start new threads
		private IThreadFactory fThreadFactory;
		
		// queue used to execute work detached from the agent main threads
		private IExecutionQueue fExecutionQueue;
		
		// object retaining the failover policy for the agent
		private IServerFailoverPolicy fFailoverPolicy;
		
		// object retaining the connected server information
		private ConnectedServer fConnectedServer;
		
		// queue holding messages in the reporting boundary buffer
		private ReportingQueue fReportingQueue;
		
		// queue holding miscellneous autonumous task that could not be processed right away.
		private CommandQueue fCommandQueue;
		
		// blame stack to called metric converter 
		private BlameStackToCalledMetricConverter fMetricConverter;
		
		// Transaction trace controller
		private TransactionTraceController fTransactionTraceController;
		private ListGlue fConnectionNotification;
		
		/// <summary>
		/// Prevents the reporting thread from sending data.
		/// </summary>
		private volatile bool fShouldSendData;
		/// <summary>
		/// This is static, so it is shared by every manager in the process.
		/// </summary>
		static private bool sSendHistoricalData = true;
		private ClientInfo fClientInfo;
		
		// channel between agent and server used for control messages that do not expect asynchronous acknowledgements
		private AsyncAgentControlChannel fAsyncAgentControlChannel;
		
		// channel between agent and server used for control messages that require blocking acknowledgements
		private SyncAgentControlChannel fSyncAgentControlChannel;
		
		// Bean to forward agent requests to the Agent Manager
		private IAgentBridgeService fAgentBridge;

        // Bean used to pass information to the AppMapAgentService in the isengard layer of the EM
        private IAppMapAgentService fAppMapAgentService;

        // The address of the EM we are connected to.  Synchronized via connection monitor
        private volatile ServerInstanceLocator fServerLocator;
		
		// a linked list of objects that want to be notified when the negotiated agent name changes
		private LinkedListGlue fNameChangeListeners;

        // ClassLoader Map for JULP
        private MapGlue fClassLoaderMap;
		
        /// <summary>
        /// the connection to the EM that is being established or is established
        /// </summary>
        private IsengardClientConnection fConnectionInProgress;
		
		// creates agentmgr isengard service for interacting with the server 
		// and loadbalancing capabilities
		private AgentMessageServiceRegistry fMessageServiceRegistry;
		
		// the agent harvest thread
		private IAgentHarvester fHarvester;
		
		// count of the number of commands the reporting thread has executed
		private int fCommandCount;
		
		// a stored value of the commands between watchdog checks.
		private int fWatchdogCommandCount;
		
		/// <param name="transactionTraceController"> </param>
		/// <param name="harvester"> the agent harvest thread
		/// </param>
		/// <param name="threadFactory">
		/// </param>
		/// <param name="localizer">
		/// </param>
		/// <param name="feedback">
		/// </param>
		/// <param name="executionQueue"> </param>
		/// <exception cref="com.melsabex.introscope.spec.server.beans.loadbalancing.NoCollectorAvailableException">
		/// </exception>
        public IsengardServerConnectionManager(IServerFailoverPolicy failoverPolicy, 
            String hostname, String ipAddress, String processName, String requestedAgentName,
			bool clonedAgent, int serializationMode, IModuleFeedbackChannel feedback, IStringLocalizer localizer, IThreadFactory threadFactory, IExecutionQueue executionQueue, TransactionTraceController transactionTraceController, IAgentHarvester harvester, IntervalHeartbeat heartbeat):this(failoverPolicy, hostname, ipAddress, processName, requestedAgentName, clonedAgent, serializationMode, feedback, localizer, threadFactory, executionQueue, transactionTraceController, harvester, heartbeat, null)
		{
		}

		// handle giving the agent commands access to the agent bridge
		private AgentBridgeHandle fAgentBridgeHandle = new AgentBridgeHandle();
		
		/// <summary>
		///  The constructor requires the following arguments. 
		/// </summary>
		/// <param name="hostname">
		///             the agent host name
		/// </param>
		/// <param name="ipAddress">
		///             the agent IP address
		/// </param>
		/// <param name="processName">
		///             the runtime's process name
		/// </param>
		/// <param name="requestedAgentName">
		///  the name of this agent 
		/// </param>
		/// <param name="clonedAgent">
		///  the 'clone' status of this agent 
		/// </param>
		/// <param name="serializationMode">
		///            the method of serializing data 
		/// @see TransportConfiguration 
		/// </param>
		/// <param name="feedback">
		///             the unified logging channel 
		/// </param>
		/// <param name="localizer">
		///             the string localization object 
		/// </param>
		/// <param name="transactionTraceController"> </param>
		/// <param name="harvester"> the agent harvest thread
		/// </param>
		/// <exception cref="com.melsabex.introscope.spec.server.beans.loadbalancing.NoCollectorAvailableException">
		/// </exception>
		public IsengardServerConnectionManager(IServerFailoverPolicy failoverPolicy, String hostname, String ipAddress, String processName, String requestedAgentName, bool clonedAgent, int serializationMode, IModuleFeedbackChannel feedback, IStringLocalizer localizer, IThreadFactory threadFactory, IExecutionQueue executionQueue, TransactionTraceController transactionTraceController, IAgentHarvester harvester, IntervalHeartbeat heartbeat, ConfigurationManager manager)
		{
			fFeedbackChannel = feedback;
			fLocalizer = localizer;
			fHarvester = harvester;
			// The registry needs the manager itself, so it is built before the observers below are
			// added.
			fMessageServiceRegistry = new AgentMessageServiceRegistry(feedback, this);
			fRequestedAgentName = requestedAgentName;
			
			fClientInfo = new ClientInfo(hostname, ipAddress, processName, clonedAgent);
			fTransportConfig = TransportConfiguration.getDefaultClientConfiguration();
			fTransportConfig.setSerializationMode(serializationMode);
			fExecutionQueue = executionQueue;
			fThreadFactory = threadFactory;
			fClientObservers = new ObserverTracker(feedback);
			fConnectionNotification = new LinkedListGlue();
			fNameChangeListeners = new LinkedListGlue();
			
			fTransactionTraceController = transactionTraceController;
			fFailoverPolicy = failoverPolicy;
			fReportingQueue = new ReportingQueue(manager, localizer, feedback);
			fCommandQueue = new CommandQueue(manager, threadFactory, localizer, feedback);
			// The command queue starts in the constructor, before any connection exists, but it
			// refuses commands until a connection-up.
			fCommandQueue.start();
			
			// These run synchronously on connection changes. The reporting and command queues need
			// them to start or stop their work.
			addConnectionObserver((IServerConnectionNotification)fReportingQueue);
			addConnectionObserver((IServerConnectionNotification)fCommandQueue);
			addConnectionObserver((IServerConnectionNotification)fMessageServiceRegistry);
			addNegotiatedNameChangeListener(fMessageServiceRegistry);
			
			fConnectionRunnable = new ConnectionThread(this, manager);
			fConnectionThread = threadFactory.IThreadFactory_createNewThread("Agent ServerConnection", fConnectionRunnable);
			
			fHarvestRunnable = new HarvestThread(this, fReportingQueue);
			fHarvestThread = threadFactory.IThreadFactory_createNewThread("Agent Harvest", fHarvestRunnable);
			
			fMetricConverter = BlameStackToCalledMetricConverter.getInstance();
			
			fClassLoaderMap = new HashMapGlue();
		}

        /// <summary> 
        /// addBean adds an IsengardClient bean to the existing agentManager isengard service
        /// </summary>
        /// <param name="beanClass">
        /// </param>
        /// <param name="param">
        /// </param>
        /// <exception cref="BeanActivationException">
        /// @see com.melsabex.isengard.api.IIsengardClient#addBean(java.lang.Class, java.lang.Object) 
        /// </exception>
        public virtual void addBean(Type beanClass, System.Object param)
        {
            ConnectedServer server = getConnectedServer();
            if (server != null)
            {
                server.addBean(beanClass, param);
            }
            else
            {
                throw new com.melsabex.isengard.container.BeanActivationException("No server is connected");
            }
        }

        /// <summary> 
        /// getMessageServiceRegistry retrieves the message service registry that is used by the
        /// agent manager to allos the addition of new message services after the client has connected.
        /// </summary>
        /// <returns>
        /// @see com.melsabex.isengard.api.IIsengardClient#getMessageServiceRegistry() 
        /// </returns>
        public virtual com.melsabex.isengard.container.MessageServiceRegistry getMessageServiceRegistry()
        {
            return fMessageServiceRegistry;
        }

        /// <summary> 
        /// getConnectedServer returns the information about the EM that has been connected.
        /// 
        /// <br><br> This method is synchronized via the connection monitor.</summary>
        /// <returns> the information about the EM that has been connected or <code>null</code> if no EM is connected. </returns>
        public virtual ConnectedServer getConnectedServer()
        {
            lock (this)
            {
                return fConnectedServer;
            }
        }

        /// <summary>
        /// Add a connection observation object to the connection manager.
        /// Observers will be notified when the EM connection goes up or
        /// down.
        /// </summary>
        /// <param name="observer"> An object that observes connection changes. </param>
        public virtual void addConnectionObserver(IServerConnectionObserver observer)
        {
            fClientObservers.addObserver(observer);
        }

        /// <summary>
        /// Add a connection observation object to the connection manager.
        /// Observers will be notified when the EM connection goes up and
        /// down. Unlike observers added via
        /// addConnectionObserver(IServerConnectionObserver observer),
        /// these observers do not receive notification in a manner which
        /// does not block agent's notification of others.
        /// Specifically, the calling thread will be held hostage when one of
        /// these observers is notified about a connection state change.
        /// </summary>
        /// <param name="notification">
        /// An object that observes connection changes.
        /// </param>
        public virtual void addConnectionObserver(IServerConnectionNotification notification)
        {
            // A notification added while connected receives connectionUp at once, under the
            // monitor. Notifications added here always see a matching up/down sequence.
            lock (this)
            {
                if (isConnected())
                {
                    notification.connectionUp();
                }
                fConnectionNotification.add(notification);
            }
        }

        /// <summary>
        /// Remove an object that was previously added in
        /// addConnectionObserver(ServerConnectionNotification,notification),
        /// or one that implements IServerConnectionObserver
        /// </summary>
        /// <param name="notification">The previously added observer object. </param>
        public virtual void removeConnectionObserver(IServerConnectionNotification notification)
        {
            lock (this)
            {
                fConnectionNotification.remove(notification);
            }
        }

        /// <summary> 
        /// Notifies all observers that the connection has changed 
        /// </summary>
        private void notifyListenersConnectionUp()
        {
            lock (this)
            {
                // The array snapshot is taken under the monitor, and each callback runs on the
                // calling thread while the lock is held.
                ListGlue notifications = fConnectionNotification; // lighter than an iterator, clone not required
                IServerConnectionNotification[] array = new IServerConnectionNotification[0];
                IServerConnectionNotification[] notifs = (IServerConnectionNotification[])notifications.toArray(array);
                for (int i = 0; i < notifs.Length; i++)
                {
                    notifs[i].connectionUp();
                }
            }
            // IServerConnectionObserver observers are notified afterwards on the execution queue,
            // outside the lock.
            asyncNotifyObservers(new AnonymousClassObserverAction(this));
        }

		private class AnonymousClassObserverAction:ObserverAction
		{
			public AnonymousClassObserverAction(IsengardServerConnectionManager enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(IsengardServerConnectionManager enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private IsengardServerConnectionManager enclosingInstance;
			public IsengardServerConnectionManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override void  doAction(object observer, object unused)
			{
								((IServerConnectionObserver) observer).serverConnected();
			}
		}

        /// <summary>
        /// Notifies all observers that the connection is down
        /// </summary>
        private void notifyListenersConnectionDown()
        {
            lock (this)
            {
                ListGlue notifications = fConnectionNotification; // lighter than an iterator, clone not required
                IServerConnectionNotification[] array = new IServerConnectionNotification[0];
                IServerConnectionNotification[] notifs = (IServerConnectionNotification[])notifications.toArray(array);
                for (int i = 0; i < notifs.Length; i++)
                {
                    notifs[i].connectionDown();
                }
            }
            asyncNotifyObservers(new AnonymousClassObserverAction1(this));
        }

		private class AnonymousClassObserverAction1:ObserverAction
		{
			public AnonymousClassObserverAction1(IsengardServerConnectionManager enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(IsengardServerConnectionManager enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private IsengardServerConnectionManager enclosingInstance;
			public IsengardServerConnectionManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override void  doAction(object observer, object unused)
			{
								((IServerConnectionObserver) observer).serverDisconnected();
			}
		}

        /// <summary> 
        /// connect allows the connection manager to connect to an EM if it has not yet connected to one.
        /// 
        /// If the agent has not lost its connection to the server, no action will be taken.
        /// </summary>
        public virtual void connect()
        {
            // Each thread is started only if it is not already running, so repeated calls are
            // harmless.
            if (!fConnectionThread.isAlive())
            {
                getFeedbackChannel().trace(sModule, "connect");
                fConnectionThread.start();
            }
            else
            {
                getFeedbackChannel().trace(sModule, "ServerConnection thread is alive: not connecting");
            }

            if (!fHarvestThread.isAlive())
            {
                fHarvestThread.start();
            }
        }

        /// <summary>
        /// Disconnects from the EM.
        /// </summary>
        public virtual void disconnect()
        {
            getFeedbackChannel().trace(sModule, "disconnect");
            ConnectedServer server = getConnectedServer();
            if (server != null)
            {
                // This reads the connected server a second time instead of using server, so a
                // concurrent teardown between the two reads can see null.
                getFeedbackChannel().warn(sModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Enterprise_Manager_Disconnect_Message", getConnectedServer().getServerLocator().ToString()));
                // When the teardown property is set, a disconnect from an SSL server sets a
                // process-wide shutdown flag on the HTTP tunneling client.
                bool shutdownSSLTerminal = AgentShim.getAgent().IAgent_getIndexedProperties().getBooleanProperty("agentManager.https.teardown", false);
                if (shutdownSSLTerminal && server.getServerLocator().getSSLContext() != null)
                {
                    com.melsabex.isengard.postofficehub.link.http.client.CommonsHttpTunnelingClient.sShutdown = true;
                }
            }

            serverWentAway();
        }

        /// <summary>
        /// Register a classLoader to be used in connection with the presence of ULP/JULP
        /// </summary>
        /// <param name="loaderName">The agent assigned name of the ClassLoader</param>
        /// <param name="loader">The ClassLoader to be used</param>
        public virtual void registerClassloader(String loaderName, ClassLoaderGlue loader)
        {
            lock (this)
            {
                // A class loader is always kept in the map, and it is registered with the live
                // post office only while connected. registerClassLoaders replays the map on the
                // next connection.
                if (isConnected())
                {
                    PostOfficeHub postOffice = getPostOffice().getPostOfficeHub();
                    postOffice.registerClassLoader(loader, loaderName);
                }

                fClassLoaderMap.put(loaderName, loader);
            }
        }
        
        /// <summary>
        /// De-register a ClassLoader that was previously registered
        /// </summary>
        /// <param name="loaderName"></param>
        public virtual void unregisterClassloader(String loaderName)
        {
            lock (this)
            {
                ClassLoaderGlue loader = (ClassLoaderGlue) fClassLoaderMap.remove(loaderName);
                // Only a class loader that was in the map is unregistered from the live post
                // office.
                if (loader != null && isConnected())
                {
                    PostOfficeHub postOffice = getPostOffice().getPostOfficeHub();
                    postOffice.unregisterClassLoader(loader, loaderName);
                }
            }
        }

        /// <summary>
        /// Adds an agent command to the local buffer.  The commands are executed in FIFO order.
        /// </summary>
        /// <param name="command"> a command to add to the buffer </param>
        /// <returns>true if the command was successfully added to the reporting queue</returns>
        public virtual bool addToReportingQueue(IAgentCommand command)
        {
            getFeedbackChannel().trace(sModule, "addToReportingQueue");
            return fReportingQueue.add(command, fAgentBridge);
        }


        /// <summary>
        /// Returns true if the manager is connected to a server, even if it 
        /// is not a remote Isengard EM.
        /// </summary>
        /// <returns>whether a connection to a Collector is open</returns>
        public virtual bool isConnected()
        {
            ConnectedServer connectedServer = getConnectedServer();
            return connectedServer != null && connectedServer.isConnected();
        }

        /// <summary>
        /// Returns true if the manager is connected to an Isengard EM that
        /// is in 'Managementmode'.
        /// </summary>
        /// <returns>whether a connection to a Collector is open</returns>
        public virtual bool isConnectedToPrimaryEM()
        {
            ConnectedServer connectedServer = getConnectedServer();
            return connectedServer != null && connectedServer.isConnectedToPrimaryEM();
        }

        /// <summary> 
        /// getPostOffice returns the (modified) post office used by the connection manager to communicate with
        /// the EM.  The post office provided extends the functionality of the isengard post office beyond that
        /// which is expected in vanilla agent distribution.
        /// </summary>
        /// <returns> the post office or null id the agent is not connected
        /// @see com.melsabex.isengard.util.PostOfficeUtility 
        /// </returns>
        public virtual PostOffice getPostOffice()
        {
            ConnectedServer connectedServer = getConnectedServer();
            if (connectedServer == null)
            {
                return null;
            }
            else
            {
                return connectedServer.getPostOffice();
            }
        }

        /// <summary>
        /// Notified when the isengard connection goes up.  Just because an isengard connection exists
        /// does not mean that an agent connection exists.
        /// </summary>
        public virtual void connectedToIsengardServer()
        {
            // do nothing
        }

        /// <summary>
        /// Notified when the isengard connection goes down.  This is an indication
        /// that the agent server connection has broken.
        /// </summary>
        public virtual void lostConnectionToIsengardServer()
        {
            // Sending is stopped and the channels are closed before listeners hear the connection
            // went down, so no listener can send on a dead channel.
            setStartSendingData(false);
            if (fAsyncAgentControlChannel != null)
            {
                fAsyncAgentControlChannel.close();
            }
            if (fSyncAgentControlChannel != null)
            {
                fSyncAgentControlChannel.close();
            }

            notifyListenersConnectionDown();
            // The flag is set last and tells the connection thread to start reconnecting.
            fConnectionRunnable.setLostConnection(true);
        }

        /// <summary>
        /// doInitialHandshake performs the required initial exchange of hostname, process name, agent name,
        /// setup of control channels specific to the agent
        /// </summary>
        /// <param name="connection">The isengard connection over which messages wil be passed.</param>
        /// <param name="advanced"></param>
        /// <param name="okToDisconnect"></param>
        /// <exception cref="com.melsabex.introscope.spec.server.beans.loadbalancing.NoCollectorAvailableException">when the connection is failed
        /// during the initilization handshake.</exception>
        private void doInitialHandshake(IsengardClientConnection connection, bool advanced, bool okToDisconnect)
        {
            // The order matters: the bridge service needs both channels' addresses, registration
            // needs the bridge, and handleClientReadyToSendData must come last.
            try
            {
                fAsyncAgentControlChannel = new AsyncAgentControlChannel(this, connection.getPostOffice());
                fSyncAgentControlChannel = new SyncAgentControlChannel(this, connection.getPostOffice());

                IAgentManager agentManager = (IAgentManager) MessageServiceFactory.getService(connection.getPostOffice(), typeof(IAgentManager));
                MessageServiceInfo bridgeInfo = agentManager.createNewAgentBridgeService(fAsyncAgentControlChannel.getPipeAddress(), fSyncAgentControlChannel.getServiceInfo());
                // The bridge is looked up through getPostOffice(), which resolves through
                // fConnectedServer. That field must already be set to this connection before the
                // handshake runs.
                fAgentBridge = (IAgentBridgeService) MessageServiceFactory.getService(getPostOffice(), typeof(IAgentBridgeService), bridgeInfo);
                fAgentBridgeHandle.Bridge = fAgentBridge;
                fAgentBridgeHandle.Manager = this;

                fAppMapAgentService = (IAppMapAgentService)MessageServiceFactory.getService(getPostOffice(), typeof(IAppMapAgentService));
                // The EM may return a different name. fActualAgentName is set before name-change
                // listeners are queued, so they see the negotiated name.
                fActualAgentName = fAgentBridge.handleRegisterAgent(fClientInfo.getHostName(), fClientInfo.getIPAddress(), fClientInfo.getProcessName(), fRequestedAgentName, fClientInfo.isClonedAgent(), okToDisconnect, fServerLocator.getSocketType(), getSupportedTransactionTraceFilterTypes());
                listenForTTSamplingRate();
                if (!fRequestedAgentName.Equals(getActualAgentName()))
                {
                    negotiatedNameChanged(fActualAgentName);
                    getFeedbackChannel().warn(sModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_JIP_Protocol_Reassigned_Agent_Name_Message", fRequestedAgentName, getActualAgentName()));
                }
                fAgentBridge.handleClientReadyToSendData();
            }
            catch (System.Exception cnae)
            {
                getFeedbackChannel().debug(sModule, getStringLocalizer().IStringLocalizer_getLocalizedString("Agent_Isengard_Protocol_Handshake_Exception_Message"));
                getFeedbackChannel().debug(cnae);
                if (fAsyncAgentControlChannel != null)
                {
                    fAsyncAgentControlChannel.close();
                }
                if (fSyncAgentControlChannel != null)
                {
                    fSyncAgentControlChannel.close();
                }

                throw new NoCollectorAvailableException();
            }
        }

        private int[] getSupportedTransactionTraceFilterTypes()
        {
            // This converts the controller's boxed integer list into the int array sent at
            // registration.
            ListGlue transactionTraceFilterTypeList = new ArrayListGlue(fTransactionTraceController.getSupportedTransactionTraceFilterTypes());

            int[] types = new int[transactionTraceFilterTypeList.size()];
            for (int i = 0; i < types.Length; i++)
            {
                types[i] = ((IntegerGlue)transactionTraceFilterTypeList.getValue(i)).intValue();
            }
            return types;
        }

		/// <summary> looks at the sampling rate property and seeds the controller with the values at connection
		/// start up.
        /// </summary>
        private void listenForTTSamplingRate()
		{
			// The EM's sampling properties are applied only when the agent has not configured
			// transaction tracing itself.
			if (!fTransactionTraceController.isTransactionTracingSetInAgent())
			{
				IPropertyService propertyService = (IPropertyService) MessageServiceFactory.getService(getPostOffice(), typeof(IPropertyService));
				long intervalInSeconds;
				String intervalProperty = propertyService.getProperty("introscope.agent.transactiontracer.sampling.interval.seconds");
				if (intervalProperty != null && intervalProperty.Length > 0)
				{
					// A non-numeric property value throws here, and the whole handshake then fails
					// with NoCollectorAvailableException. Missing or empty values fall back to 120
					// seconds and 1 trace per interval.
					intervalInSeconds = IntegerGlue.parseInt(intervalProperty);
				}
				else
				{
					intervalInSeconds = 120L;
				}
				int countPerInterval;
				String countProperty = propertyService.getProperty("introscope.agent.transactiontracer.sampling.perinterval.count");
				if (countProperty != null && countProperty.Length > 0)
				{
					countPerInterval = IntegerGlue.parseInt(countProperty);
				}
				else
				{
					countPerInterval = 1;
				}
				
				fTransactionTraceController.setTTSamplingProperties(intervalInSeconds, countPerInterval);
			}
		}

        /// <summary>
        /// getClientInfo returns the information about this client that has been passed to the EM.
        /// </summary>
        /// <returns> information about this client
        /// @see ClientInfo </returns>
		internal virtual ClientInfo getClientInfo()
		{
			return fClientInfo;
		}

        /// <summary> connectInternal attempts to connect to the EM
        /// 
        /// The method will sleep until the processing is complete.
        /// From an agent connection thread, the caller should expect that this method will return some time after calling
        /// serverWentAway.  Specifically, serverWentAway should never happen as a direct result of connectInternal.</summary>
        /// <param name="serverLocator"> </param>
        /// <param name="isLoadBalanced"></param>
        /// <returns> the ReconnectInfo that a Collector may have provided that contains a new server to connect to instead. </returns>
        internal virtual ReconnectInfo connectInternal(ServerInstanceLocator serverLocator, bool isLoadBalanced)
		{
			getFeedbackChannel().trace(sModule, "connectInternal");
			// fServerLocator is set before connecting, so getCurrentServer() and the handshake
			// report this target even if the attempt fails.
			fServerLocator = serverLocator;
			IndexedProperties props = AgentShim.getAgent().IAgent_getIndexedProperties();
			fConnectionInProgress = new IsengardClientConnection(getTransportConfig(), serverLocator, null, getThreadFactory(), getFeedbackChannel(), props, this);
			IsengardClientConnection localConnection = fConnectionInProgress;
			try
			{
				localConnection.connect();
				// Class loaders registered while disconnected are replayed into each new post
				// office.
				registerClassLoaders(localConnection.getPostOffice());
				
				// fConnectedServer is published under the monitor before the handshake. From this
				// point isConnected() can return true even though no agent registration exists
				// yet.
				lock (this)
				{
					fConnectedServer = new ConnectedServer(localConnection, getFailoverPolicy(), fServerLocator);
					// Resetting the watchdog baseline on each new connection keeps the first check
					// from comparing against a count taken on the old connection.
					fWatchdogCommandCount = 0;
				}
				
				// If the agent is not yet available, a metric count of 0 is sent to the load
				// balancer.
				int count = 0;
                try
                {
                    count = AgentShim.getAgent().IAgent_getMetricRecordingAdministrator().getMetricCount();
                }
                catch (AgentNotAvailableException)
                {
                }

                ILoadBalancer loadBalancer = (ILoadBalancer) MessageServiceFactory.getServiceSafe(localConnection.getPostOffice(), typeof(ILoadBalancer));
				ReconnectInfo reconnectInfo = null;
				
				// The loop retries until the load balancer answers. A WaitException with a wait
				// time of 0 or less retries at once, and an interrupt during the sleep is
				// swallowed, so the thread keeps retrying.
				while (true)
				{
					try
					{
						reconnectInfo = loadBalancer.getCollectorToReconnectTo(fClientInfo.getHostName(), fClientInfo.getProcessName(), fRequestedAgentName, count, serverLocator.getSocketType());
						break;
					}
					catch (WaitException waitex)
					{
						getFeedbackChannel().verbose(sModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Enterprise_Manager_Connection_Wait_Message", Convert.ToString(waitex.getWaitTime()), getConnectedServer().getServerLocator().ToString()));
						if (waitex.getWaitTime() > 0)
						{
							try
							{
								ThreadGlue.sleep(waitex.getWaitTime());
							}
							catch (System.Threading.ThreadInterruptedException)
							{
							}
						}
					}
				}
				
				// A non-null result means the collector redirected the agent elsewhere. The method
				// returns before the handshake and without notifying listeners, and leaves
				// fConnectedServer pointing at this connection.
				if (reconnectInfo != null)
				{
					// this metric bounce will prevent the agent from coming up under a different name than it
					// would have originally.  It will be deleted by the EM once the agent checks in the metrics
					// under the new name
					return reconnectInfo;
				}

                fTransactionTraceController.restartRecording();
				
				doInitialHandshake(localConnection, false, isLoadBalanced);
				
				getFeedbackChannel().info(sModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_JIP_Protocol_Connection_Successful_Message", getCurrentServer().ToString(), fClientInfo.getHostName(), fClientInfo.getProcessName(), getActualAgentName()));
				
				notifyListenersConnectionUp();
				return null;
			}
			catch (System.Exception ex)
			{
				// Any failure after the transport connected tears down this attempt's connection,
				// then rethrows to the connection thread.
				localConnection.tearDownConnection();
                throw ex;
			}
		}

	    /// <summary> 
        /// Initial loadbalancing connection to an Isengard manager.
        /// 
        /// The method will sleep until the processing is complete.
        /// From an agent connection thread, the caller should expect that this method will return some time after calling
        /// serverWentAway.  Specifically, serverWentAway should never happen as a direct result of connectInternal.
        /// </summary>
        /// <param name="serverLocator"> </param>
        /// <param name="hasFallbacks"></param>
        /// 
        /// <returns> the ReconnectInfo that a Collector may have provided that contains a new server(s) to connect to instead. </returns>
        /// 
        /// <remarks> virtual for unit testing purposes </remarks>
        internal virtual AdvancedReconnectInfo connectInternalAdvanced(
	        ServerInstanceLocator serverLocator, bool hasFallbacks)
		{
			getFeedbackChannel().trace(sModule, "connectInternalAdvanced");
			fServerLocator = serverLocator;
			IndexedProperties props = AgentShim.getAgent().IAgent_getIndexedProperties();
			String agentCredential = props.getProperty("agentManager.credential");
			fConnectionInProgress = new IsengardClientConnection(getTransportConfig(), serverLocator, agentCredential,  getThreadFactory(), getFeedbackChannel(), props, this);
			IsengardClientConnection localConnection = fConnectionInProgress;
			
			try
			{
				localConnection.connect();
				
				registerClassLoaders(localConnection.getPostOffice());
				
				lock (this)
				{
					fConnectedServer = new ConnectedServer(localConnection, getFailoverPolicy(), fServerLocator);
					fWatchdogCommandCount = 0;
				}
				
				int count = 0;
                try
                {
                    count = AgentShim.getAgent().IAgent_getMetricRecordingAdministrator().getMetricCount();
                }
                catch (AgentNotAvailableException)
                {
                }

				ILoadBalancer loadBalancer = (ILoadBalancer) MessageServiceFactory.getServiceSafe(localConnection.getPostOffice(), typeof(ILoadBalancer));
				AdvancedReconnectInfo reconnectInfo = null;
				
				while (true)
				{
					try
					{
						reconnectInfo = loadBalancer.getCollectorReconnectList(fClientInfo.getHostName(), fClientInfo.getIPAddress(), fClientInfo.getProcessName(), fRequestedAgentName, count, serverLocator.getSocketType(), hasFallbacks);
						break;
					}
					catch (WaitException waitex)
					{
                        getFeedbackChannel().verbose(sModule, (getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Enterprise_Manager_Connection_Wait_Message", Convert.ToString(waitex.getWaitTime()), getConnectedServer().getServerLocator().ToString())));
						if (waitex.getWaitTime() > 0)
						{
							try
							{
								ThreadGlue.sleep(waitex.getWaitTime());
							}
							catch (System.Threading.ThreadInterruptedException)
							{
							}
						}
					}
				}

                // reconnectInfo cannot be null here, because the loop only exits after a
                // successful call. If the load balancer returns null, the resulting exception
                // tears the connection down.
                bool sendData = reconnectInfo.getAllowSend();
                //Perform post handshake initialization.
                doInitialize(localConnection, loadBalancer, sendData);
				return reconnectInfo;
			}
			catch (System.Exception ex)
			{
				localConnection.tearDownConnection();
			    // The failure is wrapped in a new exception with the original attached as the
			    // inner exception, so callers must inspect the inner exception for the original
			    // type.
			    throw new System.Exception(ex.Message, ex);
			}
		}

        /// <summary> Do the actual inialization of the agent with the load balancer and the ELP.  Drop the agent from the LP
        /// if the EM manager agent is not in a state to connect and therefore will not be connecting later.
        /// </summary>
        /// <param name="localConnection"></param>
        /// <param name="loadBalancer"></param>
        /// <param name="sendData"></param>
        private void doInitialize(IsengardClientConnection localConnection, ILoadBalancer loadBalancer, bool sendData)
        {
            // Recording restarts on every connection attempt, even when the handshake is skipped
            // because sending is not allowed.
            fTransactionTraceController.restartRecording();

            // Without send permission there is no handshake, so the control channels and
            // fAgentBridge remain from any previous connection, or stay null.
            if (sendData)
            {
                doInitialHandshake(localConnection, true, true);
            }
            // Sending is enabled only after the handshake has set up the control channels. Sending
            // data before that would stall the agent manager threads.
            setStartSendingData(sendData);
            //Notification must come after doInitialHandshake because the listeners need to be able to send data.

            //We must notify observers about a connection up because charges want it.  However,
            //doInitialHandshake is the thing that sets up the control channel.  If we send data before that,
            //we will hang up the other agent manager threads.
            notifyListenersConnectionUp();

            // If the EM has not yet returned a name, the requested name is used to register with
            // the load balancer.
            string agentName = fActualAgentName == null ? fRequestedAgentName : fActualAgentName;
            String qualifiedAgentName = getQualifiedAgentName(fClientInfo.getHostName(), fClientInfo.getProcessName(), agentName);

            //register agent callback
            LoadBalancerNotificationCallback agentStatusCallback = new LoadBalancerNotificationCallback(
                localConnection.getPostOffice(), new LoadBalancerNotificationListener(this));
            // The callback is created on this connection's post office. Its updates reach the
            // failover policy and the connection thread through LoadBalancerNotificationListener.
            loadBalancer.registerLoadBalancerNotification(agentStatusCallback, qualifiedAgentName);

            getFeedbackChannel().info(sModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_JIP_Protocol_Advanced_Connection_Successful_Message", getCurrentServer().ToString(), fClientInfo.getHostName(), fClientInfo.getProcessName(), agentName, Convert.ToString(sendData)));
        }

        /// <summary> getQualifiedAgentName provides a formatted string of the <code>host</code>, <code>jvmName</code> and
        /// <code>agentName</code> separated by '|' characters for logging and diagnostic purposes.
        /// 
        /// @return the qualified name of the agent
        /// </summary>
        /// <param name="agentHost"></param>
        /// <param name="agentProcess"></param>
        /// <param name="agentName"></param>
        /// <returns></returns>
        private String getQualifiedAgentName(String agentHost, String agentProcess, String agentName)
        {
            String delimiter = "|";
            StringBuilder builder = new StringBuilder();

            builder.Append(agentHost);
            builder.Append(delimiter);
            builder.Append(agentProcess);
            builder.Append(delimiter);
            builder.Append(agentName);

            return builder.ToString();
        }

        /// <summary> Add the existing ClassLoaders to the new postOffice.
        /// 
        /// </summary>
        /// <param name="po">The postOffice to add the ClassLoaders to</param>
        private void registerClassLoaders(PostOffice po)
        {
            lock (this)
            {
                PostOfficeHub postOfficeHub = po.getPostOfficeHub();
                IteratorGlue it = fClassLoaderMap.entrySet().iterator();
                while (it.hasNext())
                {
                    MapEntryGlue me = (MapEntryGlue)it.next();
                    postOfficeHub.registerClassLoader((ClassLoaderGlue)me.getValue(), (System.String)me.getKey());
                }

            }
        }

        /// <summary> Tear down connection to EM.
        /// 
        /// <br><br/> This method is synchronized via the connection monitor.
        /// 
        /// </summary>
		internal virtual void  serverWentAway()
		{
			getFeedbackChannel().trace(sModule, "serverWentAway");
			lock (this)
			{
				// fConnectionInProgress is torn down only if a connected server exists. An attempt
				// that has not yet published fConnectedServer is left to its own error handling.
				if (isConnected())
				{
					getFeedbackChannel().warn(sModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_JIP_Protocol_Connection_Lost_Message", fConnectionInProgress.getClientTransportString()));
					fConnectionInProgress.tearDownConnection();
					fConnectionInProgress = null;
				}
			}
			getFeedbackChannel().trace(sModule, "serverWentAway after tearing down connection");
		}
		
        /// <summary>
        /// Enables or disables sending data to the Enterprise Manager. When sending is
        /// turned on while offline buffering is active, constant metrics are resent
        /// at the next harvest.
        /// </summary>
		internal virtual void setStartSendingData(bool sendData)
		{
			// Constant metrics are queued for resending only on a false-to-true transition, and
			// only when offline buffering is on and the initial timeslice has already gone out.
			// This matters after a reconnect, when the EM may not have the constants from before.
			if (sendData && !fShouldSendData && !fReportingQueue.isWaitingForInitialTimeSlice() && fReportingQueue.isBufferingWhileOffline())
			{
				// if we are reconnecting we will send all the historical metrics, also 
				// we need to resend constant metrics because on startup we may not have added some text
				// constants and our action throttle constants (map from throttle IDs to metric identifiers)
				// because we didn't want to send these until the agent is fully set up anyway
				fHarvester.resendConstantMetricsAtNextHarvest();
			}
			// This flag is volatile and written without the lock, so the reporting thread sees the
			// change on its next check.
			fShouldSendData = sendData;
		}

        /// <summary>
        /// Provides a quick method for determining if data should be sent
        /// </summary>
        /// <returns> true only if we're sending data.</returns>
        public virtual bool shouldSendData()
		{
			return fShouldSendData;
		}

        /// <summary>
        /// Send the accumulated data to Enterprise Manager. 
        /// 
        /// This method should only be called from the reporting thread
        /// </summary>
        /// <returns>
        /// true if more commands exist in the reporting queue awaiting processing. 
        /// </returns>
		internal virtual bool sendNextItem()
		{
			getFeedbackChannel().trace(sModule, "sendNextItem");
			bool moreToSend = fReportingQueue.handleNextAgentCommand();
			lock (this)
			{
				// The count is incremented under the monitor because watchDog reads it under the
				// same lock.
				fCommandCount ++;
			}
			return moreToSend;
		}

        /// <summary>
        /// Receipt of the negotiated agent name from the EM
        /// </summary>
        /// <param name="agentName">the name (possibly different than the desired
        /// name of this agent instance)</param>
		internal virtual void  handleReceiveActualAgentName(String agentName)
		{
			fActualAgentName = agentName;
			
			negotiatedNameChanged(agentName);
			
			getFeedbackChannel().info(sModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_JIP_Protocol_Actual_Agent_Name_Change_Message", getActualAgentName()));
		}

        /// <summary>
        /// Notify observers that the given metric is (no longer) "shut off"
        /// </summary>
        /// <param name="metric"></param>
        /// <param name="isShutoff"></param>
        internal virtual void tellObserversAboutMetricShutoff(AgentMetric metric, bool isShutoff)
        {
            getFeedbackChannel().trace(sModule, "tellObserversAboutMetricShutoff : metric = " + metric.ToString(null) + " ; isShutoff = " + isShutoff.ToString());
            ObserverAction action = null;
            if (isShutoff)
            {
                action = new AnonymousClassObserverAction2(metric, this);
            }
            else
            {
                action = new AnonymousClassObserverAction3(metric, this);
            }
            asyncNotifyObservers(action);
        }

		private class AnonymousClassObserverAction2:ObserverAction
		{
			public AnonymousClassObserverAction2(AgentMetric metric, IsengardServerConnectionManager enclosingInstance)
			{
				InitBlock(metric, enclosingInstance);
			}
			private void  InitBlock(AgentMetric metric, IsengardServerConnectionManager enclosingInstance)
			{
				this.metric = metric;
				this.enclosingInstance = enclosingInstance;
			}
			private AgentMetric metric;
			private IsengardServerConnectionManager enclosingInstance;
			public IsengardServerConnectionManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override void  doAction(object observer, object unused)
			{
				IServerConnectionObserver mso = (IServerConnectionObserver) observer;
				mso.agentControlStopReportingMetric(this.metric);
			}
		}

		private class AnonymousClassObserverAction3:ObserverAction
		{
			public AnonymousClassObserverAction3(AgentMetric metric, IsengardServerConnectionManager enclosingInstance)
			{
				InitBlock(metric, enclosingInstance);
			}
			private void  InitBlock(AgentMetric metric, IsengardServerConnectionManager enclosingInstance)
			{
				this.metric = metric;
				this.enclosingInstance = enclosingInstance;
			}
			private AgentMetric metric;
			private IsengardServerConnectionManager enclosingInstance;
			public IsengardServerConnectionManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override void  doAction(object observer, object unused)
			{
				IServerConnectionObserver mso = (IServerConnectionObserver) observer;
				mso.agentControlStartReportingMetric(this.metric);
			}
		}

        /// <summary> Notify observers of a request to add or remove a filter.</summary>
        /// <param name="filter"></param>
        /// <param name="add"></param>
		internal virtual void  tellObserversToUpdateTTFilter(ITransactionTraceFilter filter, bool add)
		{
		    ObserverAction action = null;
			if (add)
			{
				getFeedbackChannel().trace(sModule, "tellObserversToAddTransactionTraceFilter");
                action = new AnonymousClassObserverAction4(filter, this);
			}
			else
			{
				getFeedbackChannel().trace(sModule, "tellObserversToRemoveTransactionTraceFilter");
                action = new AnonymousClassObserverAction5(filter, this);
			}
			asyncNotifyObservers(action);
		}

		private class AnonymousClassObserverAction4:ObserverAction
		{
			public AnonymousClassObserverAction4(ITransactionTraceFilter filter, IsengardServerConnectionManager enclosingInstance)
			{
				InitBlock(filter, enclosingInstance);
			}
			private void  InitBlock(ITransactionTraceFilter filter, IsengardServerConnectionManager enclosingInstance)
			{
				this.filter = filter;
				this.enclosingInstance = enclosingInstance;
			}
			private ITransactionTraceFilter filter;
			private IsengardServerConnectionManager enclosingInstance;
			public IsengardServerConnectionManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override void  doAction(object observer, object unused)
			{
				IServerConnectionObserver mso = (IServerConnectionObserver) observer;
				mso.agentControlAddTTFilter(this.filter);
			}
		}


		private class AnonymousClassObserverAction5:ObserverAction
		{
			public AnonymousClassObserverAction5(ITransactionTraceFilter filter, IsengardServerConnectionManager enclosingInstance)
			{
				InitBlock(filter, enclosingInstance);
			}
			private void  InitBlock(ITransactionTraceFilter filter, IsengardServerConnectionManager enclosingInstance)
			{
				this.filter = filter;
				this.enclosingInstance = enclosingInstance;
			}
			private ITransactionTraceFilter filter;
			private IsengardServerConnectionManager enclosingInstance;
			public IsengardServerConnectionManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override void  doAction(object observer, object unused)
			{
				IServerConnectionObserver mso = (IServerConnectionObserver) observer;
				mso.agentControlRemoveTTFilter(this.filter);
			}
		}

        /// <summary>
        /// Notify observers of enabling change.
        /// </summary>
        /// <param name="isEnabled"></param>
        internal virtual void tellObserversAboutEnablingChange(bool isEnabled)
        {
            getFeedbackChannel().trace(sModule, "tellObserversAboutEnablingChange : isEnabled = " + isEnabled.ToString());
            asyncNotifyObservers(new AnonymousClassObserverAction6(isEnabled, this));
        }

		private class AnonymousClassObserverAction6:ObserverAction
		{
			public AnonymousClassObserverAction6(bool isEnabled, IsengardServerConnectionManager enclosingInstance)
			{
				InitBlock(isEnabled, enclosingInstance);
			}
			private void  InitBlock(bool isEnabled, IsengardServerConnectionManager enclosingInstance)
			{
				this.isEnabled = isEnabled;
				this.enclosingInstance = enclosingInstance;
			}
			private bool isEnabled;
			private IsengardServerConnectionManager enclosingInstance;
			public IsengardServerConnectionManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override void  doAction(object observer, object unused)
			{
				IServerConnectionObserver crso = (IServerConnectionObserver) observer;
				crso.agentControlSetReportingState(isEnabled);
			}
		}


        /// <summary>
        /// Notify observers that the agent has failed to connect to the server on a server connection cycle
        /// </summary>
        ///<param name="cycleCount">cycle number that this attempt failed</param>
        internal virtual void tellObserversAboutFailedConnectionCycle(int cycleCount)
        {
            getFeedbackChannel().trace(sModule, "tellObserversAboutFailedConnectionCycle");
            asyncNotifyObservers(new AnonymousClassObserverAction7(cycleCount, this));
        }

		private class AnonymousClassObserverAction7:ObserverAction
		{
			public AnonymousClassObserverAction7(int cycleCount, IsengardServerConnectionManager enclosingInstance)
			{
				InitBlock(cycleCount, enclosingInstance);
			}
			private void  InitBlock(int cycleCount, IsengardServerConnectionManager enclosingInstance)
			{
				this.cycleCount = cycleCount;
				this.enclosingInstance = enclosingInstance;
			}
			private int cycleCount;
			private IsengardServerConnectionManager enclosingInstance;
			public IsengardServerConnectionManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public override void  doAction(object observer, object unused)
			{
				IServerConnectionObserver mso = (IServerConnectionObserver) observer;
				mso.serverConnectionCycleFailed(cycleCount);
			}
		}

        /// <summary>
        /// Returns the collector failover policy used by the manager
        /// </summary>
        /// <returns></returns>
		internal virtual IServerFailoverPolicy getFailoverPolicy()
		{
			return fFailoverPolicy;
		}

        /// <summary>
        /// Returns the feedback channel used for logging
        /// </summary>
        /// <returns></returns>
		internal virtual IModuleFeedbackChannel getFeedbackChannel()
		{
			return fFeedbackChannel;
		}

        /// <summary>
        /// Get the localizer
        /// </summary>
        /// <returns></returns>
		internal virtual IStringLocalizer getStringLocalizer()
		{
			return fLocalizer;
		}

        /// <summary>
        /// Get the current server URL
        /// </summary>
        /// <returns></returns>
		internal virtual ServerInstanceLocator getCurrentServer()
		{
			return fServerLocator;
		}

        /// <summary>
        /// Get the transport configuration
        /// </summary>
        /// <returns></returns>
		public virtual TransportConfiguration getTransportConfig()
		{
			return fTransportConfig;
		}

        /// <summary>
        /// Get the thread factory
        /// </summary>
        /// <returns></returns>
		private IThreadFactory getThreadFactory()
		{
			return fThreadFactory;
		}

        /// <summary>
        /// Notify observers of a specific observer event in the background
        /// </summary>
        /// <param name="action">the event to notify</param>
		internal virtual void asyncNotifyObservers(ObserverAction action)
		{
			// Observer callbacks run on the shared execution queue, so a slow observer does not
			// block the connection thread.
			getExecutionQueue().IExecutionQueue_addExecutableItem(
                new AsyncObserverCallback(this, action));
		}

        /// <summary>
        /// Notify observers in the current thread.
        /// </summary>
        /// <param name="action">the event to notify for</param>
		internal virtual void syncNotifyObservers(ObserverAction action)
		{
			fClientObservers.forEachObserverDo(action, null);
		}

		public virtual String getActualAgentName()
		{
            // Both null and empty negotiated names fall back to the requested name.
            if (!String.IsNullOrEmpty(fActualAgentName))
			{
				return fActualAgentName;
			}
			else
			{
				return fRequestedAgentName;
			}
		}
		
		public virtual void  addNegotiatedNameChangeListener(INameChangeListener listener)
		{
			lock (this)
			{
				fNameChangeListeners.add(listener);
				// A listener added after a name was negotiated receives it on the execution queue
				// rather than waiting for the next change.
				if (fActualAgentName != null)
				{
                    fExecutionQueue.IExecutionQueue_addExecutableItem(new NotifyNameChange(this, listener, fActualAgentName));
				}
			}
		}
		
		public virtual void  removeNegotiatedNameChangeListener(INameChangeListener listener)
		{
			lock (this)
			{
				fNameChangeListeners.remove(listener);
			}
		}
		
		///  Needs to be public for TransactionTracerController, called indirectly. 
		public virtual void negotiatedNameChanged(String name)
		{
			lock (this)
			{
				IteratorGlue listenerItr = fNameChangeListeners.iterator();
				while (listenerItr.hasNext())
				{
                    // Every listener receives getActualAgentName(), which falls back to the
                    // requested name when the negotiated name is empty.
                    fExecutionQueue.IExecutionQueue_addExecutableItem(new NotifyNameChange(this, (INameChangeListener)listenerItr.next(), this.getActualAgentName()));
				}
			}
		}
		
		// <--- IServerConnectionManager methods
		
		// IAgentMetricReporter methods --->
		
		///  transactions. 
		public virtual void reportTransactions(TransactionComponentData[] transactions)
		{
			getFeedbackChannel().trace(sModule, "reportTransactions");
			addToReportingQueue(new TransactionAgentCommand(fAgentBridgeHandle, transactions));
		}
		
		public virtual void  reportTransactionsINTERNAL(TransactionComponentData[] transactions)
		{
			new TransactionAgentCommand(fAgentBridgeHandle, transactions).handleAgentCommand();
		}
		

        /// <summary>
        /// time-sliced metrics 
        /// </summary>
        /// <param name="newMetrics"></param>
        /// <param name="timeslicedBindings"></param>
        /// <param name="deadMetrics"></param>
        /// <param name="timesliceType"></param>
		public virtual void reportTimeslice(AgentMetric[] newMetrics, AgentMetricData[] timeslicedBindings, AgentMetric[] deadMetrics, int timesliceType)
		{
            List<AgentMetric> allDeadMetrics = new List<AgentMetric>();
			getFeedbackChannel().trace(sModule, "reportTimeslice, timeslice type =" + timesliceType);
			// Called-metric bindings are derived from the blame stacks in the raw bindings and are
			// always appended after them.
			AgentMetricData[] calledMetricBindings = fMetricConverter.generateBlamedMetricBindingsNonSync(getFeedbackChannel(), timeslicedBindings);
			if (deadMetrics != null && deadMetrics.Length != 0)
			{
				allDeadMetrics.AddRange(deadMetrics);
			}
			AgentMetricData[] allBindings = null;
			try
			{
				allBindings = getAllBindings(timeslicedBindings, calledMetricBindings);
			}
			catch (System.Exception ex)
			{
				fFeedbackChannel.error("An error occurred while filtering metrics");
				fFeedbackChannel.verbose(ex);
				allBindings = (AgentMetricData[]) ArrayUtilities.append(timeslicedBindings, calledMetricBindings, typeof(AgentMetricData));
			}
			// The initial timeslice is never queued: it neither passes through the calculator
			// service nor reaches the EM.
			if (timesliceType != IAgentHarvester_Fields.kInitialTimeslice)
			{
				IAgentMetricCalculatorService agentCalculatorService = AgentShim.getAgent().IAgent_getAgentCalculatorService();
				if (agentCalculatorService != null)
				{
					allBindings = agentCalculatorService.processTimeslice(allBindings);
					AgentMetric[] calcDeadMetrics = agentCalculatorService.computeDeadMetrics();
					if (calcDeadMetrics != null && calcDeadMetrics.Length != 0)
					{
						allDeadMetrics.AddRange(calcDeadMetrics);
					}
				}
				// When neither source produced dead metrics, the original argument is passed on,
				// which may be null or empty.
				AgentMetric[] reportedDeadMetrics = allDeadMetrics.Count != 0 ? allDeadMetrics.ToArray() : deadMetrics;
				// Only the first timeslice type is flagged as initial to the command; every other
				// type is sent as false.
				addToReportingQueue(new TimesliceAgentCommand(fAgentBridgeHandle, allBindings, reportedDeadMetrics, timesliceType == IAgentHarvester_Fields.kFirstTimeslice));
			}
		}
		
		private AgentMetricData[] getAllBindings(AgentMetricData[] timeslicedBindings, AgentMetricData[] calledBindings)
		{
			MapGlue nonCountedTimesliceMapping = null;
			AgentMetricData[] allBindings;
			int removeCount = 0;
			for (int i = 0; i < timeslicedBindings.Length; i++)
			{
				ATimeslicedValue val = timeslicedBindings[i].getTimeslicedValue();
				// Only integer aggregating fluctuating counters are merged; every other binding
				// passes through untouched. The first occurrence of a metric keeps its slot and
				// later duplicates are nulled out, so the order of distinct metrics is preserved.
				if (isSpecialCaseTimeslice(val))
				{
					if (nonCountedTimesliceMapping == null)
					{
						nonCountedTimesliceMapping = new HashMapGlue(2);
					}
					AgentMetric am = timeslicedBindings[i].getAgentMetric();
					CachedTimesliceInfo currentVals = (CachedTimesliceInfo) nonCountedTimesliceMapping.getValue(am);
					if (currentVals == null)
					{
						currentVals = new CachedTimesliceInfo(i, timeslicedBindings[i], val.GetType());
						nonCountedTimesliceMapping.put(am, currentVals);
					}
					else
					{
						removeCount++;
						// Nulling the duplicate in place changes the caller's timeslicedBindings
						// array. removeCount tracks how many slots must be skipped when the
						// compacted result is built.
						timeslicedBindings[i] = null;
					}
					// The first occurrence is added here as well, so each cached entry holds every
					// value for its metric, the kept one included.
					currentVals.timeslices.add(val);
				}
			}
			// With no duplicates the arrays are joined as they are, and any special-case value is
			// left unaggregated even though an entry was cached for it.
			if (removeCount == 0)
			{
				allBindings = (AgentMetricData[]) ArrayUtilities.append(timeslicedBindings, calledBindings, typeof(AgentMetricData));
			}
			else
			{
				IteratorGlue nonCountedIterator = nonCountedTimesliceMapping.values().iterator();
				while (nonCountedIterator.hasNext())
				{
					CachedTimesliceInfo cachedVal = (CachedTimesliceInfo) nonCountedIterator.next();
					ATimeslicedValue newVal = cachedVal.aggregate();
					AgentMetricData agentMetricData = new AgentMetricData(cachedVal.metric.getAgentMetric(), cachedVal.metric.getFrequency(), newVal);
					// The merged value goes back into the slot of the first occurrence, so the
					// metric keeps its original position.
					timeslicedBindings[cachedVal.position] = agentMetricData;
				}
				// Example: 5 timesliced bindings, 2 of them duplicates and 3 called bindings give
				// 3 + 3 = 6 slots. Non-null timesliced entries are copied first and called
				// bindings follow.
				int copySisze = timeslicedBindings.Length - removeCount;
				int sizeOfAll = copySisze + calledBindings.Length;
				allBindings = new AgentMetricData[sizeOfAll];
				int copyPosition = 0;
				for (int i = 0; i < timeslicedBindings.Length; i++)
				{
					if (timeslicedBindings[i] != null)
					{
						allBindings[copyPosition++] = timeslicedBindings[i];
					}
				}
				Array.Copy(calledBindings, 0, allBindings, copyPosition, calledBindings.Length);
			}
			return allBindings;
		}

		/// <summary>
		/// Whether the timesliced value is an aggregating fluctuating counter whose
		/// duplicate entries must be merged.
		/// </summary>
		private bool isSpecialCaseTimeslice(ATimeslicedValue val)
		{
			return val.getType() == MetricTypes.kIntegerAggregatingFluctuatingCounter;
		}

		/// <summary>
		/// Collects all values of one special-case metric seen in a single timeslice, along with
		/// the slot of its first occurrence.
		/// </summary>
		private class CachedTimesliceInfo
		{
			internal ListGlue timeslices;
			internal int position;
			internal AgentMetricData metric;
			internal System.Type specificType;
			
			internal CachedTimesliceInfo(int position, AgentMetricData metric, System.Type specificType)
			{
				timeslices = new ArrayListGlue(2);
				this.position = position;
				this.metric = metric;
				this.specificType = specificType;
			}
			
			internal virtual ATimeslicedValue aggregate()
			{
				// Only integer timesliced values can be merged; any other concrete type trips the
				// assertion before aggregation starts.
				Assertion.melsabexAssert(specificType.Equals(typeof(IntegerTimeslicedValue)), "Illegal type: can't aggregate");
				return aggregateIntVals();
			}
			
			internal virtual IntegerTimeslicedValue aggregateIntVals()
			{
				long minStartTime = 0;
				long maxStopTime = 0;
				long count = 0;
				bool absence = true;
				int sum = 0;
				int min = System.Int32.MaxValue;
				int max = System.Int32.MinValue;
				
				IntegerTimeslicedValue foundVal = null;
				IteratorGlue itr = timeslices.iterator();
				while (itr.hasNext())
				{
					System.Object itrVal = itr.next();
					if (itrVal is IntegerTimeslicedValue)
					{
						IntegerTimeslicedValue curTimeslice = (IntegerTimeslicedValue) itrVal;
						foundVal = curTimeslice;
						// This keeps the latest start time, not the earliest. It starts from 0, so
						// the result is the largest start timestamp among the merged slices.
						if (curTimeslice.getStartTimestampInMillis() > minStartTime)
						{
							minStartTime = curTimeslice.getStartTimestampInMillis();
						}
						if (curTimeslice.getStopTimestampInMillis() > maxStopTime)
						{
							maxStopTime = curTimeslice.getStopTimestampInMillis();
						}
						count += curTimeslice.getDataPointCount();
						absence &= curTimeslice.dataIsAbsent();
						// Values are summed in an int, so a large total wraps silently. min and
						// max start at the opposite extremes so that the first slice sets both.
						sum += curTimeslice.getValue();
						min = System.Math.Min(min, curTimeslice.getMinimum());
						max = System.Math.Max(max, curTimeslice.getMaximum());
					}
				}
				
				// foundVal is null when no entry was an IntegerTimeslicedValue. This call then
				// fails, and the caller falls back to plain concatenation in its catch block. The
				// merged value carries an empty blame stack snapshot.
				return new IntegerTimeslicedValue(foundVal.getType(), minStartTime, maxStopTime, BlameStackSnapshot.kEmptyBlameStackSnapshot, count, absence, sum, min, max);
			}
		}
        
        /// <summary> The classic automation interface. Use this to report time-sliced metrics.
        /// 
        /// 
        /// </summary>
        /// <param name="newMetrics"></param>
        /// <param name="timeslicedBindings"></param>
        /// <param name="deadMetrics"></param>
        /// <param name="initialTimeslice"></param>
        public virtual void reportTimesliceINTERNAL(AgentMetric[] newMetrics, AgentMetricData[] timeslicedBindings, AgentMetric[] deadMetrics, bool initialTimeslice)
		{
			new TimesliceAgentCommand(fAgentBridgeHandle, timeslicedBindings, deadMetrics, initialTimeslice).handleAgentCommand();
		}
		
		///  client name change  . 
		public virtual void reportClientNameChange(System.String newName)
		{
			getFeedbackChannel().trace(sModule, "reportClientNameChange");
			// The new name is stored at once, but the rename reaches the EM only when the
			// reporting queue runs the command.
			fRequestedAgentName = newName;
			addToReportingQueue(new RenameAgentCommand(fAgentBridge, fRequestedAgentName, getActualAgentName(), fClientInfo, getFeedbackChannel(), getStringLocalizer()));
		}
		
		///  client dynamic instrumentation status changed. 
		public virtual void reportDynamicInstrumentationStatusChanged(int newStatus, IReportQueueCallback callback)
		{
			getFeedbackChannel().trace(sModule, "reportDynamicInstrumentationStatusChange");
			addToReportingQueue(new AnonymousClassIAgentCommand(newStatus, callback, this));
		}
		
		private class AnonymousClassIAgentCommand:IAgentCommand
		{
			public AnonymousClassIAgentCommand(int newStatus, IReportQueueCallback callback, IsengardServerConnectionManager enclosingInstance)
			{
				InitBlock(newStatus, callback, enclosingInstance);
			}
			private void  InitBlock(int newStatus, IReportQueueCallback callback, IsengardServerConnectionManager enclosingInstance)
			{
				this.newStatus = newStatus;
				this.callback = callback;
				this.enclosingInstance = enclosingInstance;
			}
			private int newStatus;
			private IReportQueueCallback callback;
			private IsengardServerConnectionManager enclosingInstance;
			public IsengardServerConnectionManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public virtual void  handleAgentCommand()
			{
				// The callback is reached only if the bridge call succeeds; an exception skips
				// noticeSuccess.
				this.Enclosing_Instance.fAgentBridge.handleClientDynamicStatusChanged(this.newStatus);
				this.callback.noticeSuccess();
			}
		}

        /// <summary>
        /// Send a command to the agent service (AMBean) to set the metric shutoff status
        /// </summary>
        /// <param name="metric"></param>
        /// <param name="isShutoff"></param>
		public virtual void setMetricShutoffState(AgentMetric metric, bool isShutoff)
		{
			getFeedbackChannel().trace(sModule, "setMetricShutoffState");
			addToReportingQueue(new AnonymousClassIAgentCommand1(metric, isShutoff, this));
		}
		
		private class AnonymousClassIAgentCommand1:IAgentCommand
		{
			public AnonymousClassIAgentCommand1(AgentMetric metric, bool isShutoff, IsengardServerConnectionManager enclosingInstance)
			{
				InitBlock(metric, isShutoff, enclosingInstance);
			}
			private void  InitBlock(AgentMetric metric, bool isShutoff, IsengardServerConnectionManager enclosingInstance)
			{
				this.metric = metric;
				this.isShutoff = isShutoff;
				this.enclosingInstance = enclosingInstance;
			}
			private AgentMetric metric;
			private bool isShutoff;
			private IsengardServerConnectionManager enclosingInstance;
			public IsengardServerConnectionManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			public virtual void  handleAgentCommand()
			{
				this.Enclosing_Instance.fAgentBridge.setMetricShutoffState(this.metric, this.isShutoff);
			}
		}

        /// <summary>
        /// Tell the adapter to do its harvest, sends it to the reporting queue
        /// </summary>
        /// <param name="type">the type of harvest</param>
        /// <param name="harvestTraces">whether to harvest traces or not</param>
        /// <returns>true if the agent isengard service responded to the message</returns>
		public virtual bool harvest(int type, bool harvestTraces)
		{
			// This always returns true, whatever happens during the harvest.
			fHarvester.harvest(MasterClock.currentTimeMillis(), type, harvestTraces);

		    return true;
		}

        /// <summary>
        /// Queries the agent Adapter for the contents of the reporting queue and sends to EM.
        /// 
        /// When this method returns, the process should attempt the next iteration.  If false
        /// is returned, the process must attempt to reconnect before the next iteration.  In
        /// short, there is no need to check connection status before or after calling this method.
        /// This method should only be called from the reporting thread.
        /// </summary>
        /// <returns> true if the connection is available or false if the connection is no longer
        /// available.</returns>
		public bool sendData()
		{
			bool moredataToSend = true;
			while (moredataToSend)
			{
				try
				{
					moredataToSend = sendNextItem();
				}
				catch (MessageUndeliverableException)
				{
					return false;
				}
				catch (System.Exception ex)
				{
					getFeedbackChannel().error(sModule, getStringLocalizer().IStringLocalizer_getLocalizedString("Agent_JIP_Protocol_Reporter_Exception_Message"));
					if (getFeedbackChannel().isVerboseEnabled(sModule))
						getFeedbackChannel().verbose(ex);
					return false;
				}
			}
			return true;
		}

        /// <summary>
        /// Get the agent harvest period
        /// </summary>
        /// <returns>period</returns>
		public virtual long getAgentHarvestTimeMillis()
		{
			return fHarvester.getHarvestPeriodInMillis();
		}
		
		// <--- IAgentMetricReporter methods
		
		/// <summary>
		/// Checks on the state of the command queue.
		/// 
		/// If the command count has not increased since it last checked, forces a disconnect.  The primary cause 
		/// of a stuck queue is a bad write() call.  The only way to break it is to kill the connection altogether.
		/// 
		/// This call is zero cost if everything is proceding normally.
		/// </summary>
		public virtual void watchDog()
		{
			lock (this)
			{
				ConnectedServer server = getConnectedServer();
				if (server != null && server.isConnected())
				{
					// If the command count has not moved since the last check, the reporting
					// thread is treated as stuck and the connection is forced down. Each check
					// then stores the current count as the new baseline.
					if (fWatchdogCommandCount == fCommandCount)
					{
						getFeedbackChannel().warn("Enterprise Manager responding too slowly, disconnecting");
						server.forceDisconnect();
					}
					
					fWatchdogCommandCount = fCommandCount;
				}
			}
		}
		
		/// <summary>The reporting thread calls this when it finishes its iteration
		/// </summary>
		public interface IReportQueueCallback
		{
			void noticeSuccess();
		}

		public void setSendHistoricalData(bool value)
		{
			// The static flag affects every instance, while the buffering switch applies only to
			// this instance's reporting queue.
			sSendHistoricalData = value;
			if (value)
			{
				fReportingQueue.turnOnBufferingWhileOffline();
			}
			else
			{
				fReportingQueue.turnOffBufferingWhileOffline();
			}
		}
        
        /// <summary>
        /// Turn off sending historical data
        /// </summary>
		public static void  turnOffSendHistoricalData()
		{
			// Unlike setSendHistoricalData, this leaves any reporting queue's buffering setting
			// unchanged.
			sSendHistoricalData = false;
		}

        /// <summary>
        /// Send historical data?
        /// </summary>
		public static bool getSendHistoricalData()
		{
			return sSendHistoricalData;
		}

		/// <summary>
		/// Adapts a bridge command to the command queue and reports a completion status for every
		/// outcome except a delivery failure on an open post office.
		/// </summary>
		private class AgentCommandBridgeWrapper : IConsolidatedAgentCommand, IAgentCommand
		{
			private IAgentBridgeCommand fAgentBridgeCommand;
			private IAgentBridgeService fService;
			private ConnectedServer fServer;
			
			
			public AgentCommandBridgeWrapper(IAgentBridgeCommand agentBridgeCommand, IAgentBridgeService service, ConnectedServer server)
			{
				Assertion.melsabexAssert(agentBridgeCommand != null, "Command is null");
				fAgentBridgeCommand = agentBridgeCommand;
				fService = service;
				fServer = server;
			}
			
			public virtual void handleAgentCommand()
			{
				if (fService == null)
				{
					fAgentBridgeCommand.onAgentCommandCompletion(IAgentServiceCommand_Fields.kConnectionNotAvailable);
					return ;
				}
				
				try
				{
					fAgentBridgeCommand.handleAgentCommand(fService);
				}
				catch (MessageUndeliverableException ex)
				{
					// Delivery failures on a closed post office count as a normal completion with
					// no connection. On an open post office the failure propagates so the queue
					// can react.
					if (fServer.getPostOffice().isClosed())
					{
						fAgentBridgeCommand.onAgentCommandCompletion(IAgentServiceCommand_Fields.kConnectionNotAvailable);
					}
					else
					{
						throw ex;
					}
				}
				catch (System.Exception ex)
				{
					// The completion callback always runs before the exception is rethrown, so the
					// caller learns of the failure.
					fAgentBridgeCommand.onAgentCommandCompletion(IAgentServiceCommand_Fields.kUndefinedError);
                    throw ex;
				}
				fAgentBridgeCommand.onAgentCommandCompletion(IAgentServiceCommand_Fields.kSuccess);
			}
			
			public virtual void  add(IConsolidatedAgentCommand command)
			{
				if (fAgentBridgeCommand is IConsolidableAgentCommand)
				{
					((IConsolidableAgentCommand) fAgentBridgeCommand).merge(command.getConsolidableAgentCommand());
				}
			}
			
			public virtual IConsolidableAgentCommand getConsolidableAgentCommand()
			{
				if (fAgentBridgeCommand is IConsolidableAgentCommand)
				{
					return (IConsolidableAgentCommand) fAgentBridgeCommand;
				}
				return null;
			}
		}

        private class AgentCommandAppMapServiceWrapper : IConsolidatedAgentCommand, IAgentCommand
        {
            private IAppMapAgentServiceCommand fAgentCommand;
            private IAppMapAgentService fService;
            private ConnectedServer fServer;


            public AgentCommandAppMapServiceWrapper(IAppMapAgentServiceCommand agentCommand, IAppMapAgentService service, ConnectedServer server)
            {
                Assertion.melsabexAssert(agentCommand != null, "Command is null");
                fAgentCommand = agentCommand;
                fService = service;
                fServer = server;
            }

            public virtual void handleAgentCommand()
            {
                if (fService == null)
                {
                    fAgentCommand.onAgentCommandCompletion(IAgentServiceCommand_Fields.kConnectionNotAvailable);
                    return;
                }

                try
                {
                    fAgentCommand.handleAgentCommand(fService);
                }
                catch (MessageUndeliverableException ex)
                {
                    if (fServer.getPostOffice().isClosed())
                    {
                        fAgentCommand.onAgentCommandCompletion(IAgentServiceCommand_Fields.kConnectionNotAvailable);
                    }
                    else
                    {
                        throw ex;
                    }
                }
                catch (System.Exception ex)
                {
                    fAgentCommand.onAgentCommandCompletion(IAgentServiceCommand_Fields.kUndefinedError);
                    throw ex;
                }
                fAgentCommand.onAgentCommandCompletion(IAgentServiceCommand_Fields.kSuccess);
            }

            public virtual void add(IConsolidatedAgentCommand command)
            {
                if (fAgentCommand is IConsolidableAgentCommand)
                {
                    ((IConsolidableAgentCommand)fAgentCommand).merge(command.getConsolidableAgentCommand());
                }
            }

            public virtual IConsolidableAgentCommand getConsolidableAgentCommand()
            {
                if (fAgentCommand is IConsolidableAgentCommand)
                {
                    return (IConsolidableAgentCommand)fAgentCommand;
                }
                return null;
            }
        }

        /// <summary>
        /// Queues a command to be sent when the agent is connected.</summary>
        /// <param name="command">command to execute</param>
        /// <returns>true if the command was successfully added to the command queue</returns>
		public virtual bool addToCommandQueue(IAgentBridgeCommand command)
		{
			if (command != null)
			{
				// The bridge and server are captured when the command is queued. The queue refuses
				// commands while disconnected and empties itself on every connection-down and -up,
				// so no connection change falls between queueing and running. A null bridge
				// completes the command as connection-not-available.
				AgentCommandBridgeWrapper wrapper = new AgentCommandBridgeWrapper(command, fAgentBridge, fConnectedServer);
				return fCommandQueue.add(wrapper);
			}
			getFeedbackChannel().debug(sModule, "Attempt to queue null command ignored.");
			return false;
		}

        /// <summary>
        /// Queues a command to be sent when the agent is connected.</summary>
        /// <param name="command">command to execute</param>
        /// <returns>true if the command was successfully added to the command queue</returns>
        public virtual bool addToCommandQueue(IAppMapAgentServiceCommand command)
        {
            if (command != null)
            {
                // The AppMap service reference is captured at queue time, in the same way as the
                // bridge wrapper.
                AgentCommandAppMapServiceWrapper wrapper = new AgentCommandAppMapServiceWrapper(command, fAppMapAgentService, fConnectedServer);
                return fCommandQueue.add(wrapper);
            }
            getFeedbackChannel().debug(sModule, "Attempt to queue null command ignored.");
            return false;
        }

        /// <summary>
        /// get the execution queue of things to do
        /// </summary>
		private IExecutionQueue getExecutionQueue()
		{
			return fExecutionQueue;
		}

        /// <summary>
        /// Notifies a single listener of the negotiated agent name in the background
        /// </summary>
        private class NotifyNameChange : IExecutableItem
        {
            private IsengardServerConnectionManager enclosingInstance;
            private INameChangeListener fListener;
            private String fName;

            private void InitBlock(IsengardServerConnectionManager enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public IsengardServerConnectionManager Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }

            public NotifyNameChange(IsengardServerConnectionManager enclosingInstance, INameChangeListener listener, String name)
            {
                InitBlock(enclosingInstance);
                fListener = listener;
                fName = name;
            }

            public virtual bool IExecutableItem_shouldStillExecute()
            {
                return true;
            }

            public virtual void IExecutableItem_executionAborted()
            {
            }

            public virtual void IExecutableItem_execute()
            {
                fListener.INameChangeListener_nameChanged(fName);
            }
        }

        /// <summary>
        /// Receives server list updates pushed by the load balancer
        /// </summary>
        private class LoadBalancerNotificationListener : ILoadBalancerNotificationListener
        {
			private IsengardServerConnectionManager enclosingInstance;
			public LoadBalancerNotificationListener(IsengardServerConnectionManager enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(IsengardServerConnectionManager enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			public IsengardServerConnectionManager Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}

            public virtual void closing()
            {
            }
            public virtual void noticeLoadBalancerUpdated(AdvancedReconnectInfo reconnectInfo)
            {
                //The push from the ELP needs to go into the ConnectionThread.
                Enclosing_Instance.getFeedbackChannel().info("New list via update: " + reconnectInfo);
                // Nothing changes unless the failover policy accepts the new list.
                if (Enclosing_Instance.fFailoverPolicy.setAdditionalFailoverServers(
                    Enclosing_Instance.fFailoverPolicy.getAuthoritativeServer(), reconnectInfo))
                {
                    Enclosing_Instance.getFeedbackChannel().info("New list accepted");
                    // A change in send permission always forces a reconnect, so the handshake runs
                    // or is skipped to match. Otherwise the update decides whether the agent stays
                    // on its current collector.
                    if (Enclosing_Instance.shouldSendData() != reconnectInfo.getAllowSend())
                    {
                        Enclosing_Instance.fConnectionRunnable.setLostConnection(true);
                    }
                    else
                    {
                        Enclosing_Instance.fConnectionRunnable.setLostConnection(!reconnectInfo.getStayConnected());
                    }
                    // This is applied after the reconnect decision, so a switch to true can
                    // trigger the constant-metric resend in setStartSendingData.
                    Enclosing_Instance.setStartSendingData(reconnectInfo.getAllowSend());
                }
            }
        }
	}
}
