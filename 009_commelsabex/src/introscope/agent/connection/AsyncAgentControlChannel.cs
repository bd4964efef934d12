using System;
using com.melsabex.util;
using com.melsabex.util.properties;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.messageprimitives.pipe;
using com.melsabex.introscope.spec.server.beans.agent;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.connection
{
	/// <summary> AsyncAgentControlChannel processes incoming control directives over its message pipe by relaying them over to the agent. These directives are the mechanism by which the Manager controls the agent.
	/// 
	/// 
	/// </summary>
	internal class AsyncAgentControlChannel:AAsyncMessagePipeEndpoint, IAsyncAgentControlChannel, IMessagePipeData
	{
		private IsengardServerConnectionManager fConnectionManager;
		
		/// <summary>
		/// Creating the channel blocks agent data until the server sends startSendingData.
		/// </summary>
		public AsyncAgentControlChannel(IsengardServerConnectionManager connectionManager, PostOffice po):base(po, typeof(IAsyncAgentControlChannel))
		{
			fConnectionManager = connectionManager;
			
			// Stop sending agent data until we receive startSendingData from the server. (such as, start
			// sending agent events).
			fConnectionManager.setStartSendingData(false);
		}

		#region IAsyncAgentControlChannel Members
		/// <summary>
		/// Called by the server to lift the block set in the constructor and in close.
		/// </summary>
		public virtual void startSendingData()
		{
			fConnectionManager.setStartSendingData(true);
		}
		
		public virtual void handleAckRefreshConnection()
		{
			// no-op with self-healing connections.
		}
		
		public virtual void setActualName(System.String name)
		{
			fConnectionManager.handleReceiveActualAgentName(name);
		}
		
		public virtual void setReportingState(bool isEnabled)
		{
			fConnectionManager.tellObserversAboutEnablingChange(isEnabled);
		}
		
		public virtual void setMetricShutoff(AgentMetric metric, bool isOff)
		{
			fConnectionManager.tellObserversAboutMetricShutoff(metric, isOff);
		}
		
		public virtual void  updateTTFilter(ITransactionTraceFilter filter, bool add)
		{
			fConnectionManager.tellObserversToUpdateTTFilter(filter, add);
		}
		#endregion
		
		/// <summary>
		/// Sending is blocked again before the pipe closes so no data goes out until a new channel
		/// is started by the server.
		/// </summary>
		public override void  close()
		{
			// Stop sending agent data until we receive startSendingData from the post-office.
			fConnectionManager.setStartSendingData(false);
			
			base.close();
		}
	}
}
