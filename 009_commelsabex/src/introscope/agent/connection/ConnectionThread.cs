using System;
using System.Threading;
using com.melsabex.isengard.api;
using com.melsabex.introscope.spec.server.beans.loadbalancing;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties.hot;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.connection
{
	/// <summary>
	/// The runnable of the "Agent ServerConnection" thread. While the agent has no connection it
	/// walks the failover policy's servers, pausing as the policy says, until one connection and
	/// handshake succeed (following a collector's redirect when it sends one). While connected it
	/// is the reporting thread: it sends the reporting queue to the server until the connection is
	/// lost, then starts over.
	/// </summary>
	internal class ConnectionThread : RunnableGlue
	{
		private static readonly Module sModule = new Module("ConnectionThread");

		/// <summary>How often the watchdog checks that the reporting thread still moves.</summary>
		private const long kWatchdogPeriodInMillis = 60000L;

		/// <summary>Pause while connected but not allowed to send.</summary>
		private const int kIdlePauseInMillis = 1000;

		/// <summary>At most this many collector redirects are followed in a row.</summary>
		private const int kMaxRedirects = 10;

		private IsengardServerConnectionManager fManager;
		private volatile bool fLostConnection = true;
		private volatile bool fFailbackScheduled;
		private IRegisteredBehavior fWatchdog;

		/// <summary>The configuration manager is not needed by the loop; the policy carries the connection settings.</summary>
		public ConnectionThread(IsengardServerConnectionManager manager, ConfigurationManager configurationManager)
		{
			fManager = manager;
		}

		/// <summary>Marks the connection lost (true) or kept (false); a lost one is torn down and made again.</summary>
		public virtual void setLostConnection(bool lostConnection)
		{
			lock (this)
			{
				fLostConnection = lostConnection;
				Monitor.PulseAll(this);
			}
		}

		public virtual void setFailbackScheduled(bool scheduled)
		{
			fFailbackScheduled = scheduled;
		}

		public virtual void run()
		{
			while (true)
			{
				try
				{
					if (fLostConnection)
					{
						fManager.serverWentAway();
						connect();
					}
					report();
				}
				catch (ThreadInterruptedException)
				{
					// interrupted while pausing: go on with the loop
				}
				catch (Exception e)
				{
					fManager.getFeedbackChannel().debug(sModule, "Connection thread caught an exception: " + e.Message);
					fManager.getFeedbackChannel().debug(e);
					setLostConnection(true);
				}
			}
		}

		/// <summary>Returns once a server has accepted the agent.</summary>
		private void connect()
		{
			IServerFailoverPolicy policy = fManager.getFailoverPolicy();
			while (true)
			{
				long pause = policy.getPauseForConnectionInMillis();
				if (pause > 0)
				{
					Thread.Sleep(TimeSpan.FromMilliseconds(pause));
				}
				ServerInstanceLocator locator = policy.getNextFailoverServer();
				if (locator == null)
				{
					// every server of the list failed once: one full cycle; the next pass starts over, the cycles counted on
					int cycleCount = policy.getCycleCount();
					fManager.tellObserversAboutFailedConnectionCycle(cycleCount);
					policy.resetFailoverCounters();
					policy.setCycleCount(cycleCount);
					continue;
				}
				try
				{
					if (connectTo(policy, locator))
					{
						policy.notifyOfSuccessfulConnection();
						setLostConnection(false);
						scheduleFailbackIfNeeded(policy);
						startWatchdog();
						return;
					}
				}
				catch (Exception e)
				{
					fManager.getFeedbackChannel().info(sModule, fManager.getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_JIP_Protocol_Connect_Failed_Message", locator.ToString()));
					fManager.getFeedbackChannel().debug(e);
				}
				policy.notifyOfConnectionFailure();
			}
		}

		/// <summary>
		/// Connects to one server. With a compatibility version configured the advanced
		/// (load-balancer list) handshake runs, else the plain one, which follows the collector a
		/// manager of managers redirects to.
		/// </summary>
		private bool connectTo(IServerFailoverPolicy policy, ServerInstanceLocator locator)
		{
			string compatibilityVersion = AgentShim.getAgent().IAgent_getIndexedProperties().getProperty(KIsengardConfigConstants.kAgentConnectionCompatibilityVersion);
			if (compatibilityVersion != null)
			{
				AdvancedReconnectInfo info = fManager.connectInternalAdvanced(locator, policy.hasHardcodedFallbackServers());
				if (info.getStayConnected())
				{
					return true;
				}
				// the server names others to use instead: they come next from the policy
				policy.setAdditionalFailoverServers(locator, info);
				policy.resetFailoverCounters();
				fManager.serverWentAway();
				return false;
			}
			bool isLoadBalanced = false;
			for (int redirects = 0; redirects < kMaxRedirects; redirects++)
			{
				ReconnectInfo redirect = fManager.connectInternal(locator, isLoadBalanced);
				if (redirect == null)
				{
					return true;
				}
				fManager.getFeedbackChannel().info(sModule, "Redirected from " + locator + " to " + redirect);
				fManager.serverWentAway();
				locator = ServerInstanceLocator.copyOf(redirect.getReconnectHost(), redirect.getReconnectPort(), locator);
				isLoadBalanced = true;
			}
			return false;
		}

		/// <summary>Connected to a failover server with failback on: poll the primary.</summary>
		private void scheduleFailbackIfNeeded(IServerFailoverPolicy policy)
		{
			if (policy.failbackEnabled() && !fFailbackScheduled && !fManager.isConnectedToPrimaryEM())
			{
				new FailbackTask(policy, this, fManager, AgentShim.getAgent().IAgent_getCommonHeartbeat()).scheduleFailbackAttempts();
			}
		}

		private void startWatchdog()
		{
			if (fWatchdog == null)
			{
				fWatchdog = AgentShim.getAgent().IAgent_getCommonHeartbeat().addBehavior(new WatchdogBehavior(fManager), "Agent ServerConnection Watchdog", true, kWatchdogPeriodInMillis, false);
			}
		}

		/// <summary>Sends the reporting queue until the connection is lost.</summary>
		private void report()
		{
			while (!fLostConnection)
			{
				if (fManager.shouldSendData())
				{
					if (!fManager.sendData())
					{
						setLostConnection(true);
					}
				}
				else
				{
					lock (this)
					{
						if (!fLostConnection)
						{
							Monitor.Wait(this, kIdlePauseInMillis);
						}
					}
				}
			}
		}

		/// <summary>Forces a disconnect when the reporting thread stopped moving while it should send.</summary>
		private class WatchdogBehavior : ITimestampedRunnable
		{
			private IsengardServerConnectionManager fManager;

			public WatchdogBehavior(IsengardServerConnectionManager manager)
			{
				fManager = manager;
			}

			public virtual void ITimestampedRunnable_execute(long nowInMillis)
			{
				if (fManager.shouldSendData())
				{
					fManager.watchDog();
				}
			}
		}
	}
}
