using System;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace com.melsabex.isengard.postofficehub.link.http.client
{
	/// <summary>
	/// One HTTP request with its own client, which shares the tunnel's cookie container (the
	/// session) and proxy, and checks the server's certificate with the given callback (https);
	/// HttpResponse sends it and disposes both.
	/// </summary>
	class HttpRequest
	{
		internal HttpClient httpClient;
		internal HttpRequestMessage httpRequest;
		private CookieContainer fCookies;

		public HttpRequest(Uri uri, HttpMethod method, CookieContainer cookies, IWebProxy proxy, Func<HttpRequestMessage, X509Certificate2, X509Chain, SslPolicyErrors, bool> certificateCallback)
		{
			fCookies = cookies;
			HttpClientHandler handler = new HttpClientHandler();
			handler.CookieContainer = cookies;
			handler.UseCookies = true;
			if (proxy != null)
			{
				handler.Proxy = proxy;
				handler.UseProxy = true;
			}
			if (certificateCallback != null)
			{
				handler.ServerCertificateCustomValidationCallback = certificateCallback;
			}
			httpClient = new HttpClient(handler);
			httpRequest = new HttpRequestMessage(method, uri);
		}

		public CookieContainer CookieContainer
		{
			get
			{
				return fCookies;
			}
		}
	}
}
