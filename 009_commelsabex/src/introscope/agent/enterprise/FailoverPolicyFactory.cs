/*
 * Builds the failover policy that fixes which server instances the agent tries and in what order.
 * The constructor stores an SSL store path taken from the configuration file's directory and
 * collects socket factory classes. It then translates the agent profile into a second property set
 * whose keys follow the names that server locator parsing reads, using either agentManager.url
 * style keys or the older enterprisemanager keys. getIsengardFailoverPolicy reads the connection
 * order from that translated set, builds one ServerInstanceLocator per identifier and wraps them
 * in a RoundRobinServerFailoverPolicy. When there is no order or no identifier parses, it falls
 * back to a single default locator.
 */
using System;
using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.agent.connection.failover;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.server.property;
using com.melsabex.introscope.agent.util;
using com.melsabex.introscope.extensions.agent.socketfactory;
using com.melsabex.isengard;
using com.melsabex.isengard.api;
using com.melsabex.util;
using com.melsabex.util.io;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.resource;
using com.melsabex.util.text;
using System.Collections.Generic;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.enterprise
{
	internal class FailoverPolicyFactory
	{
		/// <summary>
		/// Specified in milliseconds
		/// </summary>
		private readonly static int kPauseBetweenEMConnectionCyclesInMillis;

		private const string kListSeparator = ",";

		/// <summary>
		/// The agent profile as given; buildAgentConnectionOrder may write a connection order into
		/// it.
		/// </summary>
		private IndexedProperties fProperties;
		/// <summary>
		/// The translated set that every ServerInstanceLocatorPropertiesParser here reads from,
		/// including the connection order lookup.
		/// </summary>
		private IndexedProperties fIsengardProperties;
		private IStringLocalizer fLocalizer;
		private IModuleFeedbackChannel fFeedback;
		private Module fIsengardModule;
		/// <summary>
		/// The initial list is replaced in the constructor by whatever SocketFactoryAdministrator
		/// returns.
		/// </summary>
		private ListGlue fSocketFactoryClasses = new ArrayListGlue();

		/// <summary>
		/// Key under which addAgentHomeProperty stores the canonical configuration directory.
		/// </summary>
		private const string fSSLStorePath = "introscope.ssl.storepath";

		/// <param name="agent"> the agent providing needed services
		/// 
		///  </param>
		public FailoverPolicyFactory(IAgent agent) : this(agent.IAgent_getIndexedProperties(), agent.IAgent_getStringLocalizer(), agent.IAgent_getModuleFeedback(), agent)
		{
		}

		public FailoverPolicyFactory(IndexedProperties properties, IStringLocalizer localizer, IModuleFeedbackChannel feedback, IAgent agent)
		{

			fProperties = properties;
			// The path goes into the agent's own indexed properties, which the first constructor
			// also passes in as properties; with the second constructor the two objects may
			// differ.
			addAgentHomeProperty(properties, agent);
			fLocalizer = localizer;
			fFeedback = feedback;
			fIsengardModule = new Module("Isengard");

			SocketFactoryAdministrator admin = new SocketFactoryAdministrator(agent);
			// Only addNextFailoverServerLocator hands this list to its parsers; the default
			// locator parser receives null instead.
			fSocketFactoryClasses = admin.getSocketFactoryClasses();

			// Must run last: translation reads fProperties, fFeedback and fIsengardModule, all
			// assigned above.
			fIsengardProperties = translateToIsengardProperties(properties);

		}

		private void addAgentHomeProperty(IndexedProperties properties, IAgent agent)
		{
			ExtendedFile canonicalFile = null;
			IResource res = agent.IAgent_getConfigurationResource();
			Assertion.melsabexAssert(agent != null);
			// Only a file-based configuration resource has a parent directory to record; otherwise
			// the property is not added.
			if (res != null && res.IResource_isFileResource())
			{

				// Takes the parent of the resource location, so dir/IntroscopeAgent.profile yields
				// dir.
				canonicalFile = new ExtendedFile(new FileGlue(res.IResource_getLocation()).getParent());

				string path = null;
				try
				{
					path = canonicalFile.getCanonicalPath();
				}
				catch (System.IO.IOException) {}
				agent.IAgent_getIndexedProperties().addIndexedProperty(fSSLStorePath, path);
			}
		}

		/// <summary> Generate an <code>IServerFailoverPolicy</code>.
		/// <p>
		/// Based on the configured properties. If the connection order is
		/// configured, a <code>RoundRobinServerFailoverPolicy</code> will be
		/// configured. Otherwise, a policy with a single default server
		/// locator will be returned.
		/// 
		/// </summary>
		/// <returns> the Isengard failover policy
		/// </returns>
		public virtual IServerFailoverPolicy getIsengardFailoverPolicy()
		{
			// When agentManager.url keys were found, buildAgentConnectionOrder has already written
			// this order into the profile before translation.
			string connectionOrder = getIsengardProperties().getProperty("introscope.agent.enterprisemanager.connectionorder");
			if (connectionOrder == null)
			{
				getFeedbackChannel().info(fIsengardModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Enterprise_Manager_Connection_No_Connection_Order_Message", "introscope.agent.enterprisemanager.connectionorder", "IntroscopeAgent.profile"));
				return getDefaultTCPServerFailoverPolicy();
			}

			// For example, an order of "em1,em2" is split on kListSeparator into the identifiers
			// em1 and em2.
			string[] emIdentifierList = StringUtils.parseAndTrimList(connectionOrder, kListSeparator);
			ListGlue serverLocatorList = new ArrayListGlue(emIdentifierList.Length);

			for (int i = 0; i < emIdentifierList.Length; i++)
			{
				string emIdentifier = emIdentifierList[i];
				// An identifier whose locator cannot be built is skipped with a warning, so the
				// list can be shorter than the identifier array, or empty.
				addNextFailoverServerLocator(emIdentifier, serverLocatorList);
			}

			IServerFailoverPolicy failoverPolicy = null;
			// Reached when every identifier failed, for example because each one had invalid host
			// or port settings.
			if (serverLocatorList.isEmpty())
			{

				getFeedbackChannel().warn(fIsengardModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Enterprise_Manager_Connection_Invalid_Connection_Order_Message", "introscope.agent.enterprisemanager.connectionorder", "IntroscopeAgent.profile"));
				failoverPolicy = getDefaultTCPServerFailoverPolicy();
			}
			else
			{
				ServerInstanceLocator[] serverLocators;
				ListGlue vector = serverLocatorList;
				object[] @as = new ServerInstanceLocator[serverLocatorList.size()];
				// toArray fills the typed ServerInstanceLocator array; the cast through object
				// gives it back its element type.
				serverLocators = (ServerInstanceLocator[])(object)vector.toArray(@as);

				int failbackRetryIntervalSecs = 0;
				if (serverLocators.Length >= 1)
				{
					// The failback interval is read only on this path; the default policy always
					// passes 0.
					failbackRetryIntervalSecs = getFailbackRetryIntervalInSecondsFromProperties();
				}

				// Locators keep the connection order, so the first identifier listed is tried
				// first.
				failoverPolicy = new RoundRobinServerFailoverPolicy(serverLocators, kPauseBetweenEMConnectionCyclesInMillis, getReconnectDelayInSecondsProperties(fIsengardModule), failbackRetryIntervalSecs);
			}
			return failoverPolicy;

		}

		/// <summary> Generate a TCP failover policy containing one and only one
		/// <code>ServerInstanceLocator</code>.
		/// 
		/// This <code>ServerInstanceLocator</code> will be used regardless the
		/// connection been successful or not.
		/// 
		/// </summary>
		private IServerFailoverPolicy getDefaultTCPServerFailoverPolicy()
		{
			// No identifier and no socket factory list, so the parser works from the unsuffixed
			// keys that the translation produced for a single server.
			ServerInstanceLocatorPropertiesParser parser = new ServerInstanceLocatorPropertiesParser(getIsengardProperties(), true, (ListGlue) null, getFeedbackChannel());
			ServerInstanceLocator instanceLocator = parser.getServerInstanceLocator();
			// With the default local port, only the short parameters message is logged, plus a
			// warning if the local host name is not the default one; any other local port logs the
			// local endpoint as well.
			if (instanceLocator.getLocalPort() == KIsengardConfigConstants.kDefaultAgentConnectionLocalPort)
			{
				if (!instanceLocator.getLocalHostName().Equals(KIsengardConfigConstants.kDefaultAgentConnectionLocalIPAddress))
				{
					getFeedbackChannel().warn(fIsengardModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Enterprise_Manager_Connection_Invalid_Local_Host_Port_Message", ""));
				}
				getFeedbackChannel().info(fIsengardModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Enterprise_Manager_Connection_Parameters_Message", "FIXME", instanceLocator.getHostName(), IntegerGlue.toString(instanceLocator.getPort()), IntegerGlue.toString(instanceLocator.getSocketReceiveBufferSize()), IntegerGlue.toString(instanceLocator.getSocketSendBufferSize())));
			}
			else
			{
				getFeedbackChannel().info(fIsengardModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Enterprise_Manager_Connection_Parameters_Message2", "FIXME", instanceLocator.getHostName(), IntegerGlue.toString(instanceLocator.getPort()), IntegerGlue.toString(instanceLocator.getLocalPort()), instanceLocator.getLocalHostName(), IntegerGlue.toString(instanceLocator.getSocketReceiveBufferSize()), IntegerGlue.toString(instanceLocator.getSocketSendBufferSize())));
			}

			// A single locator gets a failback interval of 0.
			return new RoundRobinServerFailoverPolicy(new ServerInstanceLocator[]{instanceLocator}, kPauseBetweenEMConnectionCyclesInMillis, getReconnectDelayInSecondsProperties(fIsengardModule), 0);
		}

		/// <summary> Return the reconnect delay from the profile as an Integer object. Default
		/// to 15 if not found or if the found value is not a valid Integer
		/// representation.
		/// </summary>
		private int getReconnectDelayInSecondsProperties(Module module)
		{
			// Falls back to 15 seconds when the key is missing or not an integer; the value is
			// logged on every policy build, even when it is the default.
			int result = getProperties().safeGetIntProperty("introscope.agent.reconnectDelayInSeconds", 15, getFeedbackChannel(), getStringLocalizer());

			getFeedbackChannel().info(module, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Reconnect_Delay_Default_Changed", IntegerGlue.toString(result)));
			return result;
		}

		/// <summary>
		/// Get the value of the failback retry interval property.
		/// The property value must be number of seconds.
		/// </summary>
		private int getFailbackRetryIntervalInSecondsFromProperties()
		{
			int retryInterval = getProperties().safeGetIntProperty("introscope.agent.enterprisemanager.failbackRetryIntervalInSeconds", 0, getFeedbackChannel(), getStringLocalizer());
			// A negative value such as -5 is warned about and clamped to 0; 0 means failback is
			// disabled; a positive value such as 30 is kept and logged as enabled.
			if (retryInterval < 0)
			{
				getFeedbackChannel().warn(getStringLocalizer().IStringLocalizer_getLocalizedString("Agent_Enterprise_Manager_Failback_Interval_Error_Message"));

				retryInterval = 0;
			}
			else if (retryInterval == 0)
			{
				getFeedbackChannel().info(getStringLocalizer().IStringLocalizer_getLocalizedString("Agent_Enterprise_Manager_Failback_Disabled_Message"));
			}
			else
			{
				getFeedbackChannel().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Enterprise_Manager_Failback_Enabled_Message", IntegerGlue.toString(retryInterval)));
			}

			return retryInterval;
		}

		/// <summary>
		/// Gets the time in milliseconds to wait before triggering an EM connection
		///  attempt if the EM has become unresponsive but a hard TCP disconnect
		///  has not been encountered yet.
		/// 0 means wait indefinitely
		/// </summary>
		/// <returns> time to wait for the EM to reply before causing EM connection
		///  retry
		/// </returns>
		private int getSocketReadTimeoutFromProperties(Module module)
		{
			// The seconds value is converted to milliseconds: the default 60 becomes 60000, and 5
			// becomes 5000.
			int socketReadTimeout = 1000 * getProperties().safeGetIntProperty("introscope.agent.enterprisemanager.transport.tcp.socketReadTimeoutInSeconds", 60, getFeedbackChannel(), getStringLocalizer());

			// A negative setting such as -3 gives -3000 and is replaced by 60000; 0 is kept, and
			// per the summary above it means waiting indefinitely.
			if (socketReadTimeout < 0)
			{
				getFeedbackChannel().warn(module, getStringLocalizer().IStringLocalizer_getLocalizedString("Agent_JIP_Protocol_TCP_Socket_Read_Timeout_Invalid_Message"));

				socketReadTimeout = 60 * 1000;
			}
			else if (socketReadTimeout == 0)
			{
				getFeedbackChannel().warn(module, getStringLocalizer().IStringLocalizer_getLocalizedString("Agent_JIP_Protocol_TCP_Socket_Read_Timeout_Disabled_Message"));
			}
			else
			{
				// Divides by 1000 again so the message shows seconds.
				getFeedbackChannel().info(module, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_JIP_Protocol_TCP_Socket_Read_Timeout_Enabled_Message", IntegerGlue.toString(socketReadTimeout / 1000)));
			}

			return socketReadTimeout;
		}

		/// <summary> Add the next failover server locator to the list provided.
		/// 
		/// Suppress exceptions abound the instance locator generation.
		/// 
		/// </summary>
		private void addNextFailoverServerLocator(string emIdentifier, ListGlue serverLocatorList)
		{

			try
			{
				// Reads the keys suffixed with this identifier and gets the socket factory classes
				// for it.
				ServerInstanceLocatorPropertiesParser parser = new ServerInstanceLocatorPropertiesParser(getIsengardProperties(), true, emIdentifier, fSocketFactoryClasses, getFeedbackChannel());
				ServerInstanceLocator instanceLocator = parser.getServerInstanceLocator();
				serverLocatorList.add(instanceLocator);
			}
			catch (IsengardException iException)
			{

				// Allows the policy factory to report on the error and move on
				getFeedbackChannel().warn(fIsengardModule, getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Enterprise_Manager_Enterprise_Manager_Config_Error_Message", emIdentifier, iException.Message));
			}
		}


		/*
		* This methods go thru the inputed agent profile (properties) to determine
		* the the agent connection properties by checking which keys are available in the profile.
		* Once it determines which keys are a actually available . it maps from agent
		* properties name space to isengard names space.
		*/
		private IndexedProperties translateToIsengardProperties(IndexedProperties properties)
		{
			IndexedProperties isengardProps = null;
			bool useOldAgentConnectionKeys = false;

			// agentManager.url keys take precedence; when they yield an order, the short
			// agentManager keys are translated and the older keys are mapped as well.
			string agentConnectionOrder = buildAgentConnectionOrder(properties);
			if (agentConnectionOrder == null)
			{ //Could not determine connection order from new EM URL  look up old profile props
				// With no new-style order, the flag stops short-key translation for every
				// identifier.
				useOldAgentConnectionKeys = true;
				agentConnectionOrder = properties.getProperty("introscope.agent.enterprisemanager.connectionorder");
			}
			else
			{
				getFeedbackChannel().info(fIsengardModule, "Found new short EM connection properties in agent profile file. Will Override all old property values with new values");
			}
			MultiPropertyKeyAdapter adapter = new MultiPropertyKeyAdapter(properties);
			if (agentConnectionOrder == null)
			{
				if (!useOldAgentConnectionKeys)
				{
					translateAgentConnShortKeys(null, adapter, getFeedbackChannel());
				}
				// Without any order, only unsuffixed keys are mapped, describing a single server.
				translateKeys(null, adapter);

				isengardProps = new IndexedProperties(adapter.getAdaptedProperties());
				// Enables the one unnamed channel that the single-server setup uses.
				isengardProps.setProperty("client.enabled.channel", "default");
			}
			else
			{
				string[] emIdentifierList = StringUtils.parseAndTrimList(agentConnectionOrder, kListSeparator);

				for (int i = 0; i < emIdentifierList.Length; i++)
				{
					string emIdentifier = emIdentifierList[i];
					if (!useOldAgentConnectionKeys)
					{
						translateAgentConnShortKeys(emIdentifier, adapter, getFeedbackChannel());
					}
					// Both mapping sets are registered for the same suffix, so each identifier
					// gets its transport keys from either naming scheme.
					translateKeys(emIdentifier, adapter);
				}

				isengardProps = new IndexedProperties((MapGlue)adapter.getAdaptedProperties());

				// For example, em1 produces client.enabled.channel.em1 set to default, one enabled
				// channel per identifier.
				for (int i = 0; i < emIdentifierList.Length; i++)
				{
					string emName = emIdentifierList[i];
					isengardProps.setProperty("client.enabled.channel." + emName, "default");
				}
			}

			return isengardProps;
		}


		/* Builds a comma seperated connection order string from EM urls and modifies the agent props accordingly
		* The method checks for new keys specifying various urls for various EM first.  if those are present the 
		* comma sperated string is computed and added to agent profile connection order key .
		* */
		private string buildAgentConnectionOrder(IndexedProperties properties)
		{
			string order = null;
			// Collects every key indexed under agentManager.url, which is the input for building
			// the order.
			string[] urlKeys = properties.getIndexedKeys("agentManager.url");

			try
			{
				order = AgentConnectionOrderParser.buildConnectionOrder(new List<string>(urlKeys));
			}
			catch (Exception e)
			{
				// Any failure is logged at debug level and treated as no order, which sends
				// translation to the older keys.
				fFeedback.debug(fIsengardModule, "Exception seen when building Connection Order from new agentManager keys" + e.Message);
			}

			if (order != null)
			{
				fFeedback.info(fIsengardModule, "Connection Order '" + order + "' determined from agentManager URL's , will be used by agent");
				// Writing the order back into the profile lets the older connectionorder lookups
				// see it.
				properties.setProperty("introscope.agent.enterprisemanager.connectionorder", order);
			}
			return order;
		}

		private void translateKeys(string emIdentifier, MultiPropertyKeyAdapter adapter)
		{
			// A null suffix adds nothing in C# string concatenation, so null maps base keys such
			// as transport.tcp.host, while em1 gives transport.tcp.host.em1.
			string suffix = null;
			if (emIdentifier != null)
			{
				suffix = "." + emIdentifier;
			}

			adapter.setKeyMapping(KIsengardConfigConstants.kAgentConnectionServerHostNamePropertyKey + suffix, "transport.tcp.host" + suffix);
			adapter.setKeyMapping(KIsengardConfigConstants.kAgentConnectionServerPortPropertyKey + suffix, "transport.tcp.port" + suffix);
			// Socket factory targets nest the identifier instead of appending it:
			// client.socketfactory.default, or client.socketfactory.em1.default for em1.
			if (suffix == null)
			{
				adapter.setKeyMapping("introscope.agent.enterprisemanager.transport.tcp.socketfactory", "client.socketfactory.default");
			}
			else
			{
				adapter.setKeyMapping("introscope.agent.enterprisemanager.transport.tcp.socketfactory" + suffix, "client.socketfactory." + emIdentifier + ".default");
			}
			adapter.setKeyMapping(KIsengardConfigConstants.kAgentConnectionLocalIPAddressPropertyKey + suffix, "transport.tcp.local.ipaddress" + suffix);
			adapter.setKeyMapping(KIsengardConfigConstants.kAgentConnectionLocalPortPropertyKey + suffix, "transport.tcp.local.port" + suffix);
			adapter.setKeyMapping(KIsengardConfigConstants.kAgentConnectionReadBufferPropertyKey + suffix, "transport.tcp.readBufferSize" + suffix);
			adapter.setKeyMapping(KIsengardConfigConstants.kAgentConnectionWriteBufferPropertyKey + suffix, "transport.tcp.writeBufferSize" + suffix);
			adapter.setKeyMapping(KIsengardConfigConstants.kAgentConnectionCipherSuitesPropertyKey + suffix, "transport.tcp.ciphersuites" + suffix);
			adapter.setKeyMapping(KIsengardConfigConstants.kAgentConnectionTruststorePropertyKey + suffix, "transport.tcp.truststore" + suffix);
			adapter.setKeyMapping(KIsengardConfigConstants.kAgentConnectionTrustPasswordPropertyKey + suffix, "transport.tcp.trustpassword" + suffix);
			adapter.setKeyMapping(KIsengardConfigConstants.kAgentConnectionKeystorePropertyKey + suffix, "transport.tcp.keystore" + suffix);
			adapter.setKeyMapping(KIsengardConfigConstants.kAgentConnectionKeyPasswordPropertyKey + suffix, "transport.tcp.keypassword" + suffix);
			// Proxy keys carry no suffix, so the same proxy mappings are registered again for
			// every identifier.
			adapter.setKeyMapping("introscope.agent.enterprisemanager.transport.http.proxy.host", "transport.http.proxy.host");
			adapter.setKeyMapping("introscope.agent.enterprisemanager.transport.http.proxy.port", "transport.http.proxy.port");
			adapter.setKeyMapping("introscope.agent.enterprisemanager.transport.http.proxy.username", "transport.http.proxy.username");
			adapter.setKeyMapping("introscope.agent.enterprisemanager.transport.http.proxy.password", "transport.http.proxy.password");
			adapter.setKeyMapping("introscope.agent.enterprisemanager.transport.http.proxy.realm", "transport.http.proxy.realm");

		}

		private void translateAgentConnShortKeys(string emIdentifier, MultiPropertyKeyAdapter adapter, IModuleFeedbackChannel feedbackChannel)
		{
			string suffix = null;
			if (emIdentifier != null)
			{
				suffix = "." + emIdentifier;
			}

			//  New EM Properties determined from agentMangerUrl or agentManagerUrl.Suffix
			IServerUrlCompositeProperty url = getServerUrlCompositeProperty(suffix, adapter, feedbackChannel);

			// Host, port and socket factory are mapped only when the URL property has a value;
			// otherwise only the optional keys below are mapped.
			if (url.hasValue())
			{
				fFeedback.info("Composite URL: " + url.getSocketFactory() + " " + url.getHost() + ":" + url.getPort());
				// Host and port come from properties backed by the parsed URL object rather than
				// from plain profile keys.
				adapter.setKeyMapping(new ServerHostProperty("agentManager.host" + suffix, url), "transport.tcp.host" + suffix);
				adapter.setKeyMapping(new ServerPortProperty("agentManager.port" + suffix, url), "transport.tcp.port" + suffix);
				if (suffix == null)
				{
					// Without a suffix, the socket factory source keeps the older
					// enterprisemanager key name, while a suffixed identifier uses
					// agentManager.socketfactory.
					adapter.setKeyMapping(new ServerSocketFactoryProperty("introscope.agent.enterprisemanager.transport.tcp.socketfactory", url), "client.socketfactory.default");
				}
				else
				{
					adapter.setKeyMapping(new ServerSocketFactoryProperty("agentManager.socketfactory" + suffix, url), "client.socketfactory." + emIdentifier + ".default");
				}
			}
			else
			{
				fFeedback.info(fIsengardModule, "Unable to dertermine valid EM connection properties from agentManager url :" + url.getPropertyName() + ".Agent will nowcheck for older properties having same suffix " + suffix);
			}

			// Optional Properties
			adapter.setKeyMapping("agentManager.localIpaddress" + suffix, "transport.tcp.local.ipaddress" + suffix);
			adapter.setKeyMapping("agentManager.localPort" + suffix, "transport.tcp.local.port" + suffix);
			adapter.setKeyMapping("agentManager.readBufferSize" + suffix, "transport.tcp.readBufferSize" + suffix);
			adapter.setKeyMapping("agentManager.writeBufferSize" + suffix, "transport.tcp.writeBufferSize" + suffix);
			adapter.setKeyMapping("agentManager.cipherSuites" + suffix, "transport.tcp.ciphersuites" + suffix);
			adapter.setKeyMapping("agentManager.trustStore" + suffix, "transport.tcp.truststore" + suffix);
			adapter.setKeyMapping("agentManager.trustStorePassword" + suffix, "transport.tcp.trustpassword" + suffix);
			adapter.setKeyMapping("agentManager.keyStore" + suffix, "transport.tcp.keystore" + suffix);
			adapter.setKeyMapping("agentManager.keyStorePassword" + suffix, "transport.tcp.keypassword" + suffix);
			adapter.setKeyMapping("agentManager.httpProxy.host", "transport.http.proxy.host");
			adapter.setKeyMapping("agentManager.httpProxy.port", "transport.http.proxy.port");
			adapter.setKeyMapping("agentManager.httpProxy.username", "transport.http.proxy.username");
			adapter.setKeyMapping("agentManager.httpProxy.password", "transport.http.proxy.password");
			adapter.setKeyMapping("agentManager.httpProxy.realm", "transport.http.proxy.realm");
		}

		private IServerUrlCompositeProperty getServerUrlCompositeProperty(string suffix, MultiPropertyKeyAdapter adapter, IModuleFeedbackChannel feedbackChannel)
		{
			// For example, suffix ".em1" reads agentManager.url.em1, and a null suffix reads
			// agentManager.url.
			string propertyName = "agentManager.url" + suffix;
			string value = fProperties.getTrimmedProperty(propertyName);
			return new ServerUrlProperty(propertyName, value, feedbackChannel);
		}


		private IndexedProperties getProperties()
		{
			return fProperties;
		}


		private IndexedProperties getIsengardProperties()
		{
			return fIsengardProperties;
		}


		private IStringLocalizer getStringLocalizer()
		{
			return fLocalizer;
		}


		private IModuleFeedbackChannel getFeedbackChannel()
		{
			return fFeedback;
		}

		static FailoverPolicyFactory()
		{
			// The only assignment to this readonly field, which is why it sits in the static
			// constructor.
			kPauseBetweenEMConnectionCyclesInMillis = 10000;
		}
	}
}
