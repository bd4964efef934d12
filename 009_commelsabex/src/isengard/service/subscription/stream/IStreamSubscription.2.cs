/*
 * Declares a message service that is told when a named stream becomes available or unavailable,
 * along with its registry entry.
 */
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.registry;

namespace com.melsabex.isengard.service.subscription.stream
{
    public interface IStreamSubscription : IMessageService
    {
        void StreamAvailable(string streamName, RegistryEntry properties);

        void StreamUnavailable(string streamName, RegistryEntry properties);
    }
}
