using com.melsabex.isengard.postoffice;

namespace com.melsabex.isengard.messageprimitives.sink
{
    /// <summary>
    /// Only the start callback returns something: the sink to use for that address.
    /// </summary>
    public interface ISinkNotification
    {
        /// <summary>Called when a sink publisher has started.</summary>
        IMessageSink sinkPublisherStarted(Address address);

        /// <summary>Called when a sink publisher has stopped.</summary>
        void sinkPublisherStopped(Address address);
    }
}
