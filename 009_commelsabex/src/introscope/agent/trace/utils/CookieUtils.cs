/*
 * Builds browser response decoration for ASP.NET requests: a URL-encoded value made of
 * business-transaction names, agent info pairs, a correlation id and a start time. That value goes
 * into a cookie named after the page (or, for AJAX calls, after a request id cookie) and into a
 * response header that cross-origin scripts are allowed to read. decorateResponseCookiesForAspx
 * works on a typed HttpContext, while decorateResponseCookiesForWebAPI reaches request, response
 * and server utility through reflection via GetPropValue and invokeMethod. Both read per-thread
 * settings from BTThreadLocalAdministrator and store a fresh agent info map there before
 * getServerInfo reads it back. decorateCorID writes the correlation header that
 * shouldDecorateResponse later treats as "already decorated". GetResponseCookieValue and
 * AddXApmBaResponseBtToJsSnippet build the same kind of value for a script tag attribute.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.filter;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.util.feedback;
using Module = com.melsabex.util.feedback.Module;

namespace com.melsabex.introscope.agent.trace.utils
{
	/// <summary>
	/// Cookie utilities
	/// 
	/// This class provides helper methods for HTTP cookie access and mutation
	/// for HTTPWebRequest and one class of IAsyncHandlerFactory.
	/// 
	/// It also provides:
	/// <ul>
	///  <li>HTTP Response Decoration
	///  <li>HTTP Response x-brtm-server Cookie Generation
	/// </ul>
	/// </summary>
	public class CookieUtils
	{
		/// <summary>
		/// Module tag passed with the feedback messages logged by this class.
		/// </summary>
		private static Module sModule = new Module ("CookieUtils");

		/// <summary>
		/// Key written as ",CorBrowsGUID=&lt;id&gt;" into the decoration value whenever
		/// shouldAddCorGUID returns true.
		/// </summary>
		public static string kMelsabexBRTMCorID = "CorBrowsGUID";

		/// <summary>
		/// Response header carrying the correlation id; decorateCorID adds it when absent, and its
		/// presence makes shouldDecorateResponse skip decoration.
		/// </summary>
		public static string kResponseCorrelationHeaderKey = "CorIDForInternalResponseCorrelation";
		
		/// <summary>
		/// Header that receives the encoded decoration value; it is also named in
		/// Access-Control-Expose-Headers so browser scripts on another origin can read it.
		/// </summary>
		public static string kBAResponseHeaderKey = "x-apm-ba-response-bt";
		
		/// <summary>
		/// Seconds added to the cookie lifetime for the first request after agent startup; it is
		/// public and mutable, so a change affects all later first-request decorations.
		/// </summary>
		public static int AGENT_STARTUP_BUBBLE_DELAY = 60;
		
		/// <summary>
		///     decorates the cookies for aspx pages. This method builds the response decoration value, encodes it and sets
		///     the encoded string and path as cookie. It will also get the cookie from request and sets the
		///     agentinfo object.
		/// </summary>
		/// <param name="agent">agent</param>
		/// <param name="data">Invocation data</param>
		public static void decorateResponseCookiesForAspx (IAgent agent, InvocationData data)
		{
			// Nothing on the response is touched when decoration is disabled in the per-thread
			// settings.
			if (!BTThreadLocalAdministrator.getInstance ().isResponseDecorationEnabled ()) {
				return;
			}
			// Cookie lifetime in seconds; the gap time read from the request is added to it before
			// setting Expires.
			int cookieExpiryTime = BTThreadLocalAdministrator.getInstance ().getResponseDecorationCookieExpirationTime ();
			bool debugEnabled = agent.IAgent_getModuleFeedback ().isDebugEnabled ();
			try {
				System.String strUrlPath;
				// Parameter 0 must be an HttpContext; for any other object the failure is logged
				// and the response stays undecorated.
				var oHttpContext = data.getInvocationParameterAsObject (0);
				HttpContext httpContext = oHttpContext as HttpContext;
				if (httpContext == null) {
					agent.IAgent_getModuleFeedback ().error (sModule,
						"Failed to get HttpContext Object from " + oHttpContext?.ToString ());
					return;
				}

				// Example: a request path "/shop/orders/list.aspx" yields "list.aspx", which
				// becomes part of the cookie name.
				strUrlPath = GetLastPartOfURL (httpContext.Request.Path);
                 
				HttpResponse response = httpContext.Response;

				object httpContextObj = data.getInvocationObject ();
				if (debugEnabled) {
					agent.IAgent_getModuleFeedback ().debug ("Request cookies for URL = " + httpContext.Request.Path);
					logAllCookies (agent, httpContext.Request.Cookies);
				}

                 // An empty segment is left as is, so the cookie name then ends in "-page-".
                 // Otherwise the segment is encoded and its hex escapes are uppercased (e.g. "%2f"
                 // to "%2F") so the name matches the casing produced by GetUrlEncoded.
                 if (strUrlPath.Length > 0) {
                         strUrlPath =  httpContext.Server.UrlEncode(strUrlPath)  ;
                                 strUrlPath = Regex.Replace (strUrlPath, "(%[0-9a-f][0-9a-f])",
                                       delegate (Match c) {return c.Value.ToUpper ();});
                 }

				var request = httpContext.Request;
				if (request == null) {
					agent.IAgent_getModuleFeedback ().error (sModule, "request is null");
					return;
				}

				// The user id cookie is only looked for when a cookie name is configured; a match
				// is stored in thread-local state under USERID.
				if (!string.IsNullOrEmpty (BAInfoTracer.userIDCookieName)) {
					getUserIDCookie (agent, request, BAInfoTracer.userIDCookieName);
				}

				// Must run before getServerInfo below, which reads this map back from thread-local
				// state; without it getServerInfo would build a map from null invocation data.
				BTThreadLocalAdministrator.getInstance ().insert (KBRTMConstants.AGENTINFO,
					BAInfoTracer.createInfoParamsMap (data));


				HttpCookieCollection cookies = request.Cookies;
				// Gap time defaults to 0. The first "x-apm-brtm-gaptime" cookie that parses as an
				// integer wins and stops the scan; an unparsable value is logged and the scan
				// continues. Example: cookie "30" gives 30.
				int gapTimeFromAgent = 0;
				for (int ix = 0; ix < cookies.Count; ix++) {
					if (cookies [ix].Name.Equals ("x-apm-brtm-gaptime")) {
						string gapTime = cookies [ix].Value;
						if (!string.IsNullOrEmpty (gapTime)) {
							try {
								gapTimeFromAgent = Convert.ToInt32 (gapTime);
								break;
							} catch (Exception e) {
								agent.IAgent_getModuleFeedback ()
									.debug (sModule, "Gaptime not evaluated.Default to 0" + e.Message);
							}
						}
					}
				}
				// Adding delay in the first bubble creation after agent startup. 
				// This will help to create different bubble packet without any conflict.
				// This delay will not affect our current system behaviour as cookie expired time needs to consider
				if (BlameTransactionElement.isFirstRequestAfterAgentStartup ()) {
					// Clearing the flag means only one request receives the extra delay. Example:
					// expiry 1800 and gap 30 give Expires of now plus 1830 seconds, or 1890 on
					// that first request.
					BlameTransactionElement.clearFirstRequestFlag ();
					gapTimeFromAgent += AGENT_STARTUP_BUBBLE_DELAY;
				}
				// Example name: "x-apm-brtm-response-bt-page-list.aspx".
				StringBuilder sb = new StringBuilder ();
						sb.Append("x-apm-brtm-response-bt");
						sb.Append("-page-");
						sb.Append(strUrlPath);	
				string name = sb.ToString();
				StringBuilder val = new StringBuilder ();

				// The business transaction comes from the current thread's transaction cache;
				// without one, each field is written as -1.
				IBizTrx bizTrx = VirtualStack.getTransactionCache ().getBizTrx ();
				if (bizTrx != null) {
					val.Append ("bs=").Append (bizTrx.getBizProcessName ()).Append (",bt=")
						.Append (bizTrx.getBizTrxName ()).Append (",btc=")
						.Append (bizTrx.getBizTrxComponentName ());
				} else {
					val.Append ("bs=-1,bt=-1,btc=-1");
				}
				// Appends ",key=value,..." agent info pairs, or nothing when no info is available.
				val.Append (getServerInfo (agent.IAgent_getModuleFeedback ()));

				HttpCookie cookieDecorationInfo = new HttpCookie (name);

				// decorateCorID appends the correlation key when enabled and adds the correlation
				// header to the response, then the wall-clock start time closes the value.
				decorateCorID (agent, val, response.Headers).Append (",startTime=")
					.Append (data.getWallClockStartTime ());
				// The whole value is URL-encoded; commas and equals signs become escapes, so the
				// cookie and header carry one opaque token.
				System.String retString = GetUrlEncoded (val.ToString ());
				 if (!string.IsNullOrEmpty (retString)) {
                     cookieDecorationInfo.Value = retString;
                     cookieDecorationInfo.Expires = DateTime.Now.AddSeconds(cookieExpiryTime + gapTimeFromAgent);
					 // The cookie is only added when cookie decoration is enabled, while the
					 // header below is set whenever the value is non-empty.
					 if (BTThreadLocalAdministrator.getInstance ().isResponseDecorationCookieEnabled ()) {
					          response.Cookies.Add (cookieDecorationInfo);
					 }
					 response.Headers.Set(kBAResponseHeaderKey, retString);
					 // Lets cross-origin scripts read the decoration header, which browsers hide
					 // by default.
					 response.Headers.Set("Access-Control-Expose-Headers" , kBAResponseHeaderKey);
				}
				
				if (debugEnabled) {
					agent.IAgent_getModuleFeedback ()
						.debug ("Response cookies for URL = " + httpContext.Request.Path);
					logAllCookies (agent, httpContext.Response.Cookies);
					// Expiry is recomputed from the current time here, so the logged time can
					// differ slightly from the one set on the cookie.
					agent.IAgent_getModuleFeedback ().debug ("Cookie Expires :" + DateTime.Now.AddSeconds (cookieExpiryTime + gapTimeFromAgent).ToString ());
				}
			} catch (Exception e) {
				// Any exception is caught and logged, so decoration failures never reach the
				// traced request; header or cookie changes made before the failure remain.
				agent.IAgent_getModuleFeedback ().error (sModule, "Failed to decorate the Response.", e);
			}
		}

         /// <summary>
         /// Builds the same value as the decorate methods, but writes no cookie or header;
         /// startTime is appended verbatim with no separator or key added here, so both must be
         /// part of the argument.
         /// </summary>
         public static string GetResponseCookieValue(IAgent agent, IModuleFeedbackChannel feedback, string startTime) {

                  string retstring = string.Empty;
                  
                                               System.Text.StringBuilder val = new System.Text.StringBuilder ();
                                                IBizTrx bizTrx = VirtualStack.getTransactionCache ().getBizTrx ();
                                                if (bizTrx != null) {
                                                        val.Append ("bs=").Append (bizTrx.getBizProcessName ()).Append (",bt=")
                                                                .Append (bizTrx.getBizTrxName ()).Append (",btc=")
                                                                .Append (bizTrx.getBizTrxComponentName ());
                                                } else {
                                                        val.Append ("bs=-1,bt=-1,btc=-1");
                                                }
                                                val.Append (getServerInfo (feedback));


                                                     // Correlation id comes from the shared cross-process
                                                     // cache; when that cache or its id is missing, a new
                                                     // CorrelationId is created and its cache supplies
                                                     // the id. Unlike decorateCorID, no response header
                                                     // is written.
                                                     SharedCrossProcessData correl = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache ();
                                                        string strCorrelationID;
                                                        if ((correl == null || correl.getCorrelationID() == null)) {
                                                                CorrelationId crossProcTrxCorrelationID = new CorrelationId ();
                                                                strCorrelationID = crossProcTrxCorrelationID.cache.getCorrelationID ();
                                                        }
                                                        else {
                                                                strCorrelationID = correl.getCorrelationID ();
                                                        }
                               
                                                        if (shouldAddCorGUID (agent)) {
                                                                val.Append (",").Append (kMelsabexBRTMCorID).Append ("=").Append (strCorrelationID);
                                                        }
                                                        
                                                	                    // Add startTime parameter after all other parameters are added.
                                                        if(!string.IsNullOrEmpty(startTime))
                                                                val.Append (startTime);

                                                // The value always contains at least the "bs=" part,
                                                // so the encoded result is never empty here.
                                                retstring = GetUrlEncoded (val.ToString ());

                  return retstring;
         }

         public static string AddXApmBaResponseBtToJsSnippet (string jsSnippet, IAgent agent, string startTime) {

                   // Null or empty snippets are returned unchanged.
                   if (string.IsNullOrEmpty (jsSnippet))
                        return jsSnippet;

                  // The check needs "<script " with a trailing space, so a snippet containing only
                  // "<script>" is returned untouched.
                  if (jsSnippet.IndexOf("<script ") < 0) 
	                     return jsSnippet;

                  // Text before the first "<script" is dropped, so the result always starts at the
                  // tag.
                  jsSnippet = jsSnippet.Substring( jsSnippet.IndexOf("<script"));

                  // The attribute is only added when auto-injection is enabled; otherwise the
                  // trimmed snippet is returned.
                  if (BTThreadLocalAdministrator.getInstance ().isAutoInjectionEnabled ()) {
                       string cookieValue = GetResponseCookieValue(agent, agent.IAgent_getModuleFeedback(), startTime);
                        if (!string.IsNullOrEmpty(cookieValue)) {
                            string xApmBaResponseBt = String.Format("x-apm-ba-response-bt=\"{0}\" ", cookieValue);
                            // Inserts right after the 8 characters of "<script ", e.g. "<script
                            // src=a.js>" becomes "<script x-apm-ba-response-bt="..." src=a.js>";
                            // the URL-encoded value cannot contain a double quote, so the
                            // attribute stays well formed.
                            string str = jsSnippet.Insert("<script ".Length, xApmBaResponseBt);
                            return str;
                        }
                  }

                  return jsSnippet;
         }

		/**
     * 
     * This method is used to get Encoded URL.
     * 
     * @param value
     * @return
     */
		public static string GetUrlEncoded (string value)
		{
			// Null or empty input is returned unchanged, so callers check for empty before using
			// the result.
			if (string.IsNullOrEmpty (value)) {
				return value;
			} else {
				// Spaces become "+" and reserved characters become escapes; the regex then forces
				// any lowercase escape to uppercase, e.g. "%2c" to "%2C".
				string retString = WebUtility.UrlEncode (value);
				retString = Regex.Replace (retString, "(%[0-9a-f][0-9a-f])",
					delegate (Match c) { return c.Value.ToUpper (); });
				return retString;
			}
		}

		/// <summary>
		///     gets the server information in X-BRTM-Server cookie format.
		/// </summary>
		/// <param name="feedback">ModuleFeedback</param>
		/// <returns>The server information in X-BRTM-Server cookie format.</returns>
		private static string getServerInfo (IModuleFeedbackChannel feedback)
		{
			// Returns either an empty string or ",k1=v1,k2=v2", ready to append to the decoration
			// value.
			StringBuilder serverInfo = new StringBuilder ();

			// Reads the map stored by the decorate methods for this thread; when none is stored,
			// one is built from null invocation data.
			object oAgentInfoMap =
				BTThreadLocalAdministrator.getInstance ().get (KBRTMConstants.AGENTINFO);
			if (oAgentInfoMap == null) {
				oAgentInfoMap = BAInfoTracer.createInfoParamsMap (null);
			}
			// Any value that is not a MapGlue is ignored with a debug message, giving an empty
			// result.
			if (oAgentInfoMap != null && oAgentInfoMap is MapGlue) {
				MapGlue agentInfoMap = (MapGlue)oAgentInfoMap;
				String agentInfo = toEncryptedAgentInfo (agentInfoMap, feedback);
				if (agentInfo != null && agentInfo.Length > 0) {
					serverInfo.Append (",").Append (agentInfo);
				}
			} else {
				feedback.debug ("AgentInfo Map is null");
			}

			return serverInfo.ToString ();
		}

		/// <summary>
		///     Builds the agent info as comma separated key=value pairs from the
		///     entries of the map that have a non-empty value.
		/// </summary>
		/// <param name="paramsObj">map that contains the attribute key value pairs</param>
		/// <param name="feedback">ModuleFeedback</param>
		/// <returns>agent info value</returns>
		public static string toEncryptedAgentInfo (MapGlue paramsObj,
			IModuleFeedbackChannel feedback)
		{
			// Stays true until the first pair is written, so commas only go between pairs.
			// Example: {a=1, b="", c=3} gives "a=1,c=3"; pair order follows the key set iterator,
			// and values are written as plain text.
			bool isAttributeSet = true;
			StringBuilder sb = new StringBuilder ();

			/* No checksum requirement */
			SetGlue set = paramsObj.keySet ();
			IteratorGlue itr = set.iterator ();
			bool debugEnabled = feedback.isDebugEnabled ();
			while (itr.hasNext ()) {
				String key = itr.next ().ToString ();
				Object val = ((Object)paramsObj.getValue (key));
				if (val != null && val.ToString ().Length > 0) {
					if (!isAttributeSet) {
						sb.Append (',');
					} else {
						isAttributeSet = false;
					}
					sb.Append (key);
					sb.Append ("=");
					sb.Append (val.ToString ());

				}
			}
			if (debugEnabled) {
				feedback.debug ("AgentInfo - encrypted:" + sb.ToString ());
			}
			return sb.ToString ();
		}
		/// <summary>
		/// Looks up a public instance property by name at run time; if the property does not exist,
		/// GetProperty returns null and the call throws, which the WebAPI path catches and logs.
		/// </summary>
		public static object GetPropValue(object src, string propName)
		{
			return src.GetType ().GetProperty (propName).GetValue (src, null);
		}

		// hack to get around difficulty calling a method on object
		// can't seem to do it directly via dll & Introscope.
		public static object invokeMethod (object obj, string methodName, object[] parameters)
		{
			// The method is matched on the runtime types of the arguments, so an overload is found
			// only for those exact types; a null argument throws at GetType.
			Type[] ptypes = new Type [parameters.Length];
			for (int ix = 0; ix < ptypes.Length; ix++) {
				ptypes [ix] = parameters [ix].GetType ();
			}
			MethodInfo m = obj.GetType ().GetMethod (methodName, ptypes);
			object o = m.Invoke (obj, parameters);
			return o;
		}

		public static void decorateResponseCookiesForWebAPI (IAgent agent, InvocationData data)
		{

			// Same early exit as the Aspx path when decoration is disabled.
			if (!BTThreadLocalAdministrator.getInstance ().isResponseDecorationEnabled ()) {
				return;
			}
			int cookieExpiryTime = BTThreadLocalAdministrator.getInstance ().getResponseDecorationCookieExpirationTime ();
			bool debugEnabled = agent.IAgent_getModuleFeedback ().isDebugEnabled ();
			try {
				object httpContext = null;
				// The probe's method name decides where the context is: the BeginProcessRequest
				// variants receive it as parameter 0, while other probes use the traced object
				// itself.
				String probeMethodName = data.getProbeInformation ()
					.getProbeIdentification ().getProbeMethodName ();
				if (probeMethodName.Equals ("BeginProcessRequest") ||
				    probeMethodName.Equals ("System.Web.IHttpAsyncHandler.BeginProcessRequest")) {
					// get the parameter object
					httpContext = data.getInvocationParameterAsObject (0);
				} else {
					// for Sync web API Get the Invocation object
					httpContext = data.getInvocationObject ();
				}

				if (debugEnabled) {
					agent.IAgent_getModuleFeedback ()
						.debug (sModule,
							"Context Object using: " + data.getInvocationObject ()?.ToString ());
				}

				// Reflection lets any context object with Request, Response and Server properties
				// be used, without a compile-time type.
				object request = GetPropValue (httpContext, "Request");
				object response = GetPropValue (httpContext, "Response");
				object serverUtil = GetPropValue (httpContext, "Server");
				NameValueCollection headers =
					(NameValueCollection)GetPropValue (response, "Headers");

				// Stops when the correlation header is already on the response, so a response that
				// decorateCorID has already marked is not decorated again.
				if (!shouldDecorateResponse (agent, headers)) {
					return;
				}

				HttpCookieCollection cookies =
					(HttpCookieCollection)GetPropValue (response, "Cookies");
				HttpCookieCollection requestCookies =
					(HttpCookieCollection)GetPropValue (request, "Cookies");

				// A request carrying "x-apm-brtm-response-bt-id" is treated as AJAX; its
				// URL-decoded value then names the response cookie instead of the page.
				bool isAjax = false;
				string responseBTId = null;
				int gapTimeFromAgent = 0;

				for (int ix = 0; ix < requestCookies.Count; ix++) {
					if (requestCookies [ix].Name.Equals ("x-apm-brtm-response-bt-id")) {
						isAjax = true;
						responseBTId = requestCookies [ix].Value;
						// Request get through a jscript library which encodes value. Handling here.
						responseBTId = (string)invokeMethod (serverUtil, "UrlDecode",
							new Object [] { responseBTId });
					} else if (requestCookies [ix].Name.Equals ("x-apm-brtm-gaptime")) {
						string gapTime = requestCookies [ix].Value;
						if (!string.IsNullOrEmpty (gapTime)) {
							try {
								gapTimeFromAgent = Convert.ToInt32 (gapTime);
								// The search stops only once the id cookie has also been seen,
								// so an id cookie after the gap-time cookie is still found.
								if (isAjax)
									break;
							} catch (Exception e) {
								agent.IAgent_getModuleFeedback()
									.debug (sModule, "Gaptime not evaluated.Default to 0" + e.Message);
							}
						}
					}
				}
				// Adding delay in the first bubble creation after agent startup. 
				// This will help to create different bubble packet without any conflict.
				// This delay will not affect our current system behaviour as cookie expired time needs to consider
				if (BlameTransactionElement.isFirstRequestAfterAgentStartup ()) {
					// Same one-time startup delay as the Aspx path, added to the cookie lifetime.
					BlameTransactionElement.clearFirstRequestFlag ();
					gapTimeFromAgent += AGENT_STARTUP_BUBBLE_DELAY;
				}
				if (request == null) {
					agent.IAgent_getModuleFeedback ().error (sModule, "request is null");
					return;
				}

				if (!string.IsNullOrEmpty (BAInfoTracer.userIDCookieName)) {
					getUserIDCookie (agent, request, BAInfoTracer.userIDCookieName);
				}

				BTThreadLocalAdministrator.getInstance ().insert (KBRTMConstants.AGENTINFO,
					BAInfoTracer.createInfoParamsMap (data));
				// These null checks only log; execution continues to the steps below.
				if (response == null) {
					agent.IAgent_getModuleFeedback ().error (sModule, "response is null");
				}
				if (serverUtil == null) {
					agent.IAgent_getModuleFeedback ().error (sModule, "serverUtil null");
				}
				if (cookies == null) {
					agent.IAgent_getModuleFeedback ().error (sModule, "cookies null");
				}

				// A Path that is not a string gives null here, and GetLastPartOfURL returns "" for
				// null.
				string reqPath = GetPropValue (request, "Path") as string;
				string strUrlPath = GetLastPartOfURL (reqPath);

				if (debugEnabled) {
					agent.IAgent_getModuleFeedback ().debug ("Request cookies for URL = " + reqPath);
					logAllCookies (agent, requestCookies);
				}
                 if (strUrlPath.Length > 0) {
                          object param = strUrlPath;
                         // Encoded through the context's own server utility, then escapes are
                         // uppercased as in the Aspx path.
                         strUrlPath = (string)invokeMethod (serverUtil, "UrlEncode", new Object[] { param });
                         strUrlPath = Regex.Replace (strUrlPath, "(%[0-9a-f][0-9a-f])",
                              delegate (Match c) {return c.Value.ToUpper ();});
                 }
				StringBuilder sb = new StringBuilder (128);
				        sb.Append("x-apm-brtm-response-bt");
						sb.Append("-page-");
						sb.Append(strUrlPath);	
				string name = sb.ToString();
				// val and valAjax hold the same text after the copy below; only one of them is
				// completed, depending on the branch.
				StringBuilder val = new StringBuilder (256);
				StringBuilder valAjax = new StringBuilder (256);
				IBizTrx bizTrx = VirtualStack.getTransactionCache ().getBizTrx ();
				if (bizTrx != null) {
					val.Append ("bs=").Append (bizTrx.getBizProcessName ()).Append (",bt=")
						.Append (bizTrx.getBizTrxName ()).Append (",btc=")
						.Append (bizTrx.getBizTrxComponentName ());
				} else {
					val.Append ("bs=-1,bt=-1,btc=-1");
				}

				val.Append (getServerInfo (agent.IAgent_getModuleFeedback ()));
				valAjax.Append (val.ToString ());

				string retString;
				// Non-AJAX requests get a cookie named after the page; AJAX requests get
				// "x-apm-brtm-response-bt-<id>", so the caller can match the response to its
				// request id.
				if (!isAjax) {
					HttpCookie cookieDecorationInfo = new HttpCookie (name);
					// Append used to prevent cookie overwriting if multiple path for the same page used in backend service.
					decorateCorID (agent, val, headers).Append (",startTime=")
						.Append (data.getWallClockStartTime ());
					retString = val.ToString ();
					retString = GetUrlEncoded (retString);
					if (!string.IsNullOrEmpty (retString)) {
						cookieDecorationInfo.Value = retString;
						if (debugEnabled) {
							agent.IAgent_getModuleFeedback ().debug ("After Encoding:" + cookieDecorationInfo.Value);
						}
						cookieDecorationInfo.Expires = DateTime.Now.AddSeconds (cookieExpiryTime + gapTimeFromAgent);
						if (BTThreadLocalAdministrator.getInstance ().isResponseDecorationCookieEnabled ()) {
							// A "x-apm-brtm-servertime" cookie with the current time in
							// milliseconds is added alongside the decoration cookie, only when
							// cookie decoration is enabled.
							cookies.Add (cookieDecorationInfo);
							HttpCookie cookie =
								new HttpCookie ("x-apm-brtm-servertime");
							cookie.Value = Convert.ToString (SystemGlue.currentTimeMillis ());
							cookies.Add (cookie);
						}
					}
					if (debugEnabled){
						agent.IAgent_getModuleFeedback ().debug ("Response cookies for URL = " + reqPath);
						logAllCookies (agent, cookies);
					}
				} else {
					StringBuilder sbAjax = new StringBuilder (128);
					        sbAjax.Append("x-apm-brtm-response-bt");
							sbAjax.Append("-");
					        sbAjax.Append(responseBTId);
					string nameAjax = sbAjax.ToString ();
					HttpCookie cookieDecorationInfoAjax = new HttpCookie (nameAjax);
					// Append used to prevent cookie overwriting if multiple path for the same page used in backend service.
					decorateCorID (agent, valAjax, headers).Append (",startTime=").Append (data.getWallClockStartTime ());
					retString = valAjax.ToString ();
					retString = GetUrlEncoded (retString);
					if (debugEnabled) {
						agent.IAgent_getModuleFeedback ().debug ("[AJAX] Before Encoding:" + retString);
					}
					if (!string.IsNullOrEmpty (retString)) {
						cookieDecorationInfoAjax.Value = retString;
						if (debugEnabled) {
							agent.IAgent_getModuleFeedback ().debug ("[AJAX] After Encoding:" + cookieDecorationInfoAjax.Value);
						}
                        cookieDecorationInfoAjax.Expires = DateTime.Now.AddSeconds(cookieExpiryTime + gapTimeFromAgent);
						if (BTThreadLocalAdministrator.getInstance ().isResponseDecorationCookieEnabled ()) {
							cookies.Add (cookieDecorationInfoAjax);
							HttpCookie cookie =
								new HttpCookie ("x-apm-brtm-servertime");
							cookie.Value = Convert.ToString (SystemGlue.currentTimeMillis ());
							cookies.Add (cookie);
						}
					}
					if (debugEnabled) {
						agent.IAgent_getModuleFeedback ().debug ("[AJAX] Response cookies for URL = " + reqPath);
						logAllCookies(agent, cookies);
						agent.IAgent_getModuleFeedback().debug ("Cookie Expires :" + DateTime.Now.AddSeconds (cookieExpiryTime + gapTimeFromAgent).ToString ());
					}
				}

				// Adding X-BRTM Cookies to the Response Header as we are not able to use both the cookie and header in the Actual response due to IIS default  pipeline overwriting the response.
				if (!string.IsNullOrEmpty (retString)) {
					// retString holds the encoded value from whichever branch ran above.
					headers.Set(kBAResponseHeaderKey, retString);
					headers.Set("Access-Control-Expose-Headers" , kBAResponseHeaderKey);
				}
			} catch (Exception e) {
				// The message and stack trace are logged; any partial changes to the response
				// remain.
				agent.IAgent_getModuleFeedback ().error (sModule, "Failed to decorate the Response." +
				                                         e.Message +
				                                         " Stack Trace " + e.StackTrace);
			}
		}
		
		// Return a string consisting of the portion of the url used from the Request to create
		// its http cookie response metric (plus /page identifier).
		public static string GetLastPartOfURL (string url)
		{
			// Examples: "/a/b/page.aspx" gives "page.aspx"; "/a/b/" gives "b/"; "/" gives "/";
			// "page" with no slash gives "page"; null or "" gives "".
			string lastPart = "";
			if (url != null && url.Length > 0) {
				int lastSlash = url.LastIndexOf ("/");
				lastPart = url.Substring (lastSlash + 1);
				if (lastPart.Length == 0) {
					int nextToLastSlash = url.Substring (0, (lastSlash)).LastIndexOf ("/");
					if (nextToLastSlash > -1)
						lastPart = url.Substring (nextToLastSlash + 1);
					else if ("/".Equals (url)) {
						lastPart = "/";
					}
				}
			}
			return lastPart;
		}

		/// <summary>
		///     Checks if the response should be decorated or not based on the response header containing
		///     CorIDForInternalResponseCorrelation.
		/// </summary>
		/// <param name="agent">agent</param>
		/// <param name="headers">Headers</param>
		/// <returns>true or false.</returns>
		public static bool shouldDecorateResponse (IAgent agent, NameValueCollection headers)
		{
			// With the header present, a response-only CorrelationId is built from it and the
			// method returns false; without it, the method returns true.
			string responseCorrelationId = headers.Get (CookieUtils.kResponseCorrelationHeaderKey);
			if (responseCorrelationId != null)
				try {
					new com.melsabex.introscope.agent.transactiontrace.CorrelationId (
						responseCorrelationId,
						/*responseOnly*/true);
				} catch (Exception e) {
					// A failure to build the correlation is only logged; the result still depends
					// only on whether the header is present.
					agent.IAgent_getModuleFeedback ().error (CookieUtils.sModule,
						"Failed to correlate from http header corid = " + responseCorrelationId
						+ "Exception = " + e + "StackTrace = " + e.StackTrace);
				}

			return responseCorrelationId == null;
		}

		/// <summary>
		///     Decorates the response header with the corid. Also adds the corID as a cookie if the filter is
		///     enabled.
		/// </summary>
		/// <param name="agent">agent</param>
		/// <param name="builder">string Builder for the cookie</param>
		/// <param name="headers">Response Headers</param>
		/// <returns>Decorated cookie value</returns>
		public static StringBuilder decorateCorID (IAgent agent, StringBuilder builder, NameValueCollection headers)
		{
			// Same id lookup as GetResponseCookieValue: the shared cache first, or a new
			// CorrelationId when the cache or its id is missing.
			SharedCrossProcessData correl = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache ();
			string strCorrelationID;
			if ((correl == null) || (correl.getCorrelationID () == null)) {
				CorrelationId crossProcTrxCorrelationID = new CorrelationId ();
				strCorrelationID = crossProcTrxCorrelationID.cache.getCorrelationID ();
			} else {
				strCorrelationID = correl.getCorrelationID ();
			}
			if (shouldAddCorGUID (agent)) {
				builder.Append (",").Append (kMelsabexBRTMCorID).Append ("=").Append (strCorrelationID);
			}
			// Add correlation ID on response
			if (headers.Get (CookieUtils.kResponseCorrelationHeaderKey) == null) {
				headers.Add (CookieUtils.kResponseCorrelationHeaderKey, strCorrelationID);
			}
			// Returns the same builder so callers can chain the start time onto it.
			return builder;
		}

		private static bool shouldAddCorGUID (IAgent agent)
		{
			// The correlation key is added when the per-thread setting asks for it or when
			// getFiltersStatus reports active filtering.
			return (BTThreadLocalAdministrator.getInstance ().shouldAddCorGUID2Cookie () ||
			        getFiltersStatus (agent));
		}

		/// <summary>
		///     Logs all cookie names into Agent log
		/// </summary>
		/// <param name="agent">agent</param>
		/// <param name="cookies">cookies</param>
		private static void logAllCookies (IAgent agent, HttpCookieCollection cookies)
		{
			// Only cookie names are logged, not their values.
			for (int ix = 0; ix < cookies.Count; ix++) {
				agent.IAgent_getModuleFeedback ().debug (sModule,
					"Cookie# ==> [ " + cookies [ix].Name + " ]");
			}
		}

		private static bool getFiltersStatus (IAgent agent)
		{
			// Head filtering alone is enough to return true.
			if (agent.IAgent_getComponentTracer ().getHeadFilteringStatus ()) {
				return true;
			}
			// Both local flags are always true, so the result here equals
			// FilterController.getDynamicFilterPresence().
			bool agentFilterPresence = true;
			bool blockingFilterPresence = true;
			return agentFilterPresence && blockingFilterPresence &&
			       FilterController.getDynamicFilterPresence ();
		}

		/// <summary>
		///     Gets the  UserId cookie.
		/// </summary>
		/// <param name="agent">agent</param>
		/// <param name="request">Request</param>
		/// <param name="userIDCookieName">userIDCookieName</param>
		public static void getUserIDCookie (IAgent agent, object request, string userIDCookieName)
		{
			// Cookies are read through reflection, so both a typed HttpRequest and a reflected
			// request object work.
			HttpCookieCollection cookies = (HttpCookieCollection)GetPropValue (request, "Cookies");
			string userId = null;
			for (int ix = 0; ix < cookies.Count; ix++) {
				agent.IAgent_getModuleFeedback ().debug (sModule,
					"Get Cookie Cookie -:" + cookies [ix].Name);
				// The scan does not stop at a match, so with duplicate names the last non-null
				// value stays stored under USERID.
				if (cookies [ix].Name.Equals (userIDCookieName)) {
					userId = cookies [ix].Value;
					if (userId != null) {
						BTThreadLocalAdministrator.getInstance ()
							.insert (KBRTMConstants.USERID, userId);

						agent.IAgent_getModuleFeedback ().debug (sModule, "UserId:" + userId);
					}
				}
			}
		}
	}
}
