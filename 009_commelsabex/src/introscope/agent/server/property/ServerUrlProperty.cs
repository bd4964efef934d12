using System;
using System.Collections.Generic;
using com.melsabex.introscope.install;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.server.property
{
	/// <summary>
	/// An agentManager.url[.id] property, "[scheme://]host[:port]", split into the host, the port
	/// and the socket factory the scheme stands for: tcp (the default), ssl, http and https are
	/// known, extensions add more through AddScheme. Without a port the scheme's usual port is
	/// taken. An empty or unusable value has no value (hasValue is false).
	/// </summary>
	public class ServerUrlProperty : IServerUrlCompositeProperty
	{
		private const string kDefaultScheme = "tcp";

		private static readonly Dictionary<string, string> sSocketFactories = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{"tcp", KIntroscopeConfigConstants.kAgentServerTCPSocketFactory},
			{"ssl", KIntroscopeConfigConstants.kAgentServerSSLSocketFactory},
			{"http", KIntroscopeConfigConstants.kAgentServerHttpSocketFactory},
			{"https", KIntroscopeConfigConstants.kAgentServerHttpsSocketFactory}
		};

		private static readonly Dictionary<string, int> sDefaultPorts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
		{
			// ssl: the same socket port as tcp, as nothing names another; https: the scheme's own (443).
			{"tcp", KIntroscopeConfigConstants.kDefaultAgentServerTCPPort},
			{"ssl", KIntroscopeConfigConstants.kDefaultAgentServerTCPPort},
			{"http", com.melsabex.isengard.api.TransportConfiguration.kDefaultHttpTunnelingServerPort}
		};

		private string fPropertyName;
		private string fHost;
		private string fPort;
		private string fSocketFactory;

		/// <summary>Lets a socket factory plugin serve the URLs of its scheme.</summary>
		public static void AddScheme(string scheme, string socketFactoryClassName)
		{
			lock (sSocketFactories)
			{
				sSocketFactories[scheme] = socketFactoryClassName;
			}
		}

		public ServerUrlProperty(string propertyName, string value, IModuleFeedbackChannel feedback)
		{
			fPropertyName = propertyName;
			if (String.IsNullOrEmpty(value))
			{
				return;
			}
			string scheme = kDefaultScheme;
			string rest = value;
			int schemeEnd = value.IndexOf("://");
			if (schemeEnd >= 0)
			{
				scheme = value.Substring(0, schemeEnd);
				rest = value.Substring(schemeEnd + 3);
			}
			int pathStart = rest.IndexOf('/');
			if (pathStart >= 0)
			{
				rest = rest.Substring(0, pathStart);
			}
			string socketFactory;
			lock (sSocketFactories)
			{
				sSocketFactories.TryGetValue(scheme, out socketFactory);
			}
			if (socketFactory == null || rest.Length == 0)
			{
				feedback.warn("Unsupported " + propertyName + " value: " + value);
				return;
			}
			string host = rest;
			string port = null;
			int portStart = rest.LastIndexOf(':');
			// an IPv6 host stands in brackets: [::1]:5001
			if (portStart > 0 && portStart > rest.LastIndexOf(']'))
			{
				host = rest.Substring(0, portStart);
				port = rest.Substring(portStart + 1);
				int number;
				if (!Int32.TryParse(port, out number))
				{
					feedback.warn("Invalid port in " + propertyName + ": " + value);
					return;
				}
			}
			if (port == null)
			{
				int defaultPort;
				if (!sDefaultPorts.TryGetValue(scheme, out defaultPort))
				{
					defaultPort = new Uri(scheme + "://" + rest).Port;
				}
				port = defaultPort.ToString();
			}
			fHost = host.Trim('[', ']');
			fPort = port;
			fSocketFactory = socketFactory;
		}

		public virtual string getPropertyName()
		{
			return fPropertyName;
		}

		public virtual string getHost()
		{
			return fHost;
		}

		public virtual string getPort()
		{
			return fPort;
		}

		public virtual string getSocketFactory()
		{
			return fSocketFactory;
		}

		public virtual bool hasValue()
		{
			return fHost != null;
		}
	}
}
