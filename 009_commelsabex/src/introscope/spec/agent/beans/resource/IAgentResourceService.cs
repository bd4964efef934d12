/*
 * Message service that returns a string for a given resource path.
 */
using com.melsabex.isengard.messageprimitives.service;


namespace com.melsabex.introscope.spec.agent.beans.resource
{
	public interface IAgentResourceService : IMessageService
	{
		string getResource(string path);
	}
}
