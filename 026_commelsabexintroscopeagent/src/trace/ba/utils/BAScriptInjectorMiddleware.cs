using com.melsabex.util.feedback;
using com.melsabex.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace.asp.hc2;
using Microsoft.AspNetCore.Http;
using System;
using System.Net;
using System.Threading.Tasks;

namespace com.melsabex.introscope.agent.trace.ba.utils
{
	public class BAScriptInjectorMiddleware
	{
		static Module sModule = new Module("BrowserAgent");
		private readonly RequestDelegate _next;
		private static IAgent fAgent;
		private static IModuleFeedbackChannel logger;

		static string filterinjectedKey = "FILTER_INJECTION_KEY";
		public BAScriptInjectorMiddleware(RequestDelegate next)
		{
			_next = next;
		}

		public async Task Invoke(HttpContext context)
		{
			// The request's start, in the form the filter injection tracer gives it (no service
			// provides a start time to a middleware's Invoke).
			string startTime = String.Format(",startTime={0}", SystemGlue.currentTimeMillis());
			try
			{
				if (ShouldContinueAutoInjection(context))
				{
					// The original body is restored in finally so that later middleware and the server
					// see the real stream after the filter is disposed.
					var existingBody = context.Response.Body;
					try
					{
						using (var newBody = new BAJSInjectionFilter(fAgent, context.Response.Body, context.Response, logger, startTime))
						{
							context.Response.Body = newBody;

							await _next(context);
						}
					}
					finally
					{
						context.Response.Body = existingBody;
					}
				}
				else
				{
					await _next(context);
				}
			}
			finally
			{
				// The agent info kept for this request's snippet (with its user id) ends with it, however
				// the request ends.
				BTThreadLocalAdministrator.getInstance().remove(KBRTMConstants.AGENTINFO);
			}
		}

		/// <summary>
		/// Must run before any request reaches Invoke; the filter and the logger both use these
		/// static fields.
		/// </summary>
		public static bool Initialize(IAgent agent, IModuleFeedbackChannel feedback)
		{
			fAgent = agent;
			logger = feedback;

			return true;
		}

		private static bool ShouldContinueAutoInjection(HttpContext context)
		{
			bool shouldInject = false;

			if (BTThreadLocalAdministrator.getInstance().isAutoInjectionEnabled())
			{
				var req = context.Request;
				var res = context.Response;

				string fullURL = req.Path;

				string contentType = res.ContentType;

				bool isRedirected = IsRedirected(res);
				string contentEncoding = res.Headers["Content-Encoding"];

				if (!isRedirected && ShouldContinueAutoInjection(req, fullURL, contentEncoding))
				{
					// Exclude application/xhtml+xml for now
					if (contentType == null || contentType.ToLower().Contains("text/html"))
					{
						// We will filter only the first response that it comes across for an HTML request
						if (!context.Items.ContainsKey(filterinjectedKey))
						{
							context.Items.Add(filterinjectedKey, bool.TrueString);
							shouldInject = true;
						}
					}
				}

				if (logger.isDebugEnabled())
				{
					logger.debug(sModule, "ShouldContinueAutoInjection: " + shouldInject + " url:" + fullURL);
				}
			}

			return shouldInject;
		}

		private static bool IsRedirected(HttpResponse response)
		{
			HttpStatusCode statusCode = (HttpStatusCode)response.StatusCode;

			// Only 301 and 302 count as redirects; other 3xx codes still get the filter.
			return statusCode == HttpStatusCode.Moved || statusCode == HttpStatusCode.Found;
		}

		private static bool IsAjaxRequest(HttpRequest request)
		{
			// Modified to verify the cookie exist instead of checking for "X-Requested-With" header
			return request.Cookies.ContainsKey("x-apm-brtm-response-bt-id");
		}

		/// <summary>Function uses the base implementation from .Net agent(full URL and encoding) and adds check for AJAX Request</summary>
		private static bool ShouldContinueAutoInjection(HttpRequest request, String fullURL, String enc)
		{
			// No URL, don't inject
			if (fullURL == null)
			{
				return false;
			}

			if (enc != null && BTThreadLocalAdministrator.getInstance().isSkippedContentEncoding(enc))
			{
				return false;
			}

			// Bail out if the request is an ajax call
			if (IsAjaxRequest(request))
			{
				return false;
			}

			return BTThreadLocalAdministrator.getInstance().MatchURLWithIncludeList(fullURL);
		}

	}
}
