/*
 * Describes one server endpoint (host, port, the socket factory that sets the transport, an
 * optional local bind address and port, buffer sizes and socket-creation properties) and opens
 * sockets to it. valueOf writes a "host:port,factoryClass" string into properties and hands them
 * to ServerInstanceLocatorPropertiesParser, which calls the constructor and then the setters;
 * copyOf clones a locator for another host and port. The transport queries (SSL, HTTP tunneling,
 * scheme, cipher suites) all follow from the runtime type of the factory. createSocket tries the
 * host name first, then each resolved address, and applies the buffer sizes to whichever socket it
 * gets.
 */
namespace com.melsabex.isengard.api
{
	using DefaultSocketFactory = com.melsabex.isengard.postofficehub.link.net.DefaultSocketFactory;
	using IHTTPSocketFactory = com.melsabex.isengard.postofficehub.link.net.IHTTPSocketFactory;
	using ISocketFactory = com.melsabex.isengard.postofficehub.link.net.ISocketFactory;
	using IURLSocketFactory = com.melsabex.isengard.postofficehub.link.net.IURLSocketFactory;
	using ISSLSocketFactory = com.melsabex.isengard.postofficehub.link.net.ISSLSocketFactory;
	using com.melsabex.util.feedback;
	using com.melsabex.util.properties;
	using com.melsabex.isengard.util.parameter;

	using System;
	using System.Net.Sockets;
	using System.Text;
	using com.melsabex.dotnetglue.javax.net.ssl;
	using com.melsabex.dotnetglue;
	using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.net;

	public sealed class ServerInstanceLocator
	{
        public const string kDefaultLocalHostName = "localhost";
        /// <summary>
        /// Together with kDefaultLocalHostName, port 0 marks the unbound case, in which
        /// createSocket2 calls the two-argument factory overload.
        /// </summary>
        public const int kDefaultLocalPort = 0;

        private const string kDisplaySocketCreationProperties = "com.melsabex.isengard.print.socket.creation.properties";

        private string fHostName;
        private int fPort;
        private ISocketFactory fSocketFactory;

        private string fLocalHostName;
        private int fLocalPort;
        private int fSocketSendBufferSize;
        private int fSocketReceiveBufferSize;
        /// <summary>
        /// Held only as a private copy, since both the getter and the setter copy, so callers
        /// cannot change what the locator holds.
        /// </summary>
        private IndexedProperties fSocketCreationProperties;

        /// <summary>
        /// Set only by the feedback constructor and null otherwise, in which case buffer-size
        /// warnings go to standard error.
        /// </summary>
        private IModuleFeedbackChannel fFeedback;

        /// <summary>
        /// Chains to the factory constructor with a DefaultSocketFactory built on the same feedback
        /// channel, then keeps the channel for warnings.
        /// </summary>
        public ServerInstanceLocator(System.String hostName, int port, IModuleFeedbackChannel feedback) : this(hostName, port, new DefaultSocketFactory(feedback))
        {
            this.fFeedback = feedback;
        }

        /// <summary>
        /// Rejects a null host or factory and ports outside 0..65535. The host is trimmed, so " srv
        /// " and "srv" give equal locators. Both buffers start at 32768 bytes and the local end
        /// starts unbound.
        /// </summary>
        public ServerInstanceLocator(System.String hostName, int port, ISocketFactory socketFactory)
        {
            CheckParameter.notNull("Server Host Name", hostName);
            CheckParameter.notNull("Socket Factory", socketFactory);
            checkPortRange(port);

            //trim in all cases
            this.fHostName = hostName.Trim();

            fPort = port;
            fLocalHostName = kDefaultLocalHostName;
            fLocalPort = kDefaultLocalPort;
            fSocketSendBufferSize = 32768;
            //use the same size for now.
            fSocketReceiveBufferSize = 32768;
            fSocketFactory = socketFactory;
            fSocketCreationProperties = new IndexedProperties();
        }

        /// <summary>
        /// True exactly when the factory implements IHTTPSocketFactory; Equals and GetHashCode
        /// include this flag.
        /// </summary>
        public bool isHttpTunnelingRequested()
        {
            return (getSocketFactory() is IHTTPSocketFactory);
        }

