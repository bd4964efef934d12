namespace com.melsabex.rave.agent.api
{
	
	using IMessageService = com.melsabex.isengard.messageprimitives.service.IMessageService;
	
	/// <summary>
	/// Configuration crosses the wire as raw bytes in both directions, so getRaveConfig and
	/// setRaveConfig must use the same format.
	/// </summary>
	public interface IRaveAgentService:IMessageService
	{
		
		
		/// <summary> Called by the Server to obtain the current configuration of the agent.</summary>
		/// <returns> the current configuration of the agent
		/// </returns>
		sbyte[] getRaveConfig();

		/// <summary> Called by the Server to set a new configuration for the agent</summary>
		void setRaveConfig(sbyte[] newConfig);
		
		/// <summary>
		/// The Server calls this to tell the agent to stop sending agent name mapping notifications to
		/// the EM (after the initial startup processing). 
		/// </summary>
		/// <param name="reqId">The id of the stop request. All calls in one round have the same id, but consecutive calls have different ids.</param>
		void stopAgentNameMappingNotification(int reqId);
	}
}
