using com.melsabex.introscope.spec.server.beans.agent;

namespace com.melsabex.introscope.agent.connection
{
    /// <summary>
    /// Unlike IAgentCommand, this handleAgentCommand takes an IAgentBridgeService, and the two
    /// interfaces are unrelated.
    /// </summary>
    public interface IAgentBridgeCommand : IAgentServiceCommand
    {
        /// <summary>
        /// For things that need to issue commands, or get something back from the server.
        /// </summary>
        void handleAgentCommand(IAgentBridgeService service);
    }
}
