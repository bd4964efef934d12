/*
 * Factory for unencrypted sockets. Each createSocket overload passes its arguments unchanged to
 * the matching SocketGlue constructor. The factory reports the scheme "tcp", the default server
 * port taken from ServerInstanceLocatorPropertiesParser, and the type name "default".
 */
namespace com.melsabex.isengard.postofficehub.link.net
{
    using System.Net;
    using com.melsabex.dotnetglue.java.net;
    using com.melsabex.util.feedback;
    using com.melsabex.util.properties;
    using ServerInstanceLocatorPropertiesParser = com.melsabex.isengard.api.ServerInstanceLocatorPropertiesParser;

    /// <summary>
    /// Creates the plain, unencrypted sockets used by this application.
    /// </summary>
    public class DefaultSocketFactory : ASocketFactory, IURLSocketFactory
    {
        /// <summary>
        /// No properties can be passed in, so the factory starts from the base class's shared empty
        /// set.
        /// </summary>
        public DefaultSocketFactory(IModuleFeedbackChannel feedback) : base(feedback)
        {
        }

        public int getPort()
        {
            return ServerInstanceLocatorPropertiesParser.kDefaultServerPort;
        }

        public string getScheme()
        {
            return "tcp";
        }


        public override SocketGlue createSocket(string host, int port)
        {
            return new SocketGlue(host, port);
        }
        public override SocketGlue createSocket(string host, int port, IPAddress localHost, int localPort)
        {
            return new SocketGlue(host, port, localHost, localPort);
        }
        public override SocketGlue createSocket(IPAddress host, int port)
        {
            return new SocketGlue(host, port);
        }
        public override SocketGlue createSocket(IPAddress address, int port, IPAddress localAddress, int localPort)
        {
            return new SocketGlue(address, port, localAddress, localPort);
        }


        /// <summary>
        /// Used in the base constructor's debug message, which therefore reads "Creating default
        /// client socket factory."
        /// </summary>
        public override string getSocketType()
        {
            return "default";
        }
    }

}
