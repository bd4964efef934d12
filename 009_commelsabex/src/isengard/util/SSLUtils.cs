using System;
using com.melsabex.dotnetglue.javax.net.ssl;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.isengard.util
{
	/// <summary>
	/// Builds the SSL settings of a connection from the transport properties: the client
	/// certificate store and its password (per server id when given), the enabled TLS versions
	/// and the policy for untrusted server certificates.
	/// </summary>
	public sealed class SSLUtils
	{
		public const String kKeystoreProperty = "transport.tcp.keystore";
		public const String kKeyPasswordProperty = "transport.tcp.keypassword";
		public const String kTlsVersionsProperty = "agentManager.tls.versions";
		public const String kCertificatePolicyProperty = "agentManager.ssl.certPolicy";

		private static readonly Module sModule = new Module("SSLUtils");

		private SSLUtils()
		{
		}

		public static SSLContextGlue createSSLContext(IndexedProperties properties, IModuleFeedbackChannel feedback, String serverId)
		{
			SSLContextGlue context = new SSLContextGlue();
			String keystore = getServerProperty(properties, kKeystoreProperty, serverId);
			if (keystore != null)
			{
				context.setKeystorePath(keystore);
				context.setKeystorePassword(getServerProperty(properties, kKeyPasswordProperty, serverId));
			}
			String versions = trim(properties.getProperty(kTlsVersionsProperty));
			if (versions != null)
			{
				context.setEnabledTlsVersions(versions);
			}
			context.setUnstrustedCertValidationPolicy(trim(properties.getProperty(kCertificatePolicyProperty)));
			if (feedback.isDebugEnabled(sModule))
			{
				feedback.debug(sModule, "SSL context: keystore=" + keystore + ", TLS versions=" + versions + ", untrusted certificates: " + context.getCertificateValidationPolicy());
			}
			return context;
		}

		/// <summary>The value for the server ("key.serverId"), else the plain key's.</summary>
		private static String getServerProperty(IndexedProperties properties, String key, String serverId)
		{
			String value = null;
			if (serverId != null)
			{
				value = trim(properties.getProperty(key + "." + serverId));
			}
			return value != null ? value : trim(properties.getProperty(key));
		}

		private static String trim(String value)
		{
			if (value == null)
			{
				return null;
			}
			value = value.Trim();
			return value.Length == 0 ? null : value;
		}
	}
}
