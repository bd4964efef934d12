/*
 * Queued command that sends a batch of transaction trace data to the server through the agent
 * bridge, recording its creation time for the queue's age check and its record count for the trace
 * total.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.api;
using com.melsabex.introscope.spec.server.transactiontrace;
namespace com.melsabex.introscope.agent.connection
{
	class TransactionAgentCommand:IAgentCommand
	{
		private AgentBridgeHandle fAgentBridge;
		private TransactionComponentData[] fTransactionData;
		
		private long fTimeStamp;
		
		public TransactionAgentCommand(AgentBridgeHandle agentBridge, TransactionComponentData[] transactions)
		{
			this.fAgentBridge = agentBridge;
			this.fTransactionData = transactions;
			this.fTimeStamp = SystemGlue.currentTimeMillis();
		}
		
		public virtual void  handleAgentCommand()
		{
			fAgentBridge.Bridge.handleTransactions(fTransactionData);
		}
		
		public long getSize()
		{
			// A null array counts as 0 records.
			return (fTransactionData != null)?fTransactionData.Length:0;
		}
		
		public long getTimestamp()
		{
			return this.fTimeStamp;
		}
	}
}