        public SSLContextGlue getSSLContext()
        {

            ISSLSocketFactory sslSocketFactory = getSocketFactory() as ISSLSocketFactory;
            if (sslSocketFactory != null)
            {
                return sslSocketFactory.getSSLContext();
            }

            return null;
        }

        /// <summary>
        /// Returns null, not an empty array, when the factory is not an SSL factory; getSSLContext
        /// does the same.
        /// </summary>
        public System.String[] getCipherSuites()
        {

            if (getSocketFactory() is ISSLSocketFactory)
            {
                ISSLSocketFactory sslSocketFactory = (ISSLSocketFactory)getSocketFactory();
                return sslSocketFactory.getCipherSuites();
            }

            return null;
        }

        public bool isSSLRequested()
        {
            return (getSocketFactory() is ISSLSocketFactory);
        }

        /// <summary>
        /// Factories that do not implement IURLSocketFactory give "unknown".
        /// </summary>
        public System.String getScheme()
        {

            if (getSocketFactory() is IURLSocketFactory)
            {
                return (getSocketFactory() as IURLSocketFactory).getScheme();
            }

            return "unknown";
        }

        public System.String getHostName()
        {
            return fHostName;
        }

        public int getPort()
        {
            return fPort;
        }

        public System.String getLocalHostName()
        {
            return fLocalHostName;
        }

        /// <summary>
        /// Trims the name, then checks that it resolves unless it is exactly "localhost". A name
        /// that does not resolve raises ArgumentException and leaves the previous value in place.
        /// </summary>
        public void setLocalHostName(System.String hostName)
        {
            if (null != hostName)
                hostName = hostName.Trim();

            // "localhost" skips resolution here, but createSocket2 still resolves it once a
            // non-zero local port is set.
            if (!kDefaultLocalHostName.Equals(hostName))
            {
                try
                {
                    var address = CoreCompat.GetAddress(hostName);
                }
                catch (System.Exception e)
                {
                    throw new System.ArgumentException("No IP address can be found for the host name: " + hostName);
                }
            }

            fLocalHostName = hostName;
        }

        public int getLocalPort()
        {
            return fLocalPort;
        }

        /// <summary>
        /// Same 0..65535 range as the server port; 0 together with "localhost" selects the unbound
        /// path in createSocket2.
        /// </summary>
        public void setLocalPort(int port)
        {
            checkPortRange(port);
            fLocalPort = port;
        }

        public int getSocketReceiveBufferSize()
        {
            return fSocketReceiveBufferSize;
        }

        /// <summary>
        /// Only positive sizes are accepted. The value is applied per socket in createSocket2,
        /// where a refusal by the socket is logged rather than thrown.
        /// </summary>
        public void setSocketReceiveBufferSize(int bufferSize)
        {
            if (bufferSize <= 0)
            {
                throw new System.ArgumentException("illegal buffer size: " + bufferSize);
            }
            fSocketReceiveBufferSize = bufferSize;
        }

        public int getSocketSendBufferSize()
        {
            return fSocketSendBufferSize;
        }

        public void setSocketSendBufferSize(int bufferSize)
        {
            if (bufferSize <= 0)
            {
                throw new System.ArgumentException("illegal buffer size: " + bufferSize);
            }
            fSocketSendBufferSize = bufferSize;
        }

        public System.String getSocketType()
        {
            return getSocketFactory().getSocketType();
        }

        /// <summary>
        /// A resolution failure is swallowed and leaves addrs empty, so only the host name is
        /// tried. If connecting by name throws IOException, each resolved address is tried in order
        /// and the first working socket is returned. If all of them fail, the last IOException is
        /// rethrown, which is the original one when nothing resolved. Exceptions other than
        /// IOException bypass the retry.
        /// </summary>
        public SocketGlue createSocket()
        {
            System.Net.IPAddress[] addrs = new System.Net.IPAddress[0];
            try
            {
                //get all possible IP addresses for the given hostname
                addrs = CoreCompat.GetAddressList(getHostName());
            }
            catch (System.Exception e)
            {
                //not able to retrieve an IP name, skip a retry with all names
            }


            try
            {
                //create the actual socket
                return createSocket2(getHostName());
            }
            catch (System.IO.IOException e)
            {
                //uups, hostname didn't return a working connection try all possible IP adresses instead
                System.IO.IOException lastEx = e;
                // Example: the name resolves to two addresses and the name attempt fails; addrs[0]
                // also fails, so the socket from addrs[1] is returned.
                for (int i = 0; i < addrs.Length; i++)
                {
                    System.String address = addrs[i].ToString();

                    try
                    {
                        SocketGlue s = createSocket2(address);
                        //found a socket for this specific IP adress
                        return s;
                    }
                    catch (System.IO.IOException ex)
                    {
                        lastEx = ex;
                        //found not socket, fall to next loop iteration.
                    }
                }
                throw lastEx;
            }
        }

