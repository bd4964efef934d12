/*
 * Decides which server the agent tries next. It first returns the downloaded reconnect list, when
 * one exists and an authoritative server is known. It then returns the hard-coded locators in
 * order. Once both are used up, it returns null, counts a cycle and an attempt, and asks for a
 * pause before the next try. notifyOfSuccessfulConnection and notifyOfSuccessfulFailbackConnection
 * restart both lists. Failback always targets the first hard-coded locator. A newer downloaded
 * list replaces an older one and restarts its index.
 */
namespace com.melsabex.introscope.agent.connection.failover
{
	using ReconnectInfo = com.melsabex.introscope.spec.server.beans.loadbalancing.ReconnectInfo;
	using AdvancedReconnectInfo = com.melsabex.introscope.spec.server.beans.loadbalancing.AdvancedReconnectInfo;
	
    public class RoundRobinServerFailoverPolicy : IServerFailoverPolicy
	{
		
		public const int kFinishedCycle = 1;
		
		private volatile bool fBounceBackToLastAuthoritativeServer = true;
		
		private long fPauseBetweenCyclesInMillis;
		private com.melsabex.isengard.api.ServerInstanceLocator[] fServerInstanceLocators;
		private com.melsabex.isengard.api.ServerInstanceLocator fLastAuthortativeServer;
		private AdvancedReconnectInfo fDownloadedInstanceLocators;
		private com.melsabex.isengard.api.ServerInstanceLocator fLastDisallowedServer;
		private volatile int fNextDownloadedLocatorToReturnIndex;
		private volatile int fNextLocatorToReturnIndex;
		private volatile int fCycleCount;
		private volatile bool fPauseOnNextConnection;
		private int fReconnectDelayInSeconds;
		private int fFailbackRetryIntervalInSeconds;
		private bool fPreviouslyConnected;
		/// <summary>
		/// Starts at 1 and rises by one per exhausted cycle.
		/// </summary>
		private int fAttemptCount = 1;
		/// <summary>
		/// -1 means no hard-coded server is current. It holds the index of the last hard-coded
		/// locator returned, 0 after failback, and -1 after a failure.
		/// </summary>
		private volatile int fCurrentConnectionIndex = - 1;
		
		public RoundRobinServerFailoverPolicy(com.melsabex.isengard.api.ServerInstanceLocator[] serverInstanceLocators, long pauseBetweenCyclesInMillis, int reconnectDelayInSeconds, int failbackRetryIntervalInSeconds)
		{
			this.fServerInstanceLocators = serverInstanceLocators;
			this.fPauseBetweenCyclesInMillis = pauseBetweenCyclesInMillis;
			this.fReconnectDelayInSeconds = reconnectDelayInSeconds;
			this.fFailbackRetryIntervalInSeconds = failbackRetryIntervalInSeconds;
			this.fPreviouslyConnected = false;
			reset();
		}
		
		/// <summary>
		/// Unlike reset, this leaves the pause flag and failback bounce flag as they are.
		/// </summary>
		public virtual void  resetFailoverCounters()
		{
			fCycleCount = 0;
			fNextDownloadedLocatorToReturnIndex = 0;
			fNextLocatorToReturnIndex = 0;
		}
		
		/// <summary>
		/// Example with 2 downloaded and 3 hard-coded: calls 1 and 2 return locators built from the
		/// downloaded hosts and ports with the authoritative server, and calls 3 to 5 return
		/// hard-coded indices 0 to 2. Call 6 returns null with cycle 1 and attempt 2. The indices
		/// are not rewound here, so later calls keep returning null and counting until a reset.
		/// </summary>
		public virtual com.melsabex.isengard.api.ServerInstanceLocator getNextFailoverServer()
		{
			if (fDownloadedInstanceLocators != null && fLastAuthortativeServer != null && fNextDownloadedLocatorToReturnIndex < fDownloadedInstanceLocators.getNumConnections())
			{
				ReconnectInfo reconnectInfo = fDownloadedInstanceLocators.getConnection(fNextDownloadedLocatorToReturnIndex++);
				com.melsabex.isengard.api.ServerInstanceLocator returnValue = com.melsabex.isengard.api.ServerInstanceLocator.copyOf(reconnectInfo.getReconnectHost(), reconnectInfo.getReconnectPort(), fLastAuthortativeServer);
				return returnValue;
			}
			if (fNextLocatorToReturnIndex < fServerInstanceLocators.Length)
			{
				com.melsabex.isengard.api.ServerInstanceLocator returnValue = fServerInstanceLocators[fNextLocatorToReturnIndex];
				this.fCurrentConnectionIndex = fNextLocatorToReturnIndex;
				fNextLocatorToReturnIndex++;
				return returnValue;
			}
			fCycleCount++;
			fAttemptCount++;
			fPauseOnNextConnection = true;
			return null;
		}
		
