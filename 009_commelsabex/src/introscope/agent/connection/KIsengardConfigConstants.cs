/*
 * Holds the configuration property names an agent reads to reach its server connection, along with
 * the default values that go with them. Long dotted keys under the transport.tcp and
 * transport.http.proxy prefixes sit beside shorter agentManager keys for the same settings, and
 * one further key names the connection compatibility version. Some keys are compile-time constants
 * and others are static readonly fields filled in by the static constructor. The class cannot be
 * instantiated.
 */
using com.melsabex.isengard.api;
namespace com.melsabex.introscope.agent.connection
{
	public class KIsengardConfigConstants
	{
		/// <summary>
		/// Static readonly rather than const, so code in other assemblies reads this value at run
		/// time instead of keeping a copy made when it was compiled, as it does for the const keys
		/// below.
		/// </summary>
		public static readonly System.String kAgentConnectionServerHostNamePropertyKey;
		public static readonly System.String kAgentConnectionServerPortPropertyKey;
		/// <summary>
		/// Runs once before the first use of any static field, so every readonly key and default is
		/// set before a caller can read it; the const members need no such step.
		/// </summary>
		static KIsengardConfigConstants()
		{
			kAgentConnectionServerHostNamePropertyKey = "introscope.agent.enterprisemanager.transport.tcp.host";
			kAgentConnectionServerPortPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.port";
			kAgentConnectionLocalIPAddressPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.local.ipaddress";
			kAgentConnectionLocalPortPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.local.port";
			kAgentConnectionReadBufferPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.readBufferSize";
			kAgentConnectionWriteBufferPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.writeBufferSize";
			kAgentConnectionCipherSuitesPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.ciphersuites";
			kAgentConnectionTruststorePropertyKey = "introscope.agent.enterprisemanager.transport.tcp.truststore";
			kAgentConnectionTrustPasswordPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.trustpassword";
			kAgentConnectionKeystorePropertyKey = "introscope.agent.enterprisemanager.transport.tcp.keystore";
			kAgentConnectionKeyPasswordPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.keypassword";
			// Defaults paired with the host and port keys: localhost and port 5001.
			kDefaultAgentConnectionHostname = "localhost";
			kDefaultAgentConnectionPort = 5001;
			// The local bind defaults come from ServerInstanceLocatorPropertiesParser, so they
			// follow whatever that class defines instead of being repeated here.
			kDefaultAgentConnectionLocalIPAddress = ServerInstanceLocatorPropertiesParser.kDefaultLocalHostName;
			kDefaultAgentConnectionLocalPort = ServerInstanceLocatorPropertiesParser.kDefaultLocalPort;
			// Both socket buffer defaults work out to 32 * 1024 = 32768 bytes.
			kDefaultAgentServerTCPWriteBufferSize = 32 * 1024;
			kDefaultAgentServerTCPReadBufferSize = 32 * 1024;
		}
		
		
		
		/// <summary>
		/// This key and the HTTP proxy keys are const, so their text is copied into each caller at
		/// compile time; changing one means rebuilding those callers.
		/// </summary>
		public const System.String kAgentConnectionSocketFactoryPropertyKey = "introscope.agent.enterprisemanager.transport.tcp.socketfactory";
		
		public static readonly System.String kAgentConnectionLocalIPAddressPropertyKey;
		public static readonly System.String kAgentConnectionLocalPortPropertyKey;
		public static readonly System.String kAgentConnectionReadBufferPropertyKey;
		public static readonly System.String kAgentConnectionWriteBufferPropertyKey;
		
		public static readonly System.String kAgentConnectionCipherSuitesPropertyKey;
		public static readonly System.String kAgentConnectionTruststorePropertyKey;
		public static readonly System.String kAgentConnectionTrustPasswordPropertyKey;
		public static readonly System.String kAgentConnectionKeystorePropertyKey;
		public static readonly System.String kAgentConnectionKeyPasswordPropertyKey;
		
		public const System.String kAgentConnectionHttpProxyHostPropertyKey = "introscope.agent.enterprisemanager.transport.http.proxy.host";
		public const System.String kAgentConnectionHttpProxyPortPropertyKey = "introscope.agent.enterprisemanager.transport.http.proxy.port";
		public const System.String kAgentConnectionHttpProxyUserNamePropertyKey = "introscope.agent.enterprisemanager.transport.http.proxy.username";
		public const System.String kAgentConnectionHttpProxyPasswordPropertyKey = "introscope.agent.enterprisemanager.transport.http.proxy.password";
		public const System.String kAgentConnectionHttpProxyRealmPropertyKey = "introscope.agent.enterprisemanager.transport.http.proxy.realm";
		
		
		public static readonly System.String kDefaultAgentConnectionHostname;
		public static readonly int kDefaultAgentConnectionPort;
		public static readonly System.String kDefaultAgentConnectionLocalIPAddress;
		public static readonly int kDefaultAgentConnectionLocalPort;
		
		public static readonly int kDefaultAgentServerTCPWriteBufferSize;
		public static readonly int kDefaultAgentServerTCPReadBufferSize;
		
		
		
		// Old short property keys.
		public const System.String kAgentConnectionServerHostNameShortPropertyKey = "agentManager.host";
		/// <summary>
		/// Each short key mirrors one long key above, for example agentManager.port beside the
		/// transport.tcp.port key, and all of the short keys here are const.
		/// </summary>
		public const System.String kAgentConnectionServerPortShortPropertyKey = "agentManager.port";
		public const System.String kAgentConnectionSocketFactoryShortPropertyKey = "agentManager.socketfactory";
		public const System.String kAgentConnectionLocalIPAddressShortPropertyKey = "agentManager.localIpaddress";
		public const System.String kAgentConnectionLocalPortPropertyShortKey = "agentManager.localPort";
		public const System.String kAgentConnectionReadBufferPropertyShortKey = "agentManager.readBufferSize";
		public const System.String kAgentConnectionWriteBufferPropertyShortKey = "agentManager.writeBufferSize";
		
		public const System.String kAgentConnectionCipherSuitesShortPropertyKey = "agentManager.cipherSuites";
		public const System.String kAgentConnectionTruststoreShortPropertyKey = "agentManager.trustStore";
		public const System.String kAgentConnectionTrustPasswordShortPropertyKey = "agentManager.trustStorePassword";
		public const System.String kAgentConnectionKeystoreShortPropertyKey = "agentManager.keyStore";
		public const System.String kAgentConnectionKeyPasswordShortPropertyKey = "agentManager.keyStorePassword";
		
		public const System.String kAgentConnectionHttpProxyHostShortPropertyKey = "agentManager.httpProxy.host";
		public const System.String kAgentConnectionHttpProxyPortShortPropertyKey = "agentManager.httpProxy.port";
		public const System.String kAgentConnectionHttpProxyUserNameShortPropertyKey = "agentManager.httpProxy.username";
		public const System.String kAgentConnectionHttpProxyPasswordShortPropertyKey = "agentManager.httpProxy.password";
		public const System.String kAgentConnectionHttpProxyRealmShortPropertyKey = "agentManager.httpProxy.realm";
		
		/// <summary>
		/// Names the property that carries the connection compatibility version; no short form of
		/// it is declared here.
		/// </summary>
		public const System.String kAgentConnectionCompatibilityVersion = "introscope.agent.connection.compatibility.version";
		
		/// <summary>
		/// Private, so the class serves only as a holder of static keys and defaults.
		/// </summary>
		private KIsengardConfigConstants()
		{
			// prevent instantiation.
		}
	}
}
