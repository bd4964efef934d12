/*
 * Command object whose single method runs it with no arguments and no result.
 */
namespace com.melsabex.introscope.agent.connection
{
    public interface IAgentCommand
    {
        void handleAgentCommand();
    }
}
