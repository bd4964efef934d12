/*
 * Installs a response output filter (BrtmJSInjectionFilter) on ASP.NET requests, so that a JS
 * snippet can be written into HTML responses. ITracer_startTrace sets up BAInfoTracer if needed
 * and records the wall-clock start once. If auto injection is enabled, injectBrtmFilter picks a
 * path by probe method or class. Each path reads the response and request by reflection or casts.
 * It checks for a redirect, calls shouldContinueAutoInjection, requires a text/html content type
 * and a non-null Filter, and then wraps the Filter stream. A thread-local flag under
 * filterinjectedKey blocks a second wrap. ITracer_finishTrace clears that flag and, with encoding
 * support on, runs the same injection for OnResultExecuting.
 */
using System;
using System.Text;
using System.Web;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.util;
using com.melsabex.introscope.agent.trace.cas;
using System.IO;
using agent.dotnet.introscope.com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.agent.trace.utils;

namespace com.melsabex.introscope.agent.trace.asp.hc2
{
	public class BRTMFilterInjectionTracer : ASingleInstanceTracerFactoryHC, ITracer
	{
		private static bool kLogHttpProperties = true;
		private static Module sModule = new Module( "BRTMFilterInjectionTracer" );
		private ReentrancyLevel fReentrancyLevel;
		private IAgent fAgent ;
		private String fCharEncoding;
		/// <summary>
		/// Key in the thread-local store whose presence means a filter was already installed on
		/// this thread. injectBrtmFilter returns early while it is set; ITracer_finishTrace removes
		/// it.
		/// </summary>
		private static string filterinjectedKey = "FILTER_INJECTION_KEY";
		public BRTMFilterInjectionTracer( IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject )
			: base( agent, parameters, probe, sampleTracedObject )
		{
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kInstance);
			fAgent = agent;
		}
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{

			if (!BAInfoTracer.g_initialized)
				BAInfoTracer.Init(fAgent);

			// A value of -1 means no start time is stored yet, so only the first call records one;
			// that value later goes into the snippet as startTime.
			if (data.getWallClockStartTime() == -1)
				data.storeWallClockStartTime();

			if (BTThreadLocalAdministrator.getInstance().isAutoInjectionEnabled())
			{
				injectBrtmFilter(data);
			}
		}
		
		/// <summary>
		/// Returns false for a null URL, for a content encoding the store marks as skipped (a null
		/// encoding bypasses this check) or for a request carrying the cookie tested in
		/// isAjaxRequest. Otherwise the URL include-list match decides.
		/// </summary>
		private bool shouldContinueAutoInjection(Object request,string fullURL, System.Text.Encoding enc)
		{
			if (fullURL == null)
			{
				return false;
			}
	
			if (enc != null && BTThreadLocalAdministrator.getInstance().isSkippedContentEncoding(enc))
			{
				return false;
			}

			if (isAjaxRequest(request))
			{
				return false;
			}

			return BTThreadLocalAdministrator.getInstance().MatchURLWithIncludeList(fullURL);
		}

		/// <summary>
		/// Reads a public instance property by name, so callers can work with objects held only as
		/// object. If the property is missing, GetProperty gives null and the call throws; callers
		/// rely on their catch block for that.
		/// </summary>
		public static object GetPropValue(object src, string propName) {
			return src.GetType().GetProperty(propName).GetValue(src, null);
		}

