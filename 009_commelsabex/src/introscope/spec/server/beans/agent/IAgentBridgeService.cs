using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.introscope.spec.metric;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.apm.spec.server.beans.clamp;

namespace com.melsabex.introscope.spec.server.beans.agent
{
	/// <summary>
	/// Server side of one agent connection: registration, metric upload, transactions and app map
	/// data.
	/// </summary>
	public interface IAgentBridgeService : IMessageService
	{
		/// <summary>
		/// Each overload adds registration detail; all of them return the name the agent is
		/// registered under, which may differ from newName.
		/// </summary>
		string handleRegisterAgent(string host, string ipAddress, string process, string newName, bool clonedAgent);
		string handleRegisterAgent(string host, string ipAddress, string process, string newName, bool clonedAgent, int[] filterTypes);
		string handleRegisterAgent(string host, string ipAddress, string process, string newName, bool clonedAgent, bool isLoadBalanced, string socketType, int[] filterTypes);
		void recordTimesliceBindingList(AgentMetricData[] bindings);




		/// <summary>
		/// Method accepts an arry of IAgentMetricData objects and map them to the 
		/// registered IAgentManager objects, whose data map will be acted on
		/// </summary>
		/// <param name="bindings"> IAgentMetricData item with data </param>
		void recordTimesliceBindingList(ICompressedTimesliceData bindings);
		/// <summary>
		/// Alternative encodings of the same metric upload.
		/// </summary>
		void recordTimesliceBindingList(FastSerializedAgentMetricDataSet bindings);
		void handleMetricsWentAway(AgentMetric[] metrics);
		void handleTransactions(TransactionComponentData[] transactions);
		void handleClientDisconnect();
		void handleClientReadyToSendData();
		void handleClampChanged(AgentMonitorEventContext eventCnt);
		/// <summary>
		/// Returns the name in effect after the change, as registration does.
		/// </summary>
		string handleClientNameChanged(string host, string process, string newName, bool clonedAgent);
		void handleRefreshConnectionRequest();
		void setMetricShutoffState(AgentMetric metric, bool isShutoff);
		void handleClientDynamicStatusChanged(int newStatus);

		//App Map
		bool handleUpdateEdgeData(ListGlue edgeData);
		bool handleUpdateVertexData(ListGlue vertexData);
		/// <returns> granularity in milliseconds normalized to the aggregation </returns>
		long getGranularityForAgent();
	}
}
