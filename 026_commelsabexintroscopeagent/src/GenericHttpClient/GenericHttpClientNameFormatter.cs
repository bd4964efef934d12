/*
 * Builds metric names for outgoing HTTP calls by substituting {protocol}, {host}, {port} and
 * {path} in a name template with parts of the call's URI. getURI takes the URI from an
 * HttpWebRequest invocation object, or otherwise from an HttpRequestMessage parameter through the
 * async formatter's static helper; subclasses override it for other request shapes. The path part
 * is normalised by a backend path grouping held in a static field and set up by the first
 * constructor that succeeds. A placeholder that cannot be resolved becomes "Unknown", and illegal
 * metric characters in the result become underscores.
 */
using System;
using System.Net;
using System.Text;

using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.urlgroup;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.common.util;
using Helper = com.melsabex.introscope.agent.common.util.Helper;

namespace com.melsabex.introscope.agent.GenericHttpClient
{
    public class GenericHttpClientNameFormatter: INameFormatter
    {
        private static readonly String ProtocolPlaceHolder = "{protocol}";
        private static readonly String HostNamePlaceHolder = "{host}";
        private static readonly String PortPlaceHolder = "{port}";
        private static readonly String PathPlaceHolder = "{path}";
        /// <summary>
        /// Substituted for any placeholder whose URI part cannot be determined, including every
        /// placeholder when no URI is found.
        /// </summary>
        private static readonly String UnknownPlaceHolder = "Unknown";

        private static readonly Module module = new Module("GenericHttpClientNameFormatter");
        protected readonly IModuleFeedbackChannel logger;
        /// <summary>
        /// Static, so it is shared by every formatter instance, subclass instances included; the
        /// constructor assigns it under the guard of backendGroupingInitialized.
        /// </summary>
        private static volatile BackendPathGrouping backendGrouping;
        private static bool backendGroupingInitialized = false;
        /// <summary>
        /// Refreshed at the start of each format call and read by getURI and its overrides to
        /// decide on debug logging.
        /// </summary>
        protected bool isDebugEnabled;

        public GenericHttpClientNameFormatter(IAgent agent)
        {
            logger = agent.IAgent_getModuleFeedback();
            //GenericHttpClientNameFormatter might get called multiple times.
            //Initialize the backendGrouping by only one of the instances using lock
            //Type T means the class itself and once specific static data for specific class
            // with type local to the thing that calls. So lock(GetType()) is anyway safe to use here
            try
            {
                lock (GetType())
                {
                    if (!backendGroupingInitialized)
                    {
                       backendGrouping = BackendPathGrouping.GetInstance(agent);
                       backendGroupingInitialized = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // A failed initialisation is only logged; backendGroupingInitialized stays false,
                // so the next instance constructed tries again.
                logger.error(module, ex.Message);
                logger.error(module, ex.ToString());
            }
        }

        protected virtual Uri getURI(InvocationData data)
        {
            // A synchronous request object carries its URI directly; any other invocation object
            // is treated as an async call whose request message is the first parameter.
            HttpWebRequest httpWebRequest = data.getInvocationObject() as HttpWebRequest;
            if (httpWebRequest == null) 
                return GenericAsyncHttpClientNameFormatter.GetUriFromHttpRequestMessage(data, logger);
            
            Uri url = httpWebRequest.RequestUri; 
            if (url == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "Uri obtained from HttpWebRequest is NULL!");
                }
                return null;
            }
            return url;
        }

        public string INameFormatter_format(string name, InvocationData data)
        {
            if (name == null)
            {
                return null;
            }
            isDebugEnabled = logger.isDebugEnabled(module);
            // Replacements are applied to this builder, while the checks below test the untouched
            // name string for each placeholder.
            StringBuilder result = Helper.GetCachedStringBuilder(data, name);

            // Resolved once per call and reused for every placeholder; when it is null each
            // placeholder falls back to Unknown.
            Uri url = getURI(data);

            if (name.IndexOf(ProtocolPlaceHolder, 0) >= 0)
            {
                result.Replace(ProtocolPlaceHolder, 
                               url!=null ? url.Scheme : UnknownPlaceHolder);
            }    
            
            if (name.IndexOf(HostNamePlaceHolder, 0) >= 0)
            {
                result.Replace(HostNamePlaceHolder, 
                               url!=null ? url.Host : UnknownPlaceHolder);
            }

            if (name.IndexOf(PortPlaceHolder, 0) >= 0)
            {
                result.Replace(PortPlaceHolder, 
                              url != null ? url.Port.ToString() : UnknownPlaceHolder);
            }

            if (name.IndexOf(PathPlaceHolder, 0) >= 0)
            {
                // Null when there is no URI, which leads to the Unknown branch below.
                string normalisedUrl = GetNormalisedUrl(url);
                if (string.IsNullOrEmpty(normalisedUrl))
                {
                    if (isDebugEnabled)
                    {
                        logger.debug(module, "INameFormatter_format normalisedUrl is NULL or empty");
                    }
                    result.Replace(PathPlaceHolder, UnknownPlaceHolder);
                }
                else
                {
                    if (isDebugEnabled)
                    {
                        logger.debug(module, 
                               String.Format("INameFormatter_format originalUrl: {0}, normalisedUrl: {1}", url, normalisedUrl));
                    }
                    result.Replace(PathPlaceHolder, normalisedUrl);
                }
            }
            //replace any reserved character
            foreach (char c in KMetricNameConstants.kIllegalResourceChars)
            {
                // Runs after all substitutions so characters brought in by URI parts are replaced
                // as well.
                result.Replace(c, '_');
            }
            return result.ToString();
        }

        /// <summary>
        /// Passes scheme, host, port and local path to the shared grouping, together with the query
        /// under "URL Query" when the URI has one.
        /// </summary>
        private static string GetNormalisedUrl(Uri url)
        {
            if (url == null)
                return null;

            HashMapGlue parameters = new HashMapGlue();
            string query = url.Query;
            // Example: a Query of "?a=1" becomes "a=1"; an empty Query stays empty and adds no
            // parameter.
            if (query.Length > 1)
            {
                query = query.Substring(1); //Skip the leading '?'
            }

            if (!query.Equals(""))
            {
                parameters.put("URL Query", query);
            }

            return backendGrouping.GetNormalizedURL(url.Scheme, url.Host, url.Port, url.LocalPath, parameters, false);
        }
    }
}
