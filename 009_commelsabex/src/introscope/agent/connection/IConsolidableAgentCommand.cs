namespace com.melsabex.introscope.agent.connection
{
    /// <summary>
    /// A command that can be folded into another queued command with the same key, so that only one
    /// of them is sent.
    /// </summary>
    public interface IConsolidableAgentCommand : IAgentServiceCommand
	{

		/// <summary> Merge the input consolidateable command into this one using the client's own consolidation algorithm. </summary>
		void merge(IConsolidableAgentCommand consolidableAgentCommand);

		/// <summary> Get the key that this consolidateable command can be merged. Commands with identical keys
		/// will be merged together using the agent's consolidation algorithm.
		/// </summary>
		string getKey();

	}
}
