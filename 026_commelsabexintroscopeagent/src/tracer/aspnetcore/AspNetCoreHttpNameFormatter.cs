/*
 * Fills {application} and {url} in ASP.NET Core metric name templates. The URL comes from the
 * HttpContext, found either on the invoked object's HttpContext property or as the first
 * invocation parameter. It is normalized by the URL grouping obtained at construction. The
 * application name is the configured agent property or, failing that, the agent's name without
 * .exe.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;
using Microsoft.AspNetCore.Http;
using System.Linq;

namespace com.melsabex.introscope.agent.tracer.aspnetcore
{
    public class AspNetCoreHttpNameFormatter : INameFormatter
    {
        public const string kApplicationPlaceHolder = "{application}";
        public const string kURLPlaceHolder = "{url}";

        private readonly IAgent fAgent;
        private readonly com.melsabex.introscope.agent.urlgroup.URLGrouping urlGrouping;


        public AspNetCoreHttpNameFormatter( IAgent agent )
        {
            fAgent = agent;
            // Fetched here without a guard, so a failure propagates out of the constructor.
            urlGrouping = com.melsabex.introscope.agent.urlgroup.URLGrouping.GetInstance(agent);
        }

        public string INameFormatter_format(string name, InvocationData data)
        {
            if (name != null)
            {
                if (name.IndexOf(kApplicationPlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kApplicationPlaceHolder, getApplicationName(data));
                }

                if (name.IndexOf(kURLPlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kURLPlaceHolder, getURL(data));
                }
            }

            return name;
        }

        private string getURL(InvocationData data)
        {
            // Returned as is when no HttpContext or request is found.
            string url = "Unknown URL";

            object p = data.getInvocationObject();
            object p2 = ReflectionUtil.GetProperty(p, new string[] { "HttpContext" });
            if (p2 == null)
            {
                p2 = data.getInvocationParameterAsObject(0);
            }
            var httpContext = p2 as HttpContext;

            if (httpContext != null)
            {
                var request = httpContext.Request;
                if (request != null)
                {
                    var scheme = request.Scheme;
                    var host = request.Host.Host; // "localhost"
                    // A missing port falls back to 443 for HTTPS and 80 otherwise; an empty path becomes
                    // "/".
                    var port = request.Host.Port ?? (request.IsHttps ? 443 : 80);

                    string path = request.Path.Value; // "/foo/bar"
                    if (path == null || path.Length == 0)
                    {
                        path = "/";
                    }

                    var invocation = request.Host;
                    var invocationParams = new HashMapGlue();
                    // Each query key goes into the map with its StringValues value, and the map is
                    // passed to the grouping along with the scheme, host, port and path.
                    foreach ( var kvp in request.Query )
                    {
                        invocationParams.put( kvp.Key, kvp.Value );
                    }
                    url = urlGrouping.GetNormalizedURL(scheme, host, port, path, invocationParams, false );
                }
            }


            return url;
        }

        private string getApplicationName(InvocationData data)
        {
            // Try to get application name from the agent properties
            string appNameProperty = fAgent.IAgent_getIndexedProperties().getProperty("introscope.agent.application.name");
            if (appNameProperty != null && appNameProperty.Length > 0)
            {
                return appNameProperty;
            }

            // String.Replace removes every .exe in the name; for example MyService.exe becomes
            // MyService.
            return fAgent.IAgent_getName().Replace(".exe", "");
        }
    }
}
