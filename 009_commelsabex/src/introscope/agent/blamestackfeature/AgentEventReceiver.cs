/*
 * Singleton receiver that puts each finished blame-stack snapshot on the agent's event queue. When
 * the agent can't be reached, it reports the failure through AgentShim.handleError.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.spec.server.transactiontrace;


namespace com.melsabex.introscope.agent.blamestackfeature
{
	public sealed class AgentEventReceiver : IEventReceiver
	{
		public static readonly IEventReceiver INSTANCE = new AgentEventReceiver();

		private AgentEventReceiver()
		{
		}

		public void receiveSnapshot(TransactionComponentData event_Renamed)
		{
			try 
			{
				AgentShim.getAgent().IAgent_queueEvent(event_Renamed);
			}
			catch (AgentNotAvailableException e)
			{
				AgentShim.handleError("i'm too old for this", e);
			}
		}
	}
}
