/*
 * Declares a handler for incoming sockets that also reports whether it is throttled.
 */
using com.melsabex.dotnetglue.java.net;

namespace com.melsabex.isengard.postofficehub.link
{
    public interface IIncomingConnectionHandler
    {
        void handleIncomingConnection(SocketGlue socket);

        bool isThrottled();
    }
}
