/*
 * Builds browser-agent correlation data and writes it into an ASP.NET Core response as cookies and
 * headers. decorateResponseCookiesForCore is the entry point. It finds the HttpContext by
 * reflection, records the request Origin, and skips responses that already carry a correlation
 * header. It then builds a value from the business transaction names, the agent info map
 * (getServerInfo, toEncryptedAgentInfo), a correlation ID (decorateCorID) and the start time. The
 * value goes into a page or AJAX cookie, and in URL-encoded form into a header through
 * AddAdditionalHeaders. Per-request values such as Origin, AGENTINFO and USERID pass between the
 * steps through BTThreadLocalAdministrator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Primitives;
using Microsoft.AspNetCore.Http;
using System.Security.Claims;
using com.melsabex.util.feedback;
using System.Collections;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.util.properties;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.util;
using System.Text.RegularExpressions;
using System.Net;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace.cas;
using Microsoft.AspNetCore.Http.Features;
using System.Reflection;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.trace.ba.utils;
using com.melsabex.introscope.agent.filter;
using com.melsabex.introscope.spec.agent.bizdef;
using Helper = com.melsabex.introscope.agent.common.util.Helper;

namespace com.melsabex.introscope.agent.trace.ba.utils
{
    public class CookieUtils
    {
        private static com.melsabex.util.feedback.Module sModule = new com.melsabex.util.feedback.Module("BrowserAgent");

        /// <summary>
        /// Name used inside the cookie value for the correlation ID, as in
        /// ",CorBrowsGUID=&lt;id&gt;".
        /// </summary>
        public static String kMelsabexBRTMCorID = "CorBrowsGUID";
        /// <summary>
        /// Response header that holds the correlation ID. If it is already present on entry,
        /// shouldDecorateResponse skips decoration; decorateCorID adds it when it is absent.
        /// </summary>
        public static String kResponseCorrelationHeaderKey = "CorIDForInternalResponseCorrelation";
        /// <summary>
        /// Header that carries the URL-encoded decoration value; AddAdditionalHeaders also names it
        /// in Access-Control-Expose-Headers.
        /// </summary>
        public static String kBAResponseHeaderKey = "x-apm-ba-response-bt";

        /// <summary>
        /// Seconds added to the cookie lifetime for the first decorated request after agent
        /// startup.
        /// </summary>
        public static int AGENT_STARTUP_BUBBLE_DELAY = 60;

        /// <summary>
        /// Returns the agent info as ",k1=v1,k2=v2". It returns an empty string when the map is not
        /// a MapGlue or has no non-empty values. The map stored under AGENTINFO is preferred;
        /// otherwise one is built from null invocation data.
        /// </summary>
        private static String getServerInfo(IModuleFeedbackChannel feedback)
        {
            StringBuilder sb = new StringBuilder();
            Object oAgentInfoMap = BTThreadLocalAdministrator.getInstance().get(KBRTMConstants.AGENTINFO);
            if (oAgentInfoMap == null)
            {
                oAgentInfoMap = BAInfoTracer.createInfoParamsMap(null);
            }
            if (oAgentInfoMap != null && oAgentInfoMap is MapGlue)
            {
                String strEncryptedAgentInfo = toEncryptedAgentInfo((MapGlue)oAgentInfoMap, feedback);
                if (strEncryptedAgentInfo != null && strEncryptedAgentInfo.Length > 0)
                {
                    sb.Append(",").Append(strEncryptedAgentInfo);
                }
            }
            else
            {
                feedback.debug(sModule, "AgentInfo Map is null");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Joins the map entries as key=value pairs separated by commas, in key-set iteration
        /// order, and skips entries whose value is null or renders as an empty string. For example,
        /// {a=1, b="", c=3} gives "a=1,c=3". Keys and values are appended as they are, without
        /// escaping.
        /// </summary>
        public static String toEncryptedAgentInfo(MapGlue paramsObj, IModuleFeedbackChannel feedback)
        {
            bool first = true;
            StringBuilder encryptStr = new StringBuilder();
            SetGlue keys = paramsObj.keySet();
            IteratorGlue itr = ((CollectionGlue)keys).iterator();
            bool debugLogs = feedback.isDebugEnabled();
            while (itr.hasNext())
            {
                Object key = itr.next();
                String strKey = key.ToString();
                Object value = paramsObj.getValue(strKey);
                if (value != null && value.ToString().Length > 0)
                {
                    // The first flag keeps the result from starting with a comma.
                    if (!first)
                    {
                        encryptStr.Append(',');
                    }
                    else
                    {
                        first = false;
                    }
                    encryptStr.Append(strKey);
                    encryptStr.Append("=");
                    encryptStr.Append(value.ToString());

                }
            }

            if (debugLogs)
            {
                feedback.debug(sModule, "AgentInfo - encrypted:" + encryptStr.ToString());
            }
            return encryptStr.ToString();
        }

        /// <summary>
        /// A null source, or a type without the named public property, yields null instead of an
        /// exception.
        /// </summary>
        public static Object GetPropValue(Object src, String propName)
        {
            if (src != null)
            {
                Type t = src.GetType();
                if (t != null)
                {
                    PropertyInfo prop = t.GetProperty(propName);
                    if (prop != null)
                    {
                        return prop.GetValue(src, null);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Decorates at most once per call and exits early when decoration is disabled, when no
        /// HttpContext is found, or when the response already has a correlation header. Any
        /// exception is logged as an error and swallowed, so the traced request is not affected.
        /// </summary>
        public static void decorateResponseCookiesForCore(IAgent agent, InvocationData data)
        {
            if (!BTThreadLocalAdministrator.getInstance().isResponseDecorationEnabled())
            {
                return;
            }

            // Cookie lifetime in seconds from configuration; gapTime is added to it below.
            int COOKIE_EXPIRATION_TIME = BTThreadLocalAdministrator.getInstance().getResponseDecorationCookieExpirationTime();

            IModuleFeedbackChannel feedback = agent.IAgent_getModuleFeedback();
            bool debug = feedback.isDebugEnabled();

            try
            {
                Object HttpContextObject = null;
                ProbeIdentification probe = data.getProbeInformation().getProbeIdentification();
                // The HttpContext is located the same way as in BACoreFilterInjectionTracer:
                // through the controller context for InvokeAsync probes, and from the traced
                // object's HttpContext property otherwise.
                if (probe.getProbeMethodName().Equals("InvokeAsync"))
                {
                    Object objControllerContext = Helper.GetControllerContext(data);
                    HttpContextObject = GetPropValue(objControllerContext, "HttpContext");
                }
                else
                {
                    HttpContextObject = GetPropValue(data.getInvocationObject(), "HttpContext");
                }

                HttpContext context = HttpContextObject as HttpContext;

                if (context == null)
                {
                    feedback.error(sModule, "Failed to get HttpContext Object from " + HttpContextObject?.ToString());
                    return;
                }

                HttpRequest request = context.Request;
                HttpResponse response = context.Response;
                var headers = response.Headers;

                // A non-empty Origin is stored per thread so that AddAdditionalHeaders can echo it
                // back as Access-Control-Allow-Origin; one an earlier request of the thread left is
                // dropped first.
                BTThreadLocalAdministrator.getInstance().remove("Origin");
                if (request.Headers != null && request.Headers.ContainsKey("Origin"))
                {
                    String strOrigin = (String)request.Headers["Origin"];
                    if (!String.IsNullOrEmpty(strOrigin))
                    {
                        BTThreadLocalAdministrator.getInstance().insert("Origin", strOrigin);
                    }
                }

                // This early return leaves the Origin stored just above in place, so
                // AddAdditionalHeaders can still use it for this request.
                if (!shouldDecorateResponse(agent, headers))
                {
                    return;
                }

                IResponseCookies responseCookies = response.Cookies;
                IRequestCookieCollection requestCookie = request.Cookies;

                bool ajaxRequest = false;
                String brtmResponseBTId = null;
                int gapTime = 0;

                // This cookie selects the AJAX branch. Its URL-decoded value becomes part of the
                // cookie name written below. For example, "abc%201" decodes to "abc 1" and gives
                // the cookie "x-apm-brtm-response-bt-abc 1".
                if (requestCookie.ContainsKey("x-apm-brtm-response-bt-id"))
                {
                    ajaxRequest = true;
                    brtmResponseBTId = ((String)requestCookie["x-apm-brtm-response-bt-id"]);
                    brtmResponseBTId = WebUtility.UrlDecode(brtmResponseBTId);
                }

                // x-apm-brtm-gaptime extends the cookie lifetime by that many seconds. A value
                // that Convert.ToInt32 rejects, such as "5s", leaves gapTime at 0 and is logged at
                // debug level.
                if (requestCookie.ContainsKey("x-apm-brtm-gaptime"))
                {
                    string strgapTime = null;
                    strgapTime = (String)requestCookie["x-apm-brtm-gaptime"];
                    if (!String.IsNullOrEmpty(strgapTime))
                    {
                        try
                        {
                            gapTime = Convert.ToInt32(strgapTime);
                        }
                        catch (Exception e)
                        {
                            feedback.debug(sModule, "Gaptime not evaluated.Default to 0" + e.Message);
                        }
                    }
                }
                // Only the first decorated request after startup gets the extra 60 seconds.
                // Clearing the flag first stops later requests from adding it again.
                if (BlameTransactionElement.isFirstRequestAfterAgentStartup())
                {
                    BlameTransactionElement.clearFirstRequestFlag();
                    gapTime += AGENT_STARTUP_BUBBLE_DELAY;
                }

                if (request == null)
                {
                    feedback.error(sModule, "request is null");
                    return;
                }

                // The user ID is read only when BAInfoTracer has a cookie name configured.
                if (!String.IsNullOrEmpty(BAInfoTracer.userIDCookieName))
                {
                    getUserIDCookie(agent, request, BAInfoTracer.userIDCookieName);
                }

                // Refreshes AGENTINFO with this invocation's data so that getServerInfo reads
                // current values.
                BTThreadLocalAdministrator.getInstance().insert(KBRTMConstants.AGENTINFO, BAInfoTracer.createInfoParamsMap(data));

                if (response == null)
                {
                    feedback.error(sModule, "response is null");
                }

                if (responseCookies == null)
                {
                    feedback.error(sModule, "cookies is null");
                }

                String strPath = (String)request.Path;
                // For example, "/home/index" yields "index", so the page cookie is named
                // "x-apm-brtm-response-bt-page-index".
                String strLastPartOfURL = GetLastPartOfURL(strPath);

                if (debug)
                {
                    feedback.debug(sModule, "Request cookies for URL = " + strPath);
                    logAllRequestCookies(agent, requestCookie);
                }

                StringBuilder brtmCookieName = new StringBuilder(128);
                brtmCookieName.Append("x-apm-brtm-response-bt");
                brtmCookieName.Append("-page-");
                brtmCookieName.Append(strLastPartOfURL);
                String BRTM_RESPONSE_BT_COOKIE = brtmCookieName.ToString();

                StringBuilder agentOffHeader = new StringBuilder(256);
                StringBuilder agentOnHeader = new StringBuilder(256);

                //Get Biz trx         
                IBizTrx bizTrx = VirtualStack.getTransactionCache().getBizTrx();

                // Without a business transaction, all three fields are -1, giving
                // "bs=-1,bt=-1,btc=-1".
                if (bizTrx != null)
                {
                    agentOffHeader.Append("bs=").Append(bizTrx.getBizProcessName()).Append(",bt=").Append(bizTrx.getBizTrxName()).Append(",btc=").Append(bizTrx.getBizTrxComponentName());
                }
                else
                {
                    //Agent Off Info
                    agentOffHeader.Append("bs=-1,bt=-1,btc=-1");
                }
                // Appends the agent info, which starts with a comma when non-empty, e.g.
                // "bs=-1,bt=-1,btc=-1,k=v".
                agentOffHeader.Append(getServerInfo(feedback));

                //Agent On Info
                agentOnHeader.Append(agentOffHeader.ToString());

                CookieOptions option = new CookieOptions();
                // Expiry is local now plus COOKIE_EXPIRATION_TIME plus gapTime seconds. For
                // example, an expiration of 30 and a gap of 5 give 35 seconds, or 95 on the first
                // request after startup.
                option.Expires = new DateTimeOffset(DateTime.Now.AddSeconds(COOKIE_EXPIRATION_TIME + gapTime));

                String strAuthorizedValue;
                // Both branches use the same bs/bt/btc and server-info content, then add the
                // correlation ID and start time. They differ only in the cookie name: the page
                // name for normal requests, and the decoded AJAX ID for AJAX requests.
                if (!ajaxRequest)
                {
                    //Cor GUID
                    decorateCorID(agent, agentOffHeader, headers).Append(",startTime=").Append(data.getWallClockStartTime());
                    strAuthorizedValue = agentOffHeader.ToString();
                    if (BTThreadLocalAdministrator.getInstance().isResponseDecorationCookieEnabled())
                    {
                        // Delete adds an expiring Set-Cookie for the name before the new value is
                        // appended.
                        responseCookies.Delete(BRTM_RESPONSE_BT_COOKIE);
                        responseCookies.Append(BRTM_RESPONSE_BT_COOKIE, strAuthorizedValue, option);
                    }
                }
                else
                {

                    StringBuilder cookieName = new StringBuilder(128);
                    cookieName.Append("x-apm-brtm-response-bt");
                    cookieName.Append("-");
                    cookieName.Append(brtmResponseBTId);
                    String AGENT_ON_BTINFO_HEADER = cookieName.ToString();

                    //Cor GUID
                    decorateCorID(agent, agentOnHeader, headers).Append(",startTime=").Append(data.getWallClockStartTime());
                    strAuthorizedValue = agentOnHeader.ToString();

                    if (BTThreadLocalAdministrator.getInstance().isResponseDecorationCookieEnabled())
                    {
                        responseCookies.Delete(AGENT_ON_BTINFO_HEADER);
                        responseCookies.Append(AGENT_ON_BTINFO_HEADER, strAuthorizedValue, option);
                    }
                }

                // GetURLEncoded On Final Cookie Value
                strAuthorizedValue = GetUrlEncoded(strAuthorizedValue);

                // The header gets the URL-encoded value, while the cookies written above hold the
                // raw value.
                AddAdditionalHeaders(headers, strAuthorizedValue);
                if (BTThreadLocalAdministrator.getInstance().isResponseDecorationCookieEnabled())
                {
                    // This cookie is given no options, so it has no explicit expiry, unlike the
                    // decoration cookies.
                    responseCookies.Append("x-apm-brtm-servertime", Convert.ToString(SystemGlue.currentTimeMillis()));
                }

                if (debug)
                {
                    feedback.debug(sModule, (ajaxRequest ? "[AJAX] " : "Response cookies for URL = " + strPath));
                    logAllResponseCookies(agent, response);
                    feedback.debug(sModule, "Cookie Expires :" + DateTime.Now.AddSeconds(COOKIE_EXPIRATION_TIME + gapTime).ToString());
                }
            }
            catch (Exception e)
            {
                feedback.error(sModule, "Failed to decorate the Response. " + e.Message + " Stack Trace " + e.StackTrace);
            }

        }

        /// <summary>
        /// Null or empty input is returned unchanged. Otherwise WebUtility.UrlEncode encodes the
        /// value, turning spaces into "+", and the regex uppercases any lowercase hex escape such
        /// as "%2c". For example, "bs=a b,bt=x" becomes "bs%3Da+b%2Cbt%3Dx".
        /// </summary>
        public static string GetUrlEncoded(String value)
        {
            if (String.IsNullOrEmpty(value))
            {
                return value;
            }
            String encodedValue = WebUtility.UrlEncode(value);
            encodedValue = Regex.Replace(encodedValue, "(%[0-9a-f][0-9a-f])", c => c.Value.ToUpper());
            return encodedValue;
        }

        /// <summary>
        /// An empty value adds nothing. Access-Control-Allow-Origin echoes the stored Origin only
        /// when no such header exists yet. The BA header replaces any earlier value.
        /// Access-Control-Expose-Headers is added only when absent, so an existing one is left
        /// without this header name.
        /// </summary>
        public static void AddAdditionalHeaders(IHeaderDictionary headers, String headerValue)
        {
            if (String.IsNullOrEmpty(headerValue))
            {
                return;
            }
            String strOrigin = (string)BTThreadLocalAdministrator.getInstance().get("Origin");
            if (!String.IsNullOrEmpty(strOrigin) && !headers.ContainsKey("Access-Control-Allow-Origin"))
            {
                headers.Add("Access-Control-Allow-Origin", strOrigin);
            }

            if (headers.ContainsKey(kBAResponseHeaderKey))
            {
                headers.Remove(kBAResponseHeaderKey);
            }
            headers.Add(kBAResponseHeaderKey, headerValue);

            if (!headers.ContainsKey("Access-Control-Expose-Headers"))
            {
                headers.Add("Access-Control-Expose-Headers", kBAResponseHeaderKey);

            }
        }

        /// <summary>
        /// Returns the text after the last slash, or the last two segments' tail when the path ends
        /// in a slash. Examples: "/a/b" gives "b", "/a/b/" gives "b/", "/" gives "/", "abc" gives
        /// "abc", and null or "" gives "".
        /// </summary>
        public static string GetLastPartOfURL(String url)
        {
            String result = "";
            if (url != null && url.Length > 0)
            {
                int index = url.LastIndexOf("/");
                result = url.Substring(index + 1);
                if (result.Length == 0)
                {
                    int prevIndex = url.Substring(0, index).LastIndexOf("/");
                    if (prevIndex > -1)
                    {
                        result = url.Substring(prevIndex + 1);
                    }
                    else
                    {
                        if ("/".Equals(url))
                        {
                            result = "/";
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns false whenever the correlation header is already present, whether or not its
        /// value parses as a CorrelationId; a parse failure is only logged as an error.
        /// </summary>
        public static bool shouldDecorateResponse(IAgent agent, IHeaderDictionary headers)
        {
            String corIDHeader = (String)headers[kResponseCorrelationHeaderKey];
            if (corIDHeader != null)
            {
                // First try to correlate using the Response header
                try
                {
                    // Throws exception if ID is invalid
                    new CorrelationId(corIDHeader, true);
                }
                catch (Exception e)
                {
                    agent.IAgent_getModuleFeedback().error(sModule, "Failed to correlate from http header corid = " + corIDHeader + "Exception = " + e + "StackTrace = " + e.StackTrace);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the cached cross-process correlation ID when there is one, otherwise the ID from a
        /// newly created CorrelationId. The ID goes into the builder only if shouldAddCorGUID
        /// allows it, but the response header is set whenever it is absent. Returns the same
        /// builder so callers can chain the startTime suffix.
        /// </summary>
        public static StringBuilder decorateCorID(IAgent agent, StringBuilder builder, IHeaderDictionary headers)
        {
            SharedCrossProcessData s = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
            String corID;
            if (s == null || s.getCorrelationID() == null)
            {
                CorrelationId c = new CorrelationId();
                corID = c.GetSharedCrossProcessDataCache().getCorrelationID();
            }
            else
            {
                corID = s.getCorrelationID();
            }

            if (shouldAddCorGUID(agent))
            {
                builder.Append(",").Append(kMelsabexBRTMCorID).Append("=").Append(corID);
            }
            if (!headers.ContainsKey(kResponseCorrelationHeaderKey))
            {
                headers.Add(kResponseCorrelationHeaderKey, corID);
            }
            return builder;
        }

        /// <summary>
        /// The correlation GUID is added when configuration asks for it or when getFiltersStatus
        /// reports true.
        /// </summary>
        private static bool shouldAddCorGUID(IAgent agent)
        {
            return BTThreadLocalAdministrator.getInstance().shouldAddCorGUID2Cookie() || getFiltersStatus(agent);
        }

        private static void logAllRequestCookies(IAgent agent, IRequestCookieCollection cookies)
        {
            foreach (String key in cookies.Keys)
            {
                agent.IAgent_getModuleFeedback().debug(sModule, "Request Cookie# ==> [ " + key + " ]");
            }
        }

        /// <summary>
        /// Only cookie names are logged, taken as the text before the first '='. A header without
        /// '=' is logged whole.
        /// </summary>
        private static void logAllResponseCookies(IAgent agent, HttpResponse response)
        {
            StringValues cookie_header = response.Headers["Set-Cookie"];
            foreach (String cookie in cookie_header)
            {
                int separatorIndex = cookie == null ? -1 : cookie.IndexOf('=');
                String cookieName = separatorIndex > -1 ? cookie.Substring(0, separatorIndex) : cookie;
                agent.IAgent_getModuleFeedback().debug(sModule, "Response Cookie# ==> [ " + cookieName + " ]");
            }
        }

        /// <summary>
        /// True when head filtering is on. Otherwise, since both local flags are true, the result
        /// equals FilterController.getDynamicFilterPresence().
        /// </summary>
        private static bool getFiltersStatus(IAgent agent)
        {
            if (agent.IAgent_getComponentTracer().getHeadFilteringStatus())
            {
                return true;
            }
            bool eventFilterStatus = true;
            bool ejbFilterStatus = true;
            return (eventFilterStatus && ejbFilterStatus && FilterController.getDynamicFilterPresence());
        }

        /// <summary>
        /// When the request is an HttpRequest that has the named cookie, its value is stored under
        /// USERID; BACorrelationTracer.ITracer_finishTrace removes it later. Any other request
        /// object is ignored, and debug mode also logs all request cookie names.
        /// </summary>
        public static void getUserIDCookie(IAgent agent, Object request, String userIDCookieName)
        {
            bool debug = agent.IAgent_getModuleFeedback().isDebugEnabled();
            HttpRequest oRequest = request as HttpRequest;
            if (oRequest != null)
            {
                IRequestCookieCollection cookies = oRequest.Cookies;
                if (cookies.ContainsKey(userIDCookieName))
                {
                    String userIDCookieValue = cookies[userIDCookieName];
                    if (userIDCookieValue != null)
                    {
                        BTThreadLocalAdministrator.getInstance().insert(KBRTMConstants.USERID, userIDCookieValue);
                        if (debug)
                        {
                            agent.IAgent_getModuleFeedback().debug(sModule, "UserId:" + userIDCookieValue);
                        }
                    }
                }
                if (debug)
                {
                    logAllRequestCookies(agent, cookies);
                }
            }
        }
    }
}
