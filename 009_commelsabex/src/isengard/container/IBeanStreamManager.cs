using System;
using System.Linq;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.messageprimitives.stream;

namespace com.melsabex.isengard.container
{
    /// <summary>
    /// Describe methods related to message streams. A message stream belongs to a
    /// message service provider, which publish events (data objects) to subscribers.
    ///
    /// Subscribers "subscribe" to a stream via addSubscription().
    /// </summary>
    public interface IBeanStreamManager 
    {
        /// <summary>
        /// Return the number of subscriptions a service provider has.
        /// </summary>
        int getSubscriptionCount();

        /// <summary>
        /// String form with a dynamic flag; the StreamSpecifier overload below has no such flag.
        /// </summary>
        void addSubscription(string stream, bool dynamic);

        /// <summary>
        /// Remove a subscription from this container.
        /// </summary>
        void removeSubscription(string stream);

        /// <summary>
        /// Add a stream subscription to this container.
        /// </summary>
        void addSubscription(StreamSpecifier stream);

        /// <summary>
        /// Remove a subscription from this container.
        /// </summary>
        void removeSubscription(StreamSpecifier stream);

        void createStream(string streamName, System.Type clazz);

        /// <summary>
        /// Same as the two-argument form, plus a properties map for the new stream.
        /// </summary>
        void createStream(string stream, System.Type clazz, MapGlue properties);

        void removeStream(string stream);

        /// <summary>
        /// Return a reference to a publisher, if available.
        /// </summary>
        object getPublisher();

        /// <summary>
        /// Looks up the publisher of one named stream; the parameterless form names no stream.
        /// </summary>
        object getPublisher(string streamName);
    }
}
