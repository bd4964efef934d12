/*
 * Describes the plain HTTP tunnel endpoint: the scheme "http", port 80 and the type name "http
 * tunneling". It opens no sockets itself; every createSocket overload throws
 * NotSupportedException, so callers must not ask this factory for a socket.
 */
namespace com.melsabex.isengard.postofficehub.link.net
{
    using System;
    using com.melsabex.dotnetglue.java.net;
    using com.melsabex.util.feedback;
    using com.melsabex.util.properties;
    using System.Net;

    /// <summary>
    /// Identifies the necessary properties required by http transport.
    /// </summary>
    public class HttpTunnelingSocketFactory : ASocketFactory, IHTTPSocketFactory, IURLSocketFactory
    {
        /// <summary>
        /// Takes only the feedback channel, so its properties are the base class's shared empty
        /// set.
        /// </summary>
        public HttpTunnelingSocketFactory(IModuleFeedbackChannel feedback) : base(feedback)
        {
        }

        public int getPort()
        {
            return 80;
        }

        public string getScheme()
        {
            return "http";
        }

        /// <summary>
        /// Each of the four overloads throws NotSupportedException whatever its arguments.
        /// </summary>
        public override SocketGlue createSocket(string host, int port)
        {
            throw new NotSupportedException();
        }
        public override SocketGlue createSocket(string host, int port, IPAddress localHost, int localPort)
        {
            throw new NotSupportedException();
        }
        public override SocketGlue createSocket(IPAddress host, int port)
        {
            throw new NotSupportedException();
        }
        public override SocketGlue createSocket(IPAddress address, int port, IPAddress localAddress, int localPort)
        {
            throw new NotSupportedException();
        }


        public override string getSocketType()
        {
            return "http tunneling";
        }
    }

}
