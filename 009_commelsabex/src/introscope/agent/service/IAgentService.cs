/*
 * Declares a service that reports an int version and is started with the agent and a MapGlue of
 * parameters.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.service;


namespace com.melsabex.introscope.agent.service
{
  public interface IAgentService {
    int IAgentService_getServiceVersion();
    void IAgentService_startService(IAgent agent, com.melsabex.dotnetglue.java.util.MapGlue parameters);    
  }
}
