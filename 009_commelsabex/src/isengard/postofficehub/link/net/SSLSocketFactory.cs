/*
 * Opens TLS client connections for the "ssl" scheme: each createSocket overload connects a plain
 * SSLSocket, and secure then runs the client handshake with the factory's SSL context before
 * handing the socket out. SSLSocket wraps the connected socket's stream in an SslStream. It sends
 * a keystore certificate when the context names one, limits the TLS versions to those the context
 * enables, and judges untrusted server certificates by the context's validation policy. The same
 * static check also serves the https tunnel client.
 */
namespace com.melsabex.isengard.postofficehub.link.net
{
	using System;
	using System.IO;
	using System.Net;
	using System.Net.Security;
	using System.Security.Authentication;
	using System.Security.Cryptography.X509Certificates;
	using com.melsabex.dotnetglue.java.net;
	using com.melsabex.dotnetglue.javax.net.ssl;
	using com.melsabex.util.feedback;
	using com.melsabex.util.properties;
	using ServerInstanceLocatorPropertiesParser = com.melsabex.isengard.api.ServerInstanceLocatorPropertiesParser;

	/// <summary>
	/// Creates TLS client sockets (scheme "ssl"), set up from the factory's SSL context.
	/// </summary>
	public class SSLSocketFactory : ASSLSocketFactory, IURLSocketFactory
	{
		// Only the constructor with properties: SocketFactoryUtils takes the first that fits, and
		// the SSL context (certificate policy, keystore, TLS versions) is read from them.
		public SSLSocketFactory(IndexedProperties properties, IModuleFeedbackChannel feedback) : base(properties, feedback)
		{
		}

		public int getPort()
		{
			// The port used when an ssl locator names none.
			return ServerInstanceLocatorPropertiesParser.kDefaultServerPort;
		}

		public string getScheme()
		{
			return "ssl";
		}

		public override string getSocketType()
		{
			return "ssl";
		}

		public override SocketGlue createSocket(string host, int port)
		{
			// The host name given here is the name the server certificate is matched against in
			// the handshake.
			return secure(new SSLSocket(host, port), host);
		}

		public override SocketGlue createSocket(string host, int port, IPAddress localHost, int localPort)
		{
			return secure(new SSLSocket(host, port, localHost, localPort), host);
		}

		public override SocketGlue createSocket(IPAddress host, int port)
		{
			// For address overloads the certificate is matched against the address text, so a
			// certificate issued for a host name reports a name mismatch, which the policy then
			// judges.
			return secure(new SSLSocket(host, port), host.ToString());
		}

		public override SocketGlue createSocket(IPAddress address, int port, IPAddress localAddress, int localPort)
		{
			return secure(new SSLSocket(address, port, localAddress, localPort), address.ToString());
		}

		private SocketGlue secure(SSLSocket socket, string host)
		{
			try
			{
				socket.authenticate(host, getSSLContext(), getFeedbackChannel(), getModule());
				return socket;
			}
			catch (Exception)
			{
				// Closing on any handshake failure before rethrowing means the caller never
				// receives a connected but unauthenticated socket.
				socket.close();
				throw;
			}
		}
	}

	/// <summary>
	/// A client socket whose streams run through TLS.
	/// </summary>
	public class SSLSocket : SocketGlue
	{
		private SslStream fSslStream;
		private SSLContextGlue fContext;
		private IModuleFeedbackChannel fFeedback;
		private com.melsabex.util.feedback.Module fModule;

		public SSLSocket(string host, int port) : base(host, port)
		{
		}

		public SSLSocket(IPAddress address, int port) : base(address, port)
		{
		}

		public SSLSocket(string host, int port, IPAddress localAddr, int localPort) : base(host, port, localAddr, localPort)
		{
		}

		public SSLSocket(IPAddress address, int port, IPAddress localAddr, int localPort) : base(address, port, localAddr, localPort)
		{
		}

		/// <summary>Runs the TLS handshake as client of the host.</summary>
		internal void authenticate(string host, SSLContextGlue context, IModuleFeedbackChannel feedback, com.melsabex.util.feedback.Module module)
		{
			fContext = context;
			fFeedback = feedback;
			fModule = module;
			// The SslStream wraps the socket's single underlying stream and serves both reading
			// and writing. Until authenticate has run, getInputStream and getOutputStream return
			// null.
			fSslStream = new SslStream(base.getInputStream(), false, new RemoteCertificateValidationCallback(validateServerCertificate));
			X509CertificateCollection clientCertificates = new X509CertificateCollection();
			if (context.getKeystorePath() != null)
			{
				// The keystore file is loaded with its password and offered as the client
				// certificate if the server asks for one.
				clientCertificates.Add(new X509Certificate2(context.getKeystorePath(), context.getKeystorePassword()));
			}
			fSslStream.AuthenticateAsClient(host, clientCertificates, getProtocols(context), false);
		}

		public static SslProtocols getProtocols(SSLContextGlue context)
		{
			// SslProtocols.None lets the operating system choose the versions. It is also the
			// result when versions are configured but none of the three names below is enabled.
			if (!context.isTlsVersionsConfigured())
			{
				return SslProtocols.None;
			}
			SslProtocols protocols = SslProtocols.None;
			if (context.isTlsVersionEnabled("TLSv1.1")) protocols |= SslProtocols.Tls11;
			// Example: with only "TLSv1.2" enabled the result is Tls12 alone. Version names other
			// than these three are ignored.
			if (context.isTlsVersionEnabled("TLSv1.2")) protocols |= SslProtocols.Tls12;
			if (context.isTlsVersionEnabled("TLSv1.3")) protocols |= (SslProtocols) 12288;
			return protocols;
		}

		private bool validateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			return validateServerCertificate(fContext, fFeedback, fModule, certificate, errors);
		}

		/// <summary>
		/// Trusted certificates pass; untrusted ones as the context's policy says. The https://
		/// tunnel (CommonsHttpTunnelingClient) checks with it too.
		/// </summary>
		internal static bool validateServerCertificate(SSLContextGlue context, IModuleFeedbackChannel feedback, com.melsabex.util.feedback.Module module, X509Certificate certificate, SslPolicyErrors errors)
		{
			// No policy errors means the chain and name checked out, so the policy is not
			// consulted and nothing is logged.
			if (errors == SslPolicyErrors.None)
			{
				return true;
			}
			string message = "Untrusted server certificate (" + errors + "): " + (certificate == null ? "none" : certificate.Subject);
			switch (context.getCertificateValidationPolicy())
			{
				case SSLContextGlue.CertificateValidationPolicy.Accept:
					return true;
				case SSLContextGlue.CertificateValidationPolicy.AcceptLogWarning:
					feedback.warn(module, message);
					return true;
				case SSLContextGlue.CertificateValidationPolicy.AcceptLogError:
					feedback.error(module, message);
					return true;
				// Any policy value other than the three accepting ones refuses the connection.
				default:
					feedback.error(module, message + "; connection refused");
					return false;
			}
		}

		public override Stream getInputStream()
		{
			return fSslStream;
		}

		public override Stream getOutputStream()
		{
			return fSslStream;
		}
	}
}
