using System.Net;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.dotnetglue.javax.net.ssl;

namespace com.melsabex.isengard.postofficehub.link.net
{
    /// <summary>Create client and server sockets.</summary>
    public interface ISocketFactory
    {
        /// <summary>Create a client socket connected to a server.</summary>
        SocketGlue createSocket(string host, int port);

        /// <summary>Create a client socket connected to a server with host/port binding to local.</summary>
        SocketGlue createSocket(string host, int port, IPAddress localHost, int localPort);

        SocketGlue createSocket(IPAddress host, int port);

        SocketGlue createSocket(IPAddress address, int port, IPAddress localAddress, int localPort);

        /// <summary>
        /// Only this factory reports a socket type; the jip.ext one has no such member.
        /// </summary>
        string getSocketType();
    }

    public interface ISSLSocketFactory : ISocketFactory
    {
        SSLContextGlue getSSLContext();

        string[] getCipherSuites();
    }

    /// <summary>
    /// Not derived from ISocketFactory; it only supplies a scheme and a port.
    /// </summary>
    public interface IURLSocketFactory
    {
        string getScheme();

        int getPort();
    }
}
