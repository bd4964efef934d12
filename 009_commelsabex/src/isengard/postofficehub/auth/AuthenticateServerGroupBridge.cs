/*
 * Forwards authentication to the real IAuthenticateServerGroup service, which is looked up from
 * the post office on first use.
 */
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.postoffice;
using System;

namespace com.melsabex.isengard.postofficehub.auth
{
    public class AuthenticateServerGroupBridge : IAuthenticateServerGroup, IMessageService
    {
        private IAuthenticateServerGroup fRealService;

        public virtual string authenticateAndGetHubName(PostOffice po, string groupName,
           Object credential, string hostName, int protocolVersion)
        {
            lock (this)
            {
                // The lookup runs once under a lock on this bridge; later calls reuse the cached
                // service.
                if (fRealService == null)
                {
                    fRealService =
                       (IAuthenticateServerGroup)MessageServiceFactory.getServiceSafe(
                          po, typeof(IAuthenticateServerGroup));
                }
            }
            // This call runs outside the lock and passes null instead of the post office to the
            // real service.
            return fRealService.
               authenticateAndGetHubName(null, groupName, credential,
                                         hostName, protocolVersion);
        }
    }
}