        private SocketGlue createSocket2(System.String host)
        {
            SocketGlue socket = null;

            // The plain overload is used only while both local settings are at their defaults.
            // Changing either one makes the factory bind to the resolved local host name and the
            // local port.
            if (getLocalHostName().Equals(kDefaultLocalHostName) && getLocalPort() == kDefaultLocalPort)
            {
                socket = getSocketFactory().createSocket(
                    host,
                    getPort());
            }
            else
            {
                socket = getSocketFactory().createSocket(
                    host,
                    getPort(),
                    CoreCompat.GetAddress(getLocalHostName()),
                    getLocalPort());
            }

            // A buffer-size failure is not fatal: the socket is returned with whatever sizes it
            // already has, and the warning reports them.
            try
            {
                socket.setSendBufferSize(getSocketSendBufferSize());
                socket.setReceiveBufferSize(getSocketReceiveBufferSize());
            }
            catch (System.Exception e)
            {
                System.String diag = "Failed to set Send/Receive Buffer Size. Keep default values: " + socket.getSendBufferSize() + "/" + socket.getReceiveBufferSize();
                if (null != fFeedback)
                {
                    fFeedback.warn(diag);
                    fFeedback.debug(e);
                }
                else
                {
                    System.Console.Error.WriteLine(diag);
                }
            }
            return socket;
        }

        public IndexedProperties getSocketCreationProperties()
        {
            return getDefensiveCopy(fSocketCreationProperties);
        }

        /// <summary>
        /// Stores a copy. When the boolean flag named by kDisplaySocketCreationProperties is set,
        /// it prints the stored properties to standard output.
        /// </summary>
        public void setSocketCreationProperties(IndexedProperties properties)
        {
            CheckParameter.notNull("Properties", properties);
            fSocketCreationProperties = getDefensiveCopy(properties);
            if (BooleanGlue.getBoolean(kDisplaySocketCreationProperties))
                System.Console.Out.WriteLine("Isengard socket creation properties: " + SupportClass.CollectionToString(fSocketCreationProperties));
        }

        /// <summary>
        /// Splits at the first ':' and the first ','. For "srv:5001,My.Factory" the indices are 3
        /// and 8, giving host "srv", port Substring(4, 4) = "5001" and factory "My.Factory". The
        /// values are written into the caller's properties, which are changed by this call. The
        /// parser then runs without defaults or server id, and a parser failure becomes
        /// SystemException.
        /// </summary>
        public static ServerInstanceLocator valueOf(System.String hostPortAndSocketFactory, IndexedProperties properties, IModuleFeedbackChannel feedback)
        {
            CheckParameter.notNull("String Representation of Socket Factory", hostPortAndSocketFactory);
            CheckParameter.notNull("Properties", properties);
            CheckParameter.notNull("Feedback Channel", feedback);

            int firstComma = hostPortAndSocketFactory.IndexOf(':');
            int secondComma = hostPortAndSocketFactory.IndexOf(',');

            System.String serverHostName = hostPortAndSocketFactory.Substring(0, (firstComma) - (0));

            int serverPort = IntegerGlue.parseInt(hostPortAndSocketFactory.Substring(firstComma + 1, (secondComma) - (firstComma + 1)));

            System.String socketFactoryName = hostPortAndSocketFactory.Substring(secondComma + 1);

            ServerInstanceLocatorPropertiesParser.setServerHostNameProperty(properties, serverHostName);
            ServerInstanceLocatorPropertiesParser.setServerPortProperty(properties, serverPort);
            ServerInstanceLocatorPropertiesParser.setSocketFactoryProperty(properties, socketFactoryName);

            ServerInstanceLocatorPropertiesParser parser = null;
            try
            {
                parser = new ServerInstanceLocatorPropertiesParser(properties, false, null, feedback);
            }
            catch (IsengardException pe)
            {
                throw new System.SystemException("Unable to parse Isengard client properties file.");
            }

            return parser.getServerInstanceLocator();
        }

