/*
 * Asynchronous agent control commands: start sending data, acknowledge a refresh, set name and
 * reporting state, toggle metric shutoff, and update a trace filter with an add flag.
 */
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.spec.server.beans.agent
{
	public interface IAsyncAgentControlChannel : IMessagePipeData
	{
		void startSendingData();
		void handleAckRefreshConnection();
		void setActualName(string name);
		void setReportingState(bool isEnabled);
		void setMetricShutoff(AgentMetric metric, bool isOff);
		void updateTTFilter(ITransactionTraceFilter filter, bool add);
	}
}
