/*
 * Declares a single completion callback that receives an int status.
 */
using com.melsabex.introscope.spec.server.beans.agent;
namespace com.melsabex.introscope.agent.connection
{
    public interface IAgentServiceCommand
    {
        void onAgentCommandCompletion(int status);
    }
}
