namespace com.melsabex.rave.server.api
{
	using IMessageService = com.melsabex.isengard.messageprimitives.service.IMessageService;
	
	/// <summary> implemented by the WatchedAgent
	/// </summary>
	public interface IAgentServiceLocator:IMessageService
	{
		
		/// <summary> Returns the name of the service that allows the client of to
		/// receive a service which implements IWatchedAgent.
		/// 
		/// </summary>
		/// <param name="agentName">the name of the agent for which to return the service name
		/// </param>
		/// <returns> the service name for the
		/// </returns>
		string getAgentServiceName(string agentName);
		
		/// <summary>
		/// Returns the name of the stream that allows the client to
		/// receive content changes.
		/// </summary>
		/// <param name="agentName">the name of the agent for which to return the stream name</param>
		/// <returns>the stream name for the agent</returns>
		string getAgentChangeEventStreamName(string agentName);

		/// <summary> Returns the name of the service that allows the client of to
		/// receive a service which implements IWatchedAgentAdmin.
		/// 
		/// </summary>
		/// <param name="agentName">the name of the agent
		/// </param>
		/// <returns> the agent service name for the agent
		/// </returns>
		string getAgentAdminServiceName(string agentName);
	}
}
