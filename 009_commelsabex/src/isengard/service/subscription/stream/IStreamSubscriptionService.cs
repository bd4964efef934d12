/*
 * Declares a service that subscribes an address to streams matching a pattern and later
 * unsubscribes that address.
 */
using System;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.postoffice;

namespace com.melsabex.isengard.service.subscription.stream
{
    public interface IStreamSubscriptionService : IMessageService
    {
        void subscribeToStream(String pattern, Address subscriptionAddress);

        void unsubscribeToStream(Address subscriptionAddress);
    }
}
