namespace com.melsabex.isengard.container
{
	/// <summary>
	/// Instance data handed to an agent bean through its bean descriptor: the agent the bean
	/// works for. Kept beside the agent it names, as the rave agent is not part of the core.
	/// </summary>
	public class AgentBeanParamContainer
	{
		public com.melsabex.rave.agent.RaveAgent raveAgent;

		public AgentBeanParamContainer(com.melsabex.rave.agent.RaveAgent agent)
		{
			raveAgent = agent;
		}
	}
}
