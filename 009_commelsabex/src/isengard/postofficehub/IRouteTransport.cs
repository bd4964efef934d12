using com.melsabex.isengard.message;
using com.melsabex.isengard.postoffice;

namespace com.melsabex.isengard.postofficehub
{
    public interface IRouteTransport 
    {
        /// <summary>
        /// Describes the connection behind this route; getType below gives the transport kind.
        /// </summary>
        string getRouteConnectionInfo();

        /// <summary>
        /// Send a message to an address, required by routing.
        /// </summary>
        void sendMessage(AMessage message, Address address);

        /// <summary>
        /// Notification that this route is coming up.
        /// </summary>
        void routeUp(Route route);

        /// <summary>
        /// Notification that this route is virtually down.
        /// </summary>
        void routeDown(Route route);

        /// <summary>
        /// Indicate if the connection is closed to prevent double close.
        /// </summary>
        bool isClosed();

        /// <summary>
        /// Check isClosed first; its summary says it exists to prevent a double close.
        /// </summary>
        void close();

        string getType();
    }
}
