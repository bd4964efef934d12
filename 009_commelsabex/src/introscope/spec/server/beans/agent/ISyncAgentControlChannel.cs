/*
 * Synchronous agent control service offering only ping and disconnect.
 */
using com.melsabex.isengard.messageprimitives.service;

namespace com.melsabex.introscope.spec.server.beans.agent
{
	public interface ISyncAgentControlChannel : IMessageService
	{
		void ping();
		void disconnect();
	}
}
