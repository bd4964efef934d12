/*
 * Declares how to choose the next ServerInstanceLocator to connect to, along with failback
 * settings, the pause length and counters that callers can read and reset. Cycle count, attempt
 * count, last available server and additional failover servers are get/set pairs, so the policy
 * keeps that state between calls.
 */
using com.melsabex.isengard.api;
using com.melsabex.introscope.spec.server.beans.loadbalancing;

namespace com.melsabex.introscope.agent.connection
{
    public interface IServerFailoverPolicy
	{
		ServerInstanceLocator getNextFailoverServer();

		ServerInstanceLocator getFailbackServer();

		bool setAdditionalFailoverServers(ServerInstanceLocator primaryServer, AdvancedReconnectInfo extraServers);

		void notifyOfSuccessfulFailbackConnection();

		/// <summary>
		/// The pause is in milliseconds, while the failback retry interval below is in seconds, so
		/// convert before comparing them.
		/// </summary>
		long getPauseForConnectionInMillis();

		bool failbackEnabled();

		int getFailbackRetryIntervalInSeconds();

		int getCycleCount();

		void setCycleCount(int count);

		bool hasHardcodedFallbackServers();

		void notifyOfSuccessfulConnection();

		void notifyOfConnectionFailure();

        AdvancedReconnectInfo getAdditionalFailoverServers();

		ServerInstanceLocator getAuthoritativeServer();

		void setLastAvailableServer(ServerInstanceLocator lastDisallowedServer);

		ServerInstanceLocator getLastAvailableServer();

		void resetFailoverCounters();

		int getAttemptCount();

		void setAttemptCount(int i);

		int getServerCount();
	}
}