        /// <summary>
        /// The new locator shares the original's factory instance but not its feedback channel, so
        /// its buffer-size warnings go to standard error. The setters re-run their checks on the
        /// copied values, including resolution of the local host name.
        /// </summary>
        public static ServerInstanceLocator copyOf(System.String host, int port, ServerInstanceLocator original)
        {
            CheckParameter.notNull("HostName", host);
            CheckParameter.notNull("ServerInstanceLocator", original);

            //create a new instance with the specific host and port
            ServerInstanceLocator locator = new ServerInstanceLocator(host, port, original.getSocketFactory());

            //adjust the values not reflected by the Constructor
            locator.setLocalHostName(original.getLocalHostName());
            locator.setLocalPort(original.getLocalPort());
            locator.setSocketSendBufferSize(original.getSocketSendBufferSize());
            locator.setSocketReceiveBufferSize(original.getSocketReceiveBufferSize());
            locator.setSocketCreationProperties(original.getSocketCreationProperties());

            return locator;
        }

        /// <summary>
        /// Hosts containing ':' are bracketed so the port stays separable: "::1" with 5001 gives
        /// "[::1]:5001," followed by the factory's full type name.
        /// </summary>
        public override System.String ToString()
        {
            System.Text.StringBuilder str = new System.Text.StringBuilder();
            str.Append(getHostName() != null && getHostName().IndexOf(':') != -1 ? "[" + getHostName() + "]" : getHostName()).Append(":").Append(getPort()).Append(",").Append(getSocketFactory().GetType().FullName);
            return str.ToString();
        }

        /// <summary>
        /// Compares the factory by full type name only, so distinct factory instances of one type
        /// count as equal; socket-creation properties are not compared.
        /// </summary>
        public override bool Equals(System.Object o)
        {
            if (o == this)
            {
                return true;
            }

            if (!(o is ServerInstanceLocator))
            {
                return false;
            }

            ServerInstanceLocator l = (ServerInstanceLocator)o;
            return getHostName().Equals(l.getHostName())
                && getPort() == l.getPort()
                && getLocalHostName().Equals(l.getLocalHostName())
                && getLocalPort() == l.getLocalPort()
                && isHttpTunnelingRequested() == l.isHttpTunnelingRequested()
                && getSocketSendBufferSize() == l.getSocketSendBufferSize()
                && getSocketReceiveBufferSize() == l.getSocketReceiveBufferSize()
                && getSocketFactory().GetType().FullName.Equals(l.getSocketFactory().GetType().FullName);
        }

        /// <summary>
        /// Combines the same fields Equals compares, so equal locators hash equally. The
        /// multiplications wrap on overflow in the default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int result = 17;

            result = 37 * result + getHostName().GetHashCode();
            result = 37 * result + getPort();
            result = 37 * result + getLocalHostName().GetHashCode();
            result = 37 * result + getLocalPort();
            result = 37 * result + (isHttpTunnelingRequested() ? 1 : 0);
            result = 37 * result + getSocketSendBufferSize();
            result = 37 * result + getSocketReceiveBufferSize();
            result = 37 * result + getSocketFactory().GetType().FullName.GetHashCode();

            return result;
        }

        private ISocketFactory getSocketFactory()
        {
            return fSocketFactory;
        }

        private IndexedProperties getDefensiveCopy(IndexedProperties properties)
        {
            //copy the passed Properties to prevent modifications
            return IndexedProperties.newInstance(properties);
        }

        /// <summary>
        /// Inclusive bounds: 0 and 65535 pass, while -1 and 65536 throw ArgumentException.
        /// </summary>
        private void checkPortRange(int port)
        {
            if (port < 0 || port > 65535)
            {
                throw new System.ArgumentException("port out of range:" + port);
            }
        }
	}
}
