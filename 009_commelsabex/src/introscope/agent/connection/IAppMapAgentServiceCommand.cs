/*
 * Extends the completion contract with a handler that receives an IAppMapAgentService.
 */
using com.melsabex.introscope.spec.server.beans.agent;

namespace com.melsabex.introscope.agent.connection
{
    public interface IAppMapAgentServiceCommand : IAgentServiceCommand
    {
        void handleAgentCommand(IAppMapAgentService service);
    }
}
