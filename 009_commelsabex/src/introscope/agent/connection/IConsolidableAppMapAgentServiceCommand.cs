/*
 * Joins consolidation and app-map handling; new re-declares merge and getKey, so one public method
 * can satisfy both declarations.
 */
namespace com.melsabex.introscope.agent.connection
{
    public interface IConsolidableAppMapAgentServiceCommand : IConsolidableAgentCommand, IAgentServiceCommand, IAppMapAgentServiceCommand
	{
		new void merge(IConsolidableAgentCommand consolidableAgentCommand);

		new string getKey();
	}
}
