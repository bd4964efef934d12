
/*
 * Declares one callback that returns the agent name as a string.
 */
namespace com.melsabex.introscope.agent.environment
{
    public interface IAppserverEnvironmentInfoCallback
    {
		string IAppserverEnvironmentInfoCallback_getAgentName();

	}
}