		public virtual int getAttemptCount()
		{
			return fAttemptCount;
		}
		
		public virtual com.melsabex.isengard.api.ServerInstanceLocator getFailbackServer()
		{
			return fServerInstanceLocators[0];
		}
		
		public virtual void  setLastAvailableServer(com.melsabex.isengard.api.ServerInstanceLocator lastDisallowedServer)
		{
			fLastDisallowedServer = lastDisallowedServer;
		}
		
		public virtual com.melsabex.isengard.api.ServerInstanceLocator getLastAvailableServer()
		{
			return fLastDisallowedServer;
		}
		
		public virtual void  notifyOfSuccessfulFailbackConnection()
		{
			fCurrentConnectionIndex = 0;
			reset();
		}
		
		/// <summary>
		/// After an exhausted cycle, the between-cycles pause is returned once. Otherwise, after a
		/// successful connection with a single hard-coded server, the reconnect delay is returned
		/// once in milliseconds, for example 5 seconds gives 5000. Every other case gives 0.
		/// </summary>
		public virtual long getPauseForConnectionInMillis()
		{
			long extraPause = 0;
			if (fPauseOnNextConnection)
			{
				fPauseOnNextConnection = false;
				extraPause = fPauseBetweenCyclesInMillis;
			}
			else if (fPreviouslyConnected && fServerInstanceLocators.Length == 1)
			{
				extraPause = fReconnectDelayInSeconds * 1000;
				fPreviouslyConnected = false;
			}
			return extraPause;
		}
		
		public virtual bool failbackEnabled()
		{
			return fFailbackRetryIntervalInSeconds > 0;
		}
		
		public virtual int getFailbackRetryIntervalInSeconds()
		{
			return fFailbackRetryIntervalInSeconds;
		}
		
		public virtual int getCycleCount()
		{
			return fCycleCount;
		}
		
		public virtual void  setCycleCount(int count)
		{
			fCycleCount = count;
		}
		
		/// <summary>
		/// Setting fPreviouslyConnected lets the next pause with a single server use the reconnect
		/// delay.
		/// </summary>
		public virtual void  notifyOfSuccessfulConnection()
		{
			fPreviouslyConnected = true;
			reset();
		}
		
		public virtual void  notifyOfConnectionFailure()
		{
			this.fCurrentConnectionIndex = - 1;
		}
		
		/// <summary>
		/// An incoming list stamped older than the current one is rejected with false. An equal or
		/// newer list is accepted, records primaryServer as authoritative, and restarts the
		/// downloaded index.
		/// </summary>
		public virtual bool setAdditionalFailoverServers(com.melsabex.isengard.api.ServerInstanceLocator primaryServer, AdvancedReconnectInfo extraServers)
		{
			if (this.fDownloadedInstanceLocators != null)
			{
				if (fDownloadedInstanceLocators.getTimestamp() > extraServers.getTimestamp())
				{
					return false;
				}
			}
			fLastAuthortativeServer = primaryServer;
			this.fDownloadedInstanceLocators = extraServers;
			fNextDownloadedLocatorToReturnIndex = 0;
			return true;
		}
		
		public virtual AdvancedReconnectInfo getAdditionalFailoverServers()
		{
			return fDownloadedInstanceLocators;
		}
		
		public virtual com.melsabex.isengard.api.ServerInstanceLocator getAuthoritativeServer()
		{
			return fLastAuthortativeServer;
		}
		
		private void  reset()
		{
			this.fNextLocatorToReturnIndex = 0;
			fNextDownloadedLocatorToReturnIndex = 0;
			this.fCycleCount = 0;
			fPauseOnNextConnection = false;
			this.fBounceBackToLastAuthoritativeServer = true;
		}
		
		/// <summary>
		/// True only when more than one hard-coded locator exists.
		/// </summary>
		public virtual bool hasHardcodedFallbackServers()
		{
			if (fServerInstanceLocators == null)
			{
				return false;
			}
			return fServerInstanceLocators.Length > 1;
		}
		
		public virtual void  setAttemptCount(int attemptCount)
		{
			this.fAttemptCount = attemptCount;
		}
		
		public virtual int getServerCount()
		{
			if (fDownloadedInstanceLocators != null && fServerInstanceLocators != null)
			{
				// Example: 2 downloaded and 3 hard-coded give 2 + 3 + 1 = 6.
				return fDownloadedInstanceLocators.getNumConnections() + fServerInstanceLocators.Length + 1; //the +1 is AuthoritativeServer
			}
			else if (fServerInstanceLocators != null)
			{
				return fServerInstanceLocators.Length;
			}
			else
			{
				return 0;
			}
		}
	}
}
