namespace com.melsabex.introscope.agent.connection
{
    /// <summary>
    /// A container that wraps one consolidable command and gathers others of the same kind before
    /// they are merged.
    /// </summary>
    public interface IConsolidatedAgentCommand : IAgentCommand
	{
		/// <summary> Adds a consolidable agent command to this container for later consolidation of all commands. </summary>
		/// <param name="command">The command to add
		/// </param>
		void add(IConsolidatedAgentCommand command);

		/// <summary> Get the consolidable command that is inside this container. </summary>
		/// <returns> the consolidable command inside this container.
		/// </returns>
		IConsolidableAgentCommand getConsolidableAgentCommand();

	}
}
