using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.postoffice;

namespace com.melsabex.isengard.messageprimitives.sink
{
    /// <summary>
    /// stopPublishing takes the same fromAddress given to startPublishing, not the address it
    /// returned.
    /// </summary>
    public interface IMessageSinkService : IMessageService
    {
        /// <summary>
        /// Return the Address a publisher should start publishing on, given a fromAddress.
        /// </summary>
        Address startPublishing(Address fromAddress);

        void stopPublishing(Address fromAddress);
    }
}
