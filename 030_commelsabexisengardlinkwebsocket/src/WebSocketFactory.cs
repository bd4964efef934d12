/*
 * Opens plain WebSocket connections to the transport endpoint for callers that expect sockets.
 * createSocket builds a URI from scheme, host, port and /transport/socket, wraps it in a
 * WebSocketAdapter, lets configureSocket set options and then connects. The constructor loads the
 * proxy settings once, and configureSocket applies them to each socket; subclasses override
 * getScheme, getPort and configureSocket to add TLS. Every overload taking an IP address or a
 * local endpoint funnels into the host-and-port overload, and connection failures leave as
 * IOException.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace com.melsabex.isengard.link.websocket {
    using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
    using XLocalizer = com.melsabex.util.XLocalizer;
    using SocketGlue = com.melsabex.dotnetglue.java.net.SocketGlue;
    using SocketConstants = com.melsabex.dotnetglue.java.net.SocketConstants;
    using SocketType = com.melsabex.dotnetglue.java.net.SocketType;
    using ProtocolFamily = com.melsabex.dotnetglue.java.net.ProtocolFamily;
    using IndexedProperties = com.melsabex.util.properties.IndexedProperties;
    using ASocketFactory = com.melsabex.isengard.postofficehub.link.net.ASocketFactory;
    using IURLSocketFactory = com.melsabex.isengard.postofficehub.link.net.IURLSocketFactory;
    using XMessageContainer = com.melsabex.util.text.XMessageContainer;
    using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;
    using XLocalizerKeys = com.melsabex.util.text.XLocalizerKeys;
    using AgentShim = com.melsabex.introscope.agent.AgentShim;

    using com.melsabex.isengard.postofficehub.link.http.client;

    using java.nio.channels;
    using System.Net.WebSockets;
    using com.melsabex.isengard.util;

    using com.melsabex.dotnetglue.extension;
    using com.melsabex.isengard.postofficehub.link.environment;

    public class WebSocketFactory : ASocketFactory, IURLSocketFactory {
        private const string scheme = "ws";
        /// <summary>
        /// Path appended to every connection URI.
        /// </summary>
        protected const String transportPath = "/transport/socket";

        private IStringLocalizer fLocalizer;

        private ProxyConfiguration config;

        public WebSocketFactory(IndexedProperties props, IModuleFeedbackChannel feedback) : base(props, feedback) {
            fLocalizer = AgentShim.getAgent().IAgent_getStringLocalizer();

            // Turns off HTTP 100-continue handshakes.
            ServicePointManager.Expect100Continue = false;

            // Proxy settings are read once at construction and reused for every socket.
            config = ProxyConfiguration.newInstance(this.getProperties(), this.getFeedbackChannel());
        }

        public static new string getSchema() {
            return scheme;
        }

        public virtual string getScheme() {
            return scheme;
        }

        protected virtual void configureSocket(WebSocketAdapter socket) {
            ClientWebSocketOptions options = socket.getClientOptions();
            // A null configuration leaves the socket without a proxy.
            options.Proxy = config != null ? config.WebProxy : null;
            if (config != null) {
                // The framework does not allow restricted headers to be set through
                // SetRequestHeader, so each header is added only when allowed; proxy-authorization
                // is sent only when the configuration has a value.
                if (!WebHeaderCollection.IsRestricted("proxy-connection")) {
                    options.SetRequestHeader("proxy-connection", "Keep-Alive");
                }
                if (!string.IsNullOrEmpty(config.ProxyAuthorization) && !WebHeaderCollection.IsRestricted("proxy-authorization")) {
                    options.SetRequestHeader("proxy-authorization", config.ProxyAuthorization);
                }
            }
        }

        public override SocketGlue createSocket(string host, int port) {
            WebSocketAdapter result = null;
            Uri uri = null;
            try {
                string scheme = this.getScheme();
                uri = new Uri(scheme + "://" + host + ":" + port.ToString() + transportPath);
                this.getFeedbackChannel().debug("Connecting to web socket " + uri.OriginalString);
                result = new WebSocketAdapter(uri, this.getProperties(), this.getFeedbackChannel());
                this.configureSocket(result);
                result.connect();
                return result;
            } catch (WebSocketException x) {
                // WebSocket errors are logged with their error code before rethrowing; every
                // failure leaves as IOException, with the original kept as the inner exception.
                this.getFeedbackChannel().warn(
                    String.Format("WebSocketException in connect to {0}, WebSocketErrorCode: {1}, StackTracr: {2}",
                    uri != null ? uri.ToString() : "Null", x.WebSocketErrorCode, x.StackTrace));
                throw new IOException(x.Message, x);
            } catch (Exception x) {
                throw new IOException(x.Message, x);
            }
        }

        public override SocketGlue createSocket(IPAddress addr, int port) {
            // The address is turned back into text and goes through the host overload.
            String addrStr = addr.ToString();
            return createSocket(addrStr, port);
        }

        public override SocketGlue createSocket(string host, int port, IPAddress localAddr, int localPort) {
            // The local address and port are ignored, and the WebSocket client picks its own local
            // endpoint.
            return createSocket(host, port);
        }

        public override SocketGlue createSocket(IPAddress addr, int port, IPAddress localAddr, int localPort) {
            return createSocket(addr, port);
        }

        /// <summary>
        /// Default port for the ws scheme; createSocket does not use it and takes the port from its
        /// caller.
        /// </summary>
        public virtual int getPort() {
            return 80;
        }

        public String getSocketType() {
            return "websocket";
        }
    }
}
