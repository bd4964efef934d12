namespace com.melsabex.isengard.api
{
	using ISocketFactory = com.melsabex.isengard.postofficehub.link.net.ISocketFactory;
	using DefaultSocketFactory = com.melsabex.isengard.postofficehub.link.net.DefaultSocketFactory;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using StringUtils = com.melsabex.util.StringUtils;
	using IndexedProperties = com.melsabex.util.properties.IndexedProperties;
	using CheckParameter = com.melsabex.isengard.util.parameter.CheckParameter;

	using System;
	using com.melsabex.dotnetglue.java.lang;
	using com.melsabex.dotnetglue.java.util;

	/// <summary>
	/// Builds a locator from configuration properties; with a server id every key gets that id
	/// appended, and with defaults enabled missing entries fall back to built-in values.
	/// </summary>
	public class ServerInstanceLocatorPropertiesParser
	{
		/// <summary>
		/// Provides access to the initialized <seealso cref="ServerInstanceLocator"/>.
		/// </summary>
		/// <returns> instance representing the configuration set in the <seealso cref="Properties"/> instance given to
		/// this object's constructor. </returns>
		public virtual ServerInstanceLocator getServerInstanceLocator()
		{
			return fServerInstanceLocator;
		}

		/// <summary>
		/// Default fully-qualified host name or IP of the target server
		/// </summary>
		public const string kDefaultServerHostName = "localhost";

		/// <summary>
		/// Default port number for connecting to the target server
		/// </summary>
		public const int kDefaultServerPort = 5001;

		/// <summary>
		/// Default host name or IP of the local end of a socket connection
		/// </summary>
		public static readonly string kDefaultLocalHostName = kDefaultServerHostName;

		/// <summary>
		/// Default port number of the local end of a socket connection (zero for anonymous new port)
		/// </summary>
		public static readonly int kDefaultLocalPort = 0;

		public static readonly string kDefaultSocketFactory = typeof(DefaultSocketFactory).FullName;

		/// <summary>
		/// Name of <seealso cref="Properties"/> entry for the SocketFactory protocol
		/// </summary>
		public const string kEnabledCommunicationChannelProperty = "client.enabled.channel";

		/// <summary>
		/// Prefix for <seealso cref="Properties"/> entries for specific SocketFactory implementations
		/// </summary>
		public const string kSocketFactoryPropertyPrefix = "client.socketfactory.";

		public const string kServerHostNameProperty = "transport.tcp.host";
		public const string kServerPortProperty = "transport.tcp.port";
		public const string kSocketLocalHostNameProperty = "transport.tcp.local.ipaddress";
		public const string kSocketLocalPortProperty = "transport.tcp.local.port";
		public const string kSocketSendBufferSizeProperty = "transport.tcp.writeBufferSize";
		public const string kSocketReceiveBufferSizeProperty = "transport.tcp.readBufferSize";
		public const string kSocketCipherSuitesProperty = "transport.tcp.ciphersuites";
		public static readonly string kSocketCipherSuitesPropertyPrefix = "transport.tcp.ciphersuites.";
		public const string kSocketTruststoreProperty = "transport.tcp.truststore";
		public static readonly string kSocketTruststorePropertyPrefix = "transport.tcp.truststore.";
		public const string kSocketTrustPasswordProperty = "transport.tcp.trustpassword";
		public static readonly string kSocketTrustPasswordPropertyPrefix = "transport.tcp.trustpassword.";
		public const string kSocketKeystoreProperty = "transport.tcp.keystore";
		public static readonly string kSocketKeystorePropertyPrefix = "transport.tcp.keystore.";
		public const string kSocketKeyPasswordProperty = "transport.tcp.keypassword";
		public static readonly string kSocketKeyPasswordPropertyPrefix = "transport.tcp.keypassword.";
		public const string kProxyHostProperty = "transport.http.proxy.host";
		public const string kProxyPortProperty = "transport.http.proxy.port";
		public const string kProxyUserNameProperty = "transport.http.proxy.username";
		public const string kProxyPasswordProperty = "transport.http.proxy.password";
		public const string kProxyRealmProperty = "transport.http.proxy.realm";

		/// <summary>
		/// Name of <seealso cref="Properties"/> entry (temporarily added) that holds the current server id.
		/// </summary>
		public const string kServerIdProperty = "client.current.serverId";
		private const string kDefaultServerId = "";

		/// <summary>
		/// Our auto-reconnect socket factories are designed to work best together.
		/// </summary>
		private const string kReconnectChannel = "auto_reconnect";

		private ServerInstanceLocator fServerInstanceLocator;
		private string fServerId;
		private bool fUseDefaultValues;
		private ListGlue fSocketFactoryClasses;
		private IModuleFeedbackChannel fFeedbackChannel;

		/// <summary>
		/// This overload checks the given factory class list before loading a factory class
		/// by name.
		/// </summary>
		public ServerInstanceLocatorPropertiesParser(IndexedProperties properties, bool useDefaultValues, ListGlue socketFactoryClasses, IModuleFeedbackChannel feedback)
		{
			CheckParameter.notNull("Properties", properties);
			CheckParameter.notNull("Feedback Channel", feedback);

			fFeedbackChannel = feedback;
			fServerId = kDefaultServerId;
			fUseDefaultValues = useDefaultValues;
			fSocketFactoryClasses = socketFactoryClasses;
			fServerInstanceLocator = initializeServerInstanceLocator(properties);
		}

		public ServerInstanceLocatorPropertiesParser(IndexedProperties properties, bool useDefaultValues, string serverId, ListGlue socketFactoryClasses, IModuleFeedbackChannel feedback)
		{
			CheckParameter.notNull("Properties", properties);
			CheckParameter.notNull("Feedback Channel", feedback);
			CheckParameter.notEmptyString("Server Id", serverId);

			fFeedbackChannel = feedback;
			fServerId = serverId;
			fUseDefaultValues = useDefaultValues;
			fSocketFactoryClasses = socketFactoryClasses;
			fServerInstanceLocator = initializeServerInstanceLocator(properties);
		}

		/// <param name="properties"> holds configuration for a connection to a server or server pool. </param>
		public static void setServerHostNameProperty(IndexedProperties properties, string hostName)
		{
			CheckParameter.notNull("Properties", properties);
			CheckParameter.notNull("Server Host Name", hostName);

			properties.put(kServerHostNameProperty, hostName);
		}

		/// <param name="properties"> holds configuration for a connection to a server or server pool. </param>
		public static void setServerPortProperty(IndexedProperties properties, int port)
		{
			CheckParameter.notNull("Properties", properties);

			properties.put(kServerPortProperty, Convert.ToString(port));
		}

		/// <param name="properties"> holds configuration for a connection to a server or server pool. </param>
		public static void setSocketFactoryProperty(IndexedProperties properties, string className)
		{
			CheckParameter.notNull("Properties", properties);
			CheckParameter.notNull("Socket Factory Class Name", className);

			// Always selects the auto_reconnect channel and stores the class under that channel's
			// key, replacing any channel set before.
			properties.put(kEnabledCommunicationChannelProperty, kReconnectChannel);
			properties.put(kSocketFactoryPropertyPrefix + kReconnectChannel, className);
		}

		private ServerInstanceLocator initializeServerInstanceLocator(IndexedProperties properties)
		{
			// The channel must be known first, because the factory class is looked up under a key
			// that includes it.
			string channel = initializeEnabledChannel(properties);
			ISocketFactory socketFactory = initializeSocketFactory(properties, channel);

			string hostName = initializeServerHostName(properties);
			int port = initializeServerPort(properties);

			ServerInstanceLocator locator = null;
			try
			{
				locator = new ServerInstanceLocator(hostName, port, socketFactory);
			}
			catch (System.Exception e)
			{
				throw new IsengardException("Failed to create server instance locator.", e);
			}

			// Socket creation properties are attached before the local settings so a later invalid
			// value still fails the whole build.
			locator.setSocketCreationProperties(properties);

			initializeSocketLocalHostName(properties, locator);
			initializeSocketLocalPort(properties, locator);
			initializeSocketSendBufferSize(properties, locator);
			initializeSocketReceiveBufferSize(properties, locator);

			return locator;
		}

		private string initializeEnabledChannel(PropertiesGlue properties)
		{
			string key = appendServerIdToPropertyKey(kEnabledCommunicationChannelProperty);
			string value = StringUtils.trim(properties.getProperty(key));

			// Without defaults a missing channel is an error; with defaults it may stay null and
			// the default factory is used.
			if (null == value && false == usingDefaultValues())
			{
				throw new IsengardException("Invalid value for '" + key + "' property: " + value);
			}

			return value;
		}

		private string initializeServerHostName(PropertiesGlue properties)
		{
			string key = appendServerIdToPropertyKey(kServerHostNameProperty);
			string value = StringUtils.trim(properties.getProperty(key));

			if (null == value)
			{
				if (usingDefaultValues())
				{
					value = kDefaultServerHostName;
				}
				else
				{
					throw new IsengardException("Invalid value for '" + key + "' property: " + value);
				}
			}

			return value;
		}

		private int initializeServerPort(PropertiesGlue properties)
		{
			string key = appendServerIdToPropertyKey(kServerPortProperty);
			string value = StringUtils.trim(properties.getProperty(key));

			int port = 0;
			// A missing port only falls back when defaults are on; otherwise parsing null fails
			// and is reported under the port key.
			if (null == value && usingDefaultValues())
			{
				port = kDefaultServerPort;
			}
			else
			{
				try
				{
					port = IntegerGlue.parseInt(value);
				}
				catch (System.Exception nfe)
				{
					throw new IsengardException("Invalid value for '" + key + "' property: " + value, nfe);
				}
			}

			return port;
		}

		private ISocketFactory initializeSocketFactory(IndexedProperties properties, string channel)
		{
			// This copy is not used afterwards; the factory receives the caller's properties
			// directly.
			IndexedProperties localProperties = new IndexedProperties((MapGlue) properties);

			if (fFeedbackChannel.isDebugEnabled())
			{
				fFeedbackChannel.debug("Creating socket factory for " + channel);
			}

			//If we're using default values, it's possible that we haven't properties for individual channels.
			string key = appendServerIdToPropertyKey(kSocketFactoryPropertyPrefix);
			string factoryClassName = StringUtils.trim(properties.getNamedProperty(key, channel));

			try
			{
				//Need to make the server id available for the socket factory.
				properties.setProperty(kServerIdProperty, getServerId());

				Type factoryClass = getSocketFactoryClass(factoryClassName);
				return (ISocketFactory) SocketFactoryUtils.createSocketFactory(factoryClass, properties, fFeedbackChannel);
			}
			catch (System.Exception e)
			{
				fFeedbackChannel.debug("Failed to create socket factory.", e);
				throw new IsengardException("Exception creating socket factory for '" + key + channel + "' property: " + factoryClassName + ": " + e.Message, e);
			}
			finally
			{

				//Remove the server id from the properties, since we should not need it anymore.
				//No need to re-add it at the end of this method, its life ends here.
				properties.remove(kServerIdProperty);
			}
		}

		private Type getSocketFactoryClass(string factoryClassName)
		{
			if (null == factoryClassName)
			{
				if (usingDefaultValues())
				{
					return ClassGlue.forName(kDefaultSocketFactory);
				}
				// Without defaults a missing class name yields null, which makes factory creation
				// fail with an exception.
				return null;
			}

			if (null != fSocketFactoryClasses)
			{
				//first check how this is handled, before forcing a classload.
				IteratorGlue i = fSocketFactoryClasses.iterator();
				while (i.hasNext())
				{
					Type clazz = (Type) i.next();
					if (clazz.FullName.Equals(factoryClassName))
					{
						return clazz;
					}
				}
			}
			return ClassGlue.forName(factoryClassName);
		}

		/// <summary>
		/// A missing local host name leaves the locator's own default in place unless defaults are
		/// explicitly on.
		/// </summary>
		private void initializeSocketLocalHostName(PropertiesGlue properties, ServerInstanceLocator locator)
		{
			string key = appendServerIdToPropertyKey(kSocketLocalHostNameProperty);
			string value = StringUtils.trim(properties.getProperty(key));

			if (null == value)
			{
				if (usingDefaultValues())
				{
					locator.setLocalHostName(kDefaultLocalHostName);
				}
			}
			else
			{
				try
				{
					locator.setLocalHostName(value);
				}
				catch (System.Exception ipae)
				{
					throw new IsengardException("Invalid value for '" + key + "' property: " + value, ipae);
				}
			}
		}

		private void initializeSocketLocalPort(PropertiesGlue properties, ServerInstanceLocator locator)
		{
			string key = appendServerIdToPropertyKey(kSocketLocalPortProperty);
			string value = StringUtils.trim(properties.getProperty(key));

			if (null == value)
			{
				if (usingDefaultValues())
				{
					locator.setLocalPort(kDefaultLocalPort);
				}
			}
			else
			{
				try
				{
					locator.setLocalPort(IntegerGlue.parseInt(value));
				}
				catch (System.Exception nfe)
				{
					throw new IsengardException("Invalid value for '" + key + "' property: " + value, nfe);
				}
			}
		}

		private void initializeSocketSendBufferSize(PropertiesGlue properties, ServerInstanceLocator locator)
		{
			string key = appendServerIdToPropertyKey(kSocketSendBufferSizeProperty);
			string value = StringUtils.trim(properties.getProperty(key));

			// A missing buffer size keeps the locator's 32768 byte default; a non-positive or
			// unparsable value fails the build.
			if (null != value)
			{
				try
				{
					locator.setSocketSendBufferSize(IntegerGlue.parseInt(value));
				}
				catch (System.Exception nfe)
				{
					throw new IsengardException("Invalid value for '" + key + "' property: " + value, nfe);
				}
			}
		}

		private void initializeSocketReceiveBufferSize(PropertiesGlue properties, ServerInstanceLocator locator)
		{
			string key = appendServerIdToPropertyKey(kSocketReceiveBufferSizeProperty);
			string value = StringUtils.trim(properties.getProperty(key));

			if (null != value)
			{
				try
				{
					locator.setSocketReceiveBufferSize(IntegerGlue.parseInt(value));
				}
				catch (System.Exception nfe)
				{
					throw new IsengardException("Invalid value for '" + key + "' property: " + value, nfe);
				}
			}
		}

		private string getServerId()
		{
			return fServerId;
		}

		private bool usingDefaultValues()
		{
			return fUseDefaultValues;
		}

		/// <summary>
		/// With server id "a", "transport.tcp.host" becomes "transport.tcp.host.a", while the
		/// prefix "client.socketfactory." becomes "client.socketfactory.a.".
		/// </summary>
		private string appendServerIdToPropertyKey(string propertyKey)
		{
			string newPropertyKey = null;

			if (getServerId().Equals(kDefaultServerId))
			{
				newPropertyKey = propertyKey;
			}
			else
			{

				if (propertyKey.EndsWith("."))
				{
					newPropertyKey = propertyKey + getServerId() + ".";
				}
				else
				{
					newPropertyKey = propertyKey + "." + getServerId();
				}
			}

			return newPropertyKey;
		}
	}
}