		/// <summary>
		/// The probe's method and class name select where the HttpContext comes from. The
		/// BeginExecuteCore path uses the invoked instance. HttpControllerHandler goes to
		/// insertJSForWebAPI. OnResultExecuting is left to ITracer_finishTrace. BundleHandler falls
		/// through every branch and nothing is done. Any other probe uses parameter 0.
		/// </summary>
		public void injectBrtmFilter(InvocationData data)
		{
			Boolean debugEnabled = getAgent().IAgent_getModuleFeedback().isDebugEnabled();
			if (debugEnabled) {
				getAgent().IAgent_getModuleFeedback().debug(sModule, "Filter Injection Started");
			}
			try {
				BTThreadLocalAdministrator tlAdmin = BTThreadLocalAdministrator.getInstance();
				if (tlAdmin.get(filterinjectedKey) != null) {
					return;
				}

				Object context = null;
				string methodName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
				string className = data.getProbeInformation().getProbeIdentification().getRuntimePackageAndClassName();
				if (methodName.Equals("BeginExecuteCore")) {
					context = data.getInvocationObject();
					object response = GetPropValue(context, "Response");
					object request = GetPropValue(context, "Request");
					object url = GetPropValue(request, "Url");
					string fullUrl = url.ToString();
					string contentType = (string)GetPropValue(response, "ContentType");
					bool isRedirected = (bool)GetPropValue(response, "IsRequestBeingRedirected");
					System.Text.Encoding enc = (System.Text.Encoding)GetPropValue(response, "ContentEncoding");
					// Short-circuit order means the include list and cookies are only checked for
					// non-redirected responses. ContentType is lowercased before the exact
					// comparison, so "TEXT/HTML" matches. A null ContentType throws and is caught
					// below.
					if (!isRedirected && shouldContinueAutoInjection(request,fullUrl,enc) && contentType.ToLower().Equals("text/html")) {
						string jsSnippet = BTThreadLocalAdministrator.getInstance().getJSSnippet();
						Stream outputStream = (Stream)GetPropValue(response, "Filter");
						if (outputStream != null) {
							// With a stored start time of 1500 this yields ",startTime=1500",
							// which CookieUtils adds to the snippet.
							string inputString = string.Format(",startTime={0}", data.getWallClockStartTime());
							String finalJSSnippet = CookieUtils.AddXApmBaResponseBtToJsSnippet(jsSnippet, fAgent, inputString);
							// The new filter receives the current Filter stream, so response
							// output passes through it before reaching the previous stream.
							response.GetType().GetProperty("Filter").SetValue(response,
								new BrtmJSInjectionFilter(fAgent, outputStream, enc, finalJSSnippet, response, fullUrl), null);
							// Marks this thread so later probes on the same request do not wrap
							// the stream again.
							tlAdmin.insert(filterinjectedKey, Boolean.TrueString);
							if (debugEnabled) {
								string encoding = "";
								if (enc != null) { encoding = enc.WebName; }
								getAgent().IAgent_getModuleFeedback().debug(sModule, "Filter Injected for : "+ fullUrl +"  Type:"+ contentType.ToLower() + " ContentEncoding:"+ encoding);
							}
						} else {
							if (debugEnabled) {
								string encoding = "";
								if (enc != null) { encoding = enc.WebName; }
								getAgent().IAgent_getModuleFeedback().debug(sModule, "Filter Skipped for : "+ fullUrl +"  Type:"+ contentType.ToLower() + " ContentEncoding:"+ encoding);
							}
						}
					} else {
						if (debugEnabled) {
							string encoding = "";
							if (enc != null) { encoding = enc.WebName; }
							getAgent().IAgent_getModuleFeedback().debug(sModule, "Filter Skipped for : "+ fullUrl +"  Type:"+ contentType.ToLower() + " ContentEncoding:"+ encoding);
						}
					}
				} else if (className.Equals("System.Web.Http.WebHost.HttpControllerHandler")) {
					context = insertJSForWebAPI(data,tlAdmin, context);
				} else if (methodName.Equals("OnResultExecuting")) {
					//Do Nothing
					return;
				}
				else if (!className.Equals("System.Web.Optimization.BundleHandler")) {
					// Parameter 0 is cast to the concrete HttpResponse and HttpRequest types; a
					// different type throws InvalidCastException, which the catch below logs.
					context = data.getInvocationParameterAsObject(0); 
					HttpResponse response = (HttpResponse)GetPropValue(context, "Response");
					HttpRequest request = (HttpRequest)GetPropValue(context, "Request");
					System.Text.Encoding enc = response.ContentEncoding;
					string fullUrl = request.Url.ToString();
					if (!response.IsRequestBeingRedirected && shouldContinueAutoInjection(request,fullUrl,response.ContentEncoding) && response.ContentType.ToLower().Equals("text/html")) {
						string jsSnippet = BTThreadLocalAdministrator.getInstance().getJSSnippet();
						// Unlike the reflection paths, this path also requires a non-null content
						// encoding before wrapping.
						if (response.Filter != null && enc != null) {
							string inputString = string.Format(",startTime={0}", data.getWallClockStartTime());
							String finalJSSnippet = CookieUtils.AddXApmBaResponseBtToJsSnippet(jsSnippet, fAgent, inputString);
							response.Filter = new BrtmJSInjectionFilter(fAgent, response.Filter, response.ContentEncoding, finalJSSnippet, response, fullUrl);
				
							tlAdmin.insert(filterinjectedKey, Boolean.TrueString);
							string encoding;
							encoding = encoding = enc.WebName;
							getAgent().IAgent_getModuleFeedback().debug(sModule, "Filter Injected for URL: " + fullUrl + " ContentType: " + response.ContentType.ToLower() + " ContentEncoding:" + encoding);
						} else if (getAgent().IAgent_getModuleFeedback().isDebugEnabled()) {
							string encoding = "";
							if (enc != null) { encoding = enc.WebName; }
							getAgent().IAgent_getModuleFeedback().debug(sModule, "Filter Skipped for URL: " + fullUrl + " ContentType: " + response.ContentType.ToLower() + " ContentEncoding:"+ encoding);
						}
					} else if (getAgent().IAgent_getModuleFeedback().isDebugEnabled()) {
						string encoding = "";
						if (enc != null) { encoding = enc.WebName; }
						getAgent().IAgent_getModuleFeedback().debug(sModule, "Filter Skipped for URL: " + fullUrl + " ContentType: " + response.ContentType.ToLower() + " ContentEncoding:"+ encoding);
					}
					
				}
			} catch (Exception e) {
				getAgent().IAgent_getModuleFeedback().debug(sModule, "Failed to inject", e );
			}
		}
		/// <summary>
		/// Same checks and wrapping as the BeginExecuteCore path, but the context always comes from
		/// parameter 0; the incoming context argument is overwritten and the found context is
		/// returned.
		/// </summary>
		public Object insertJSForWebAPI(InvocationData data,BTThreadLocalAdministrator tlAdmin, Object context) {
			Boolean debugEnabled = getAgent().IAgent_getModuleFeedback().isDebugEnabled();
			context = data.getInvocationParameterAsObject(0); 
			object response = GetPropValue(context, "Response");
			object request = GetPropValue(context, "Request");
			object url = GetPropValue(request, "Url");
			string fullUrl = url.ToString();
			string contentType =(string) GetPropValue(response, "ContentType");
			bool isRedirected = (bool)GetPropValue(response, "IsRequestBeingRedirected");
			System.Text.Encoding enc = (System.Text.Encoding)GetPropValue(response, "ContentEncoding");
			if (!isRedirected && shouldContinueAutoInjection(request,fullUrl,enc) && contentType.ToLower().Equals("text/html")) {
				string jsSnippet = BTThreadLocalAdministrator.getInstance().getJSSnippet();
				Stream outputStream = (Stream)GetPropValue(response, "Filter");
				if (outputStream != null) {
					string inputString = string.Format(",startTime={0}", data.getWallClockStartTime());
					String finalJSSnippet = CookieUtils.AddXApmBaResponseBtToJsSnippet(jsSnippet, fAgent, inputString);
					response.GetType().GetProperty("Filter").SetValue(response,
						new BrtmJSInjectionFilter(fAgent, outputStream, enc, finalJSSnippet, response, fullUrl), null);
					tlAdmin.insert(filterinjectedKey, Boolean.TrueString);
					if (debugEnabled) {
						string encoding = "";
						if (enc != null) { encoding = enc.WebName; }
						getAgent().IAgent_getModuleFeedback().debug(sModule, "Filter Injected for URL: "+ fullUrl +" ContentType: "+ contentType +" ContentEncoding:"+ encoding);
					}
				} else {
					if (debugEnabled) {
						string encoding = "";
						if (enc != null) { encoding = enc.WebName; }
						getAgent().IAgent_getModuleFeedback().debug(sModule, "Filter Skipped for URL: "+ fullUrl +" ContentType: "+ contentType +" ContentEncoding:"+ encoding);
					}
				}
			} else {
				if (debugEnabled) {
					string encoding = "";
					if (enc != null) { encoding = enc.WebName; }
					getAgent().IAgent_getModuleFeedback().debug(sModule, "Filter Skipped for URL: "+ fullUrl +" ContentType: "+ contentType +" ContentEncoding:"+ encoding);
				}
			}
			return context;
		}

