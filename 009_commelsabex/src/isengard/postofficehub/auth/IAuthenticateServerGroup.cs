/*
 * Declares a service that authenticates a post office for a group from a credential, host name and
 * protocol version, and returns a hub name.
 */
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.postoffice;

namespace com.melsabex.isengard.postofficehub.auth
{
    public interface IAuthenticateServerGroup : IMessageService
    {
        string authenticateAndGetHubName(PostOffice po, string groupName, object credential,
            string hostName, int protocolVersion);
    }
}
