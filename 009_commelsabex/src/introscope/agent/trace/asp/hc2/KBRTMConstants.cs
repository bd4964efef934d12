/*
 * Holds shared constants: cookie, response and attribute names as strings, fully qualified class
 * names, and a small method table. Each integer METHOD_ code indexes the parallel methodNames and
 * overrideClassName arrays, so code 3 (METHOD_ADDCOOKIE) selects "addResponseCookie" and the
 * wrapper factory class name.
 */
using System;

namespace com.melsabex.introscope.agent.trace.asp.hc2
{
    public class KBRTMConstants
    {
        public KBRTMConstants()
        {
        }

        /// <summary>
        /// The value of BROWSERAGENT_COOKIE_BROWSER_VER differs from BROWSERAGENT_COOKIE_BROWSER's
        /// only by a trailing "v", so the two are easy to confuse.
        /// </summary>
        public static String BROWSERAGENT_COOKIE_BROWSER_VER = "x-apm-brtm-bt-pv";
        public static String BROWSERAGENT_COOKIE_BROWSER = "x-apm-brtm-bt-p";
        public static String BRTM_COOKIE_SERVERTIME = "x-apm-brtm-servertime";
        public static String BRTM_COOKIE_GAPTIME = "x-apm-brtm-gaptime";

        public static String kstClassName_HttpServletRequest = "javax.servlet.http.HttpServletRequest";
        public static String kstClassName_HttpServletResponse = "javax.servlet.http.HttpServletResponse";
        public static String kstClassName_ResponseWrapperFactory = "com.melsabex.introscope.agent.brtm.wrapper.BrtmWrapperFactory";
        public static String BRTM_RESPONSE_COOKIE_INCLUDE = "x-brtm-cookie-include";
        public static String BRTM_RESPONSE_WRAPPER_CREATED = "brtm-response-wrapper-created";
        public static String WRAPPER_FACTORY_UTIL = "wrapperFactoryUtil";
        public static String SHOULD_ADD_RESPONSE_COOKIE = "shouldAddResponseCookie";
        public static String REQUEST_OBJECT = "requestObject";

        /// <summary>
        /// Each code is a position in methodNames and overrideClassName, so renumbering or
        /// reordering one needs the same change in both arrays.
        /// </summary>
        public static int METHOD_GETURLWITHQUERYstring = 0;
        public static int METHOD_SETEXCLUDEPATTERN = 1;
        public static int METHOD_CALLSAMEMETHODWITHWRAPPERRESPONSE = 2;
        public static int METHOD_ADDCOOKIE = 3;
        public static int METHOD_GETUSERID = 4;

        /// <summary>
        /// Order must match the METHOD_ codes: entry 0 is getURLWithQuerystring and entry 4 is
        /// getUserID.
        /// </summary>
        public static String[] methodNames = { "getURLWithQuerystring", "setJSExcludePatternList", "callSameMethodWithWrapperResponse", "addResponseCookie", "getUserID" };

        /// <summary>
        /// Five entries, one per method code, all the factory name from
        /// kstClassName_ResponseWrapperFactory. Static field initializers run in textual order, so
        /// moving this line above that field would fill the array with nulls.
        /// </summary>
        public static String[] overrideClassName = { kstClassName_ResponseWrapperFactory, kstClassName_ResponseWrapperFactory, kstClassName_ResponseWrapperFactory, kstClassName_ResponseWrapperFactory, kstClassName_ResponseWrapperFactory };

        public static String UNSUPPORTED_BROWSER_NAME = "Unsupported";
        public static String USERID = "userID";
        public static String SERVER_END_TIME = "endTime";
        public static String AGENTINFO = "agentInfo";
        public static String AGENTINFO_APM_USERID = "apmUserId";
        public static String AGENTINFO_APM_AGENTNAME = "apmAgentName";
        public static String AGENTINFO_APM_SERVERIP = "apmServerIp";
        public static String AGENTINFO_APM_AGENTHOST = "apmAgentHost";
        public static String AGENTINFO_APM_AGENTPROCESS = "apmAgentProcess";
        public static String AGENTINFO_APM_SERVLETNAME = "apmServletName";
        public static String AGENTINFO_APM_WEBAPPNAME = "apmWebAppName";       
    }
}