		/// <summary>
		/// Case-sensitive exact match on cookie names; returns true as soon as one matches.
		/// </summary>
		private bool isAjaxRequest(object request) 
		{
			System.Web.HttpCookieCollection reqCookies =(System.Web.HttpCookieCollection)GetPropValue(request, "Cookies");
			string[] cookies = reqCookies.AllKeys;
			for (int k = 0; k < cookies.Length; k++) {
				if(cookies[k].Equals("x-apm-brtm-response-bt-id"))
					return true;
			}
			return false;
		 }

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			BTThreadLocalAdministrator tlAdmin = BTThreadLocalAdministrator.getInstance();
			// Cleared before any other work, so the flag set during start does not outlive this
			// call unless the OnResultExecuting path sets it again below.
			tlAdmin.remove(filterinjectedKey);
			if (tlAdmin.isEncodingSupport()) {
				string methodName = data.getProbeInformation().getProbeIdentification().getProbeMethodName();
				string className = data.getProbeInformation().getProbeIdentification().getRuntimePackageAndClassName();
				// OnResultExecuting is skipped at start and injected here. Its parameter 0 is a
				// filter context whose HttpContext property supplies the response and request.
				if(methodName.Equals("OnResultExecuting")) {
					Object context = null;
					Boolean debugEnabled = getAgent().IAgent_getModuleFeedback().isDebugEnabled();
					if (debugEnabled) {
						getAgent().IAgent_getModuleFeedback().debug(sModule, "Filter Injection Started on Finish: className: " + className + ", methodName: " + methodName);
					}
					if (data.getInvocationParameterCount() > 0)
					{
						Object filterContext = data.getInvocationParameterAsObject(0);
						// A null HttpContext leaves the response untouched.
						context = GetPropValue(filterContext,"HttpContext");
						if (context != null)
						{
							Object response = GetPropValue(context, "Response");
							Object request = GetPropValue(context, "Request");
							Object url = GetPropValue(request, "Url");
							string fullUrl = url.ToString();
							string contentType = (string)GetPropValue(response, "ContentType");
							bool isRedirected = (bool)GetPropValue(response, "IsRequestBeingRedirected");
							System.Text.Encoding enc = (System.Text.Encoding)GetPropValue(response, "ContentEncoding");
							if (!isRedirected && shouldContinueAutoInjection(request, fullUrl, enc) && contentType.ToLower().Equals("text/html"))
							{
								string jsSnippet = BTThreadLocalAdministrator.getInstance().getJSSnippet();
								Stream outputStream = (Stream)GetPropValue(response, "Filter");
								if (outputStream != null)
								{
									// With a start time of 1500 this yields ", startTime = 1500".
									string inputString = string.Format(", startTime = {0}",data.getWallClockStartTime());
									String finalJSSnippet = CookieUtils.AddXApmBaResponseBtToJsSnippet(jsSnippet, fAgent, inputString);
									response.GetType().GetProperty("Filter").SetValue(response,
										new BrtmJSInjectionFilter(fAgent, outputStream, enc, finalJSSnippet, response, fullUrl), null);
									tlAdmin.insert(filterinjectedKey, Boolean.TrueString);
									if (debugEnabled)
									{
										string encoding = "";
										if (enc != null) { encoding = enc.WebName; }
										getAgent().IAgent_getModuleFeedback().debug(sModule, "Filter Injected for : " + fullUrl + "  Type:" + contentType.ToLower()+ " ContentEncoding:" + encoding);
										return;
									}
								}
								else
								{
									if (debugEnabled)
									{
										string encoding = "";
										if (enc != null) { encoding = enc.WebName; }
										getAgent().IAgent_getModuleFeedback().debug(sModule, "Filter Skipped for : " + fullUrl + "  Type:" + contentType.ToLower()+ " ContentEncoding:" + encoding);
										return;
									}
								}
							}
							else
							{
								if (debugEnabled)
								{
									string encoding = "";
									if (enc != null) { encoding = enc.WebName; }
									getAgent().IAgent_getModuleFeedback().debug(sModule, "Filter Skipped for : " + fullUrl + "  Type:" + contentType.ToLower()+ " ContentEncoding:" + encoding);
								}
							}
						}
					}	
				}
			}
		}

		/// <summary>
		/// Returns kNone regardless of the value computed into fReentrancyLevel.
		/// </summary>
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}

		/// <summary>
		/// The per-transaction hooks below do nothing; all work happens in ITracer_startTrace and
		/// ITracer_finishTrace.
		/// </summary>
		protected internal override void doOnAbortedTransactionEndTrace(int tracerIndex, IStackElement elementData)
		{
		}

		public override void doOnEndTrace(int tracerIndex, IStackElement elementData, com.melsabex.introscope.agent.trace.cas.ITransactionElement element)
		{
		}

		public override void doOnStartTrace(int tracerIndex, IStackElement elementData, com.melsabex.introscope.agent.trace.cas.ITransactionElement element)
		{
		}

		/// <summary>
		/// Always reports the tracer as active.
		/// </summary>
		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}
	}
}
