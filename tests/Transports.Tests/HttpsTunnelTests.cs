using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using com.melsabex.introscope.agent;
using com.melsabex.isengard.postofficehub.link.http.client;
using com.melsabex.isengard.postofficehub.link.net;
using com.melsabex.util.properties;
using Mono.Security.X509;
using Xunit;

namespace com.melsabex.tests.transports
{
	/// <summary>
	/// The https:// tunnel against a TLS server end written here with a self-signed certificate
	/// that Mono does not trust: agentManager.ssl.certPolicy decides, as for ssl://.
	/// </summary>
	public class HttpsTunnelTests
	{
		[Fact]
		public void UntrustedCertificateIsAcceptedOrRefusedByThePolicy()
		{
			IAgent agent = AgentProcess.start();
			X509Certificate2 certificate = newSelfSignedCertificate();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			try
			{
				Assert.Equal("ok", Encoding.ASCII.GetString((byte[]) (Array) transfer("AcceptLogWarning", agent, listener, certificate)));
				Assert.Throws<IOException>(() => transfer("Reject", agent, listener, certificate));
			}
			finally
			{
				listener.Stop();
			}
		}

		/// <summary>One tunnel exchange with the policy; the server end answers "ok".</summary>
		private static sbyte[] transfer(string policy, IAgent agent, TcpListener listener, X509Certificate2 certificate)
		{
			listener.AcceptTcpClientAsync().ContinueWith(client => answer(client.Result, certificate));
			IndexedProperties properties = new IndexedProperties();
			properties.setProperty("agentManager.ssl.certPolicy", policy);
			HttpsTunnelingSocketFactory factory = new HttpsTunnelingSocketFactory(properties, agent.IAgent_getModuleFeedback());
			int port = ((IPEndPoint) listener.LocalEndpoint).Port;
			CommonsHttpTunnelingClient client = new CommonsHttpTunnelingClient("https", "127.0.0.1", port, agent.IAgent_getModuleFeedback(), factory.getSSLContext());
			client.connect();
			return client.transfer(new sbyte[] { 1, 2 });
		}

		private static void answer(TcpClient client, X509Certificate2 certificate)
		{
			using (client)
			{
				SslStream stream = new SslStream(client.GetStream());
				stream.AuthenticateAsServer(certificate);
				StreamReader reader = new StreamReader(stream, Encoding.ASCII);
				while (reader.ReadLine().Length > 0)
				{
				}
				byte[] response = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 2\r\nConnection: close\r\n\r\nok");
				stream.Write(response, 0, response.Length);
				stream.Flush();
			}
		}

		/// <summary>
		/// A certificate for CN=127.0.0.1 signed by its own key, with that key. Mono's TLS server end
		/// fails now and then on a key whose private parameters begin with a zero byte, so such a key is drawn again.
		/// </summary>
		private static X509Certificate2 newSelfSignedCertificate()
		{
			RSA key;
			RSAParameters parameters;
			do
			{
				key = new RSACryptoServiceProvider(2048);
				parameters = key.ExportParameters(true);
			}
			while (parameters.D[0] == 0 || parameters.DP[0] == 0 || parameters.DQ[0] == 0 || parameters.InverseQ[0] == 0);
			X509CertificateBuilder builder = new X509CertificateBuilder(3);
			builder.SerialNumber = new byte[] { 1, 2, 3, 4 };
			builder.IssuerName = builder.SubjectName = "CN=127.0.0.1";
			builder.NotBefore = DateTime.UtcNow.AddDays(-1);
			builder.NotAfter = DateTime.UtcNow.AddDays(1);
			builder.SubjectPublicKey = key;
			builder.Hash = "SHA256";
			PKCS12 pkcs12 = new PKCS12();
			pkcs12.Password = "test";
			pkcs12.AddCertificate(new Mono.Security.X509.X509Certificate(builder.Sign(key)));
			pkcs12.AddPkcs8ShroudedKeyBag(key);
			return new X509Certificate2(pkcs12.GetBytes(), "test");
		}
	}
}
