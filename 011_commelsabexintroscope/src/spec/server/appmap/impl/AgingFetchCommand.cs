using System;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.spec.server.beans.agent;
namespace com.melsabex.introscope.spec.server.appmap.impl
{
	/// <summary> this little guy is just a vehicle to move the 
	/// <em>set granularity</em>
	/// message across
	/// the command queue of the agent connection.  On success the oracle starts
	/// the data structure aging and the fetch behavior is killed, otherwise the
	/// fetch behavior is reset so that it can try again.
	/// </summary>
	public class AgingFetchCommand:IAgentBridgeCommand
	{
		public AgingFetchCommand(AppMapOracle oracle, AppMapAgingFetchBehavior behavior)
		{
			fOracle = oracle;
			fBehavior = behavior;
		}

        public virtual void handleAgentCommand(IAgentBridgeService service)
		{
			// The granularity is saved here and used only later, when the command completes.
			edgeAgingValue = service.getGranularityForAgent();
		}
		public virtual void  onAgentCommandCompletion(int success)
		{
			if (success == IAgentServiceCommand_Fields.kSuccess)
			{
				bool edgeAgingStarted = false;
				try
				{
					// The aging start is wrapped in a try, so a throw counts as failure and the
					// behavior is reset to retry, rather than the exception escaping the command
					// callback.
					fOracle.startDataStructureAging(edgeAgingValue);
					edgeAgingStarted = true;
				}
				catch (System.Exception)
				{
					edgeAgingStarted = false;
				}
				if (edgeAgingStarted)
				{
					// Once aging has started, the behavior is killed, so the granularity is
					// fetched only once.
					fBehavior.kill();
				}
				else
				{
					fBehavior.reset();
				}
			}
			else
			{
				// When the command fails, fSent is cleared so the next heartbeat cycle queues the
				// command again.
				fBehavior.reset();
			}
		}
		private long edgeAgingValue = 0;
		private AppMapOracle fOracle;
		private AppMapAgingFetchBehavior fBehavior;
	}
}
