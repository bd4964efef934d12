using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using com.melsabex.dotnetglue.javax.net.ssl;
using com.melsabex.isengard.postofficehub.link.net;
using com.melsabex.util.feedback;

namespace com.melsabex.isengard.postofficehub.link.http.client
{
	/// <summary>
	/// Carries the transport's bytes to the server in HTTP POST requests to
	/// kTunnelPath and takes the server's bytes from each response body. The session is kept
	/// by the cookies the server sets. Over https the server's certificate is checked as for
	/// ssl:// (SSLSocket), by the SSL context's policy.
	/// </summary>
	public class CommonsHttpTunnelingClient : IHttpTunnelingClient
	{
		/// <summary>The path of the tunnel on the server.</summary>
		public const string kTunnelPath = "/transport/http";

		/// <summary>Set when the agent shuts down: tunnels stop transferring.</summary>
		public static volatile bool sShutdown;

		private static readonly Module sModule = new Module("HttpTunnelingClient");

		private Uri fUri;
		private IModuleFeedbackChannel fFeedback;
		private CookieContainer fCookies;
		private IWebProxy fProxy;
		private string fProxyAuthorization;
		private SSLContextGlue fSSLContext;
		private string fAcceptedCertificate;

		public CommonsHttpTunnelingClient(string scheme, string hostName, int port, IModuleFeedbackChannel feedback, SSLContextGlue sslContext)
		{
			fUri = new UriBuilder(scheme, hostName, port, kTunnelPath).Uri;
			fFeedback = feedback;
			fSSLContext = sslContext;
		}

		public virtual void connect()
		{
			connect(null);
		}

		/// <summary>Starts a new session, through the proxy when one is given.</summary>
		public virtual void connect(ProxyConfiguration server)
		{
			fCookies = new CookieContainer();
			fAcceptedCertificate = null;
			if (server != null)
			{
				fProxy = server.WebProxy;
				fProxyAuthorization = server.ProxyAuthorization;
			}
			if (fFeedback.isDebugEnabled(sModule))
			{
				fFeedback.debug(sModule, "HTTP tunnel to " + fUri + (server == null ? "" : " through proxy " + server.getHostName() + ":" + server.getPort()));
			}
		}

		public virtual void disconnect()
		{
			fCookies = null;
		}

		/// <summary>Posts the bytes and returns the response body.</summary>
		public virtual sbyte[] transfer(sbyte[] serverData)
		{
			if (sShutdown)
			{
				throw new HTTPNotRunningException("HTTP tunneling has been shut down");
			}
			if (fCookies == null)
			{
				throw new HTTPNotRunningException("HTTP tunnel is not connected");
			}
			HttpRequest request = new HttpRequest(fUri, HttpMethod.Post, fCookies, fProxy, fSSLContext == null ? null : new Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool>(validateServerCertificate));
			request.httpRequest.Content = new ByteArrayContent((byte[]) (Array) serverData);
			if (fProxyAuthorization != null)
			{
				request.httpRequest.Headers.TryAddWithoutValidation("Proxy-Authorization", fProxyAuthorization);
			}
			HttpResponse response = null;
			try
			{
				response = new HttpResponse(request);
				if (response.StatusCode != HttpStatusCode.OK)
				{
					throw new IOException("HTTP tunnel request failed: " + (int) response.StatusCode + " " + response.StatusDescription);
				}
				MemoryStream body = new MemoryStream();
				response.GetResponseStream().CopyTo(body);
				return (sbyte[]) (Array) body.ToArray();
			}
			catch (AggregateException e)
			{
				throw new IOException("HTTP tunnel request failed: " + e.GetBaseException().Message, e.GetBaseException());
			}
			finally
			{
				if (response != null)
				{
					response.Close();
				}
			}
		}

		/// <summary>
		/// The policy's check of SSLSocket; each request has its own connection, so a certificate
		/// it accepted is taken again without a check (and its log line) until the next connect.
		/// </summary>
		private bool validateServerCertificate(HttpRequestMessage request, X509Certificate2 certificate, X509Chain chain, SslPolicyErrors errors)
		{
			if (certificate != null && certificate.GetCertHashString() == fAcceptedCertificate)
			{
				return true;
			}
			bool accepted = SSLSocket.validateServerCertificate(fSSLContext, fFeedback, sModule, certificate, errors);
			if (accepted)
			{
				fAcceptedCertificate = certificate == null ? null : certificate.GetCertHashString();
			}
			return accepted;
		}
	}
}
