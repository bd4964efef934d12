/*
 * Describes the HTTPS tunnel endpoint: the scheme "https", port 443 and the type name "https
 * tunneling". Through ASSLSocketFactory it keeps the given properties and can build an SSL context
 * from them, but every createSocket overload throws NotSupportedException.
 */
namespace com.melsabex.isengard.postofficehub.link.net
{
    using System;
    using com.melsabex.dotnetglue.java.net;
    using com.melsabex.util.feedback;
    using com.melsabex.util.properties;
    using System.Net;

    /// <summary>
    /// Identifies the necessary properties required for https/ssl transport.
    /// </summary>
    public class HttpsTunnelingSocketFactory : ASSLSocketFactory, IHTTPSocketFactory, IURLSocketFactory
    {
        /// <summary>
        /// The properties must not be null; the base class reads the server id from them and later
        /// passes a copy of them to SSL context creation.
        /// </summary>
        public HttpsTunnelingSocketFactory(IndexedProperties properties, IModuleFeedbackChannel feedback) : base(properties, feedback)
        {
        }

        public int getPort()
        {
            return 443;
        }

        public string getScheme()
        {
            return "https";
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
            return "https tunneling";
        }
    }
}
