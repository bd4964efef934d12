/*
 * Carries a monitor event context and, when handled, passes it to the bridge service's
 * clamp-change handler.
 */
using com.melsabex.apm.spec.server.beans.clamp;
using com.melsabex.introscope.spec.server.beans.agent;

namespace com.melsabex.introscope.agent.connection
{
	/// <summary> Notifies the IAgentBridgeService of a change to a metric clamp.
	/// 
	/// </summary>
	public class AgentMetricClampCommand:IAgentBridgeCommand, IAgentServiceCommand
	{
		private AgentMonitorEventContext fContext;
		
		public AgentMetricClampCommand(AgentMonitorEventContext context)
		{
			fContext = context;
		}

		#region IAgentServiceCommand Members
		/// <summary>
		/// Completion is ignored whatever the status.
		/// </summary>
		public virtual void  onAgentCommandCompletion(int status)
		{
		}
		
		public virtual void  handleAgentCommand(IAgentBridgeService service)
		{
            service.handleClampChanged(fContext);
		}
		#endregion
	}
}
