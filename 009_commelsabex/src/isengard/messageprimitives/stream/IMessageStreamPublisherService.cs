/*
 * Declares the publisher side of a message stream, which reports its interface name and subscribes
 * or unsubscribes remote addresses.
 */
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.postoffice;

namespace com.melsabex.isengard.messageprimitives.stream
{
    public interface IMessageStreamPublisherService : IMessageService
    {
        string getInterfaceName();

        /// <summary>Subscribe a remote stream at the given address.</summary>
        object subscribeToStream(Address address);

        void unsubscribeToStream(Address address);

        void SubscriptionsFinished();
    }
}
