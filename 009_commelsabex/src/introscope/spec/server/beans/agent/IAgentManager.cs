/*
 * Creates an agent bridge service from an async control channel address and sync control channel
 * info, returning its MessageServiceInfo.
 */
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.postoffice;


namespace com.melsabex.introscope.spec.server.beans.agent
{
	public interface IAgentManager : IMessageService
	{
		MessageServiceInfo createNewAgentBridgeService(Address asyncAgentControlChannelAddress, MessageServiceInfo syncAgentControlChannelInfo);
	}
}
