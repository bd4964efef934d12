/*
 * Message service that sends one configuration file's bytes, as sbyte[], with its name and
 * destination directory.
 */
using com.melsabex.isengard.messageprimitives.service;


namespace com.melsabex.introscope.spec.agent.beans.remoteconfiguration
{
	public interface IAgentRemoteConfigurationService : IMessageService
	{
		void sendConfigurationFile(string fileName, string destinationDir, sbyte[] fileData);
	}
}
