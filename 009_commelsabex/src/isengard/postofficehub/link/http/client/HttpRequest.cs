using System;
using System.Net;
using System.Net.Http;

namespace com.melsabex.isengard.postofficehub.link.http.client
{
	/// <summary>
	/// One HTTP request with its own client, which shares the tunnel's cookie container (the
	/// session) and proxy; HttpResponse sends it and disposes both.
	/// </summary>
	class HttpRequest
	{
		internal HttpClient httpClient;
		internal HttpRequestMessage httpRequest;
		private CookieContainer fCookies;

		public HttpRequest(Uri uri, HttpMethod method, CookieContainer cookies, IWebProxy proxy)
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
