/*
 * Joins the consolidation, completion and bridge contracts; the new members re-declare merge and
 * getKey.
 */
namespace com.melsabex.introscope.agent.connection
{
    public interface IConsolidableAgentBridgeCommand : IConsolidableAgentCommand, IAgentServiceCommand, IAgentBridgeCommand
	{
		new void merge(IConsolidableAgentCommand consolidableAgentCommand);

		new string getKey();
	}
}
