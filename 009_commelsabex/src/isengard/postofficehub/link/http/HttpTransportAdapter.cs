namespace com.melsabex.isengard.postofficehub.link.http
{
    using System;
    using System.IO;
    using System.Text;
    using com.melsabex.dotnetglue.javax.net.ssl;
    using com.melsabex.isengard.util.io;
    using com.melsabex.isengard.util.parameter;
    using com.melsabex.util.io;
    using com.melsabex.util.properties;
    using com.melsabex.isengard.api;

    /// <summary>
    /// This class provides the interface HTTP Transport must use to communicate with the HTTP client.
    /// </summary>
    public sealed class HttpTransportAdapter
    {

        /// <summary>
        /// The pipe connects the HTTP client side (postHttpPayloadToTransport and
        /// retrieveOutgoingHttpPayloadFromTransport) with the transport side (the incoming and
        /// outgoing streams). It is created once per adapter and released by close().
        /// </summary>
        private FullDuplexPipe fPipe;
        private string fRemoteHostName;
        private int fRemotePort;
        private int fSocketSendBufferSize;
        private int fSocketReceiveBufferSize;
        private IndexedProperties fSocketProperties;

        /// <param name="hostName">host name of the HTTP server.</param>
        /// <param name="port">the port the HTTP server.</param>
        public HttpTransportAdapter(string hostName, int port)
        {
            CheckParameter.notNull("Host Name", hostName);
            // Host and port are checked before any field is set, so a null host or a bad port
            // throws before the adapter holds any state.
            checkPortRange(port);

            fRemoteHostName = hostName;
            fPipe = new FullDuplexPipe();
            fRemotePort = port;
            // Both buffer sizes start at 32768 bytes. The locator constructor then replaces them
            // with its own values, and each of those must be positive.
            setSocketSendBufferSize(32768);
            setSocketReceiveBufferSize(32768);
        }

        /// <param name="locator">The server locator used for determining the host name and port of the HTTP server.</param>
        public HttpTransportAdapter(ServerInstanceLocator locator) : this(locator.getHostName(), locator.getPort())
        {
            // This runs after the chained constructor, so the locator's sizes replace the 32768
            // defaults. Host and port were already checked there.
            setSocketSendBufferSize(locator.getSocketSendBufferSize());
            setSocketReceiveBufferSize(locator.getSocketReceiveBufferSize());
            // setSocketProperties rejects null, so the locator must supply socket creation
            // properties.
            setSocketProperties(locator.getSocketCreationProperties());
            fSSLContext = locator.getSSLContext();
            fCipherSuites = locator.getCipherSuites();
        }

        /// <returns>properties used to create underlying socket.</returns>
        public IndexedProperties getSocketProperties()
        {
            // If properties were never set, callers get a new empty instance rather than null.
            if (fSocketProperties == null)
            {
                return new IndexedProperties();
            }
            // A copy is returned so callers cannot change the stored properties.
            // setSocketProperties also stores a copy, for the same reason.
            return getDefensiveCopy(fSocketProperties);
        }

        /// <param name="properties">properties used to create underlying socket.</param>
        public void setSocketProperties(IndexedProperties properties)
        {
            if (properties == null)
            {
                // Null input throws NullReferenceException rather than ArgumentNullException.
                throw new NullReferenceException("Socket properties is null.");
            }
            fSocketProperties = getDefensiveCopy(properties);
        }

        /// <returns>The socket receive the buffer size.</returns>
        public int getSocketReceiveBufferSize()
        {
            return fSocketReceiveBufferSize;
        }

        /// <param name="bufferSize">a positive value buffer size.</param>
        public void setSocketReceiveBufferSize(int bufferSize)
        {
            if (bufferSize <= 0)
            {
                throw new ArgumentException("illegal buffer size: " + bufferSize);
            }
            fSocketReceiveBufferSize = bufferSize;
        }

        /// <returns>The socket send the buffer size.</returns>
        public int getSocketSendBufferSize()
        {
            return fSocketSendBufferSize;
        }

        /// <param name="bufferSize">a positive value buffer size.</param>
        public void setSocketSendBufferSize(int bufferSize)
        {
            if (bufferSize <= 0)
            {
                throw new ArgumentException("illegal buffer size: " + bufferSize);
            }
            fSocketSendBufferSize = bufferSize;
        }

        /// <summary>
        /// Initiate requests from an HttpClient and sent it the HTTP server.
        /// </summary>
        /// <param name="payload">Write the HTTP request [an HTTP header (to be parse by the controller) and the MOM message] to the transport.</param>
        public void postHttpPayloadToTransport(sbyte[] payload)
        {
            // Bytes written here can then be read from getIncomingHttpTrafficStream.
            fPipe.writeToInputStream(payload);
        }

        /// <summary>
        /// Retrieve (and release to http client) outgoing http payload.
        /// </summary>
        /// <returns>Read the HTTP response (an HTTP header (to be parse by the http client) and the MOM message) from the transport.</returns>
        public sbyte[] retrieveOutgoingHttpPayloadFromTransport()
        {
            // This returns what the transport wrote to getOutgoingHttpTrafficStream.
            sbyte[] message = fPipe.readFromOutputStream();
            return message;
        }

        /// <summary>
        /// Provide the transport the stream used to read the incoming HTTP payload.
        /// </summary>
        /// <returns>The input stream.</returns>
        public Stream getIncomingHttpTrafficStream()
        {
            return fPipe.getInputStream();
        }

        /// <summary>
        /// Provides the transport the stream used to write the outgoing HTTP payload.
        /// </summary>
        public Stream getOutgoingHttpTrafficStream()
        {
            return fPipe.getOutputStream();
        }

        public string getRemoteHostName()
        {
            return fRemoteHostName;
        }

        public int getRemotePort()
        {
            return fRemotePort;
        }

        public void close()
        {
            // An IOException from closing the pipe is swallowed, so close() never passes it to the
            // caller.
            try
            {
                fPipe.close();

            }
            catch (IOException)
            {
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("HttpTransportAdapter[");
            sb.Append("addr=");
            sb.Append(getRemoteHostName());
            sb.Append(", port=");
            sb.Append(getRemotePort());
            sb.Append(", socket send buffer size [bytes]: ");
            sb.Append(getSocketSendBufferSize());
            sb.Append(", socket receive buffer size [bytes]: ");
            sb.Append(getSocketReceiveBufferSize());
            sb.Append("]");
            return sb.ToString();
        }

        private void checkPortRange(int port)
        {
            // Accepts 1 through 65535, so both 0 and 65536 are rejected.
            if (port < 1 || port > 65535)
            {
                throw new ArgumentException("port out of range:" + port);
            }
        }

        /// <param name="properties"> properties to copy. Must not be null or empty (1 or more items)
        /// </param>
        private IndexedProperties getDefensiveCopy(IndexedProperties properties)
        {
            return IndexedProperties.newInstance(properties);
        }

        public SSLContextGlue getSSLContext()
        {
            // This is null when the adapter was built from host name and port, because only the
            // locator constructor sets it.
            return fSSLContext;
        }

        private SSLContextGlue fSSLContext;
        /// <summary>
        /// Gets the cipher suites.
        /// </summary>
        /// <returns>The cipher suites.</returns>
        public string[] getCipherSuites()
        {
            // The stored array itself is returned, not a copy, unlike getSocketProperties. It is
            // null unless the locator constructor was used.
            return fCipherSuites;
        }
        private string[] fCipherSuites;
    }

}
