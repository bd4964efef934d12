using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.enterprise
{
    /// <summary>
    /// Receives connection and agent control events from the connection manager.
    /// </summary>
    public interface IServerConnectionObserver
	{
		/// <summary> Callback for server connection</summary>
		void serverConnected();

		/// <summary> Callback for server disconnection</summary>
		void serverDisconnected();

		/// <summary> Callback when server connection cycle failed</summary>
		/// <param name="cycleCount">the number of cycle.
		/// </param>
		void serverConnectionCycleFailed(int cycleCount);

		/// <summary> Turn on/off the server metric reporting,
		/// number data after worker hanging will be discarded when reporing off
		/// </summary>
		void agentControlSetReportingState(bool report);

		/// <summary> Stop reporting given metric
		/// <p>
		/// ServerConnectionObserver does not return exception
		/// but resumes normal operation,
		/// </summary>
		void agentControlStopReportingMetric(AgentMetric metric);

		/// <summary> Start reporting given metric
		/// <p>
		/// Notify ServerConnectionObserver the given metric is started
		/// for reporting so observer can add the matched metric.
		/// <p>
		/// ServerConnectionObserver does not return exception
		/// but resumes normal operation,
		/// </summary>
		void agentControlStartReportingMetric(AgentMetric metric);


		/// <summary> Add a TT sampling filter</summary>
		void agentControlAddTTFilter(ITransactionTraceFilter filter);

		/// <summary> Remove a TT sampling filter</summary>
		void agentControlRemoveTTFilter(ITransactionTraceFilter filter);

	}
}
