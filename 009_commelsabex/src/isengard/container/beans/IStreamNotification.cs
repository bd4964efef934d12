/*
 * Declares callbacks for a stream becoming available or going away, each given its specifier and
 * registry entry.
 */
using com.melsabex.isengard.messageprimitives.stream;
using com.melsabex.isengard.registry;

namespace com.melsabex.isengard.container.beans
{
    public interface IStreamNotification
    {
        void streamAvailable(StreamSpecifier stream, RegistryEntry properties);

        void streamWentAway(StreamSpecifier stream, RegistryEntry properties);
    }
}
