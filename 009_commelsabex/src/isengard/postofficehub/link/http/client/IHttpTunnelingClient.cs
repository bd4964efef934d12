/*
 * Declares a tunneling client that connects, optionally through a proxy, disconnects, and
 * exchanges byte arrays with the server.
 */
namespace com.melsabex.isengard.postofficehub.link.http.client
{
    public interface IHttpTunnelingClient
    {
        void connect();

        void connect(ProxyConfiguration server);

        void disconnect();

        sbyte[] transfer(sbyte[] serverData);
    }
}
