/*
 * Fills {protocol}, {host}, {port} and {path} in a metric name template from the URI of an
 * outgoing HTTP call. The URI comes from an HttpWebRequest invocation object, or otherwise from
 * GenericAsyncHttpClientNameFormatter.GetUriFromHttpRequestMessage. The path is normalised through
 * a BackendPathGrouping instance shared by every formatter of this class and created once under a
 * lock by the first constructor. A placeholder whose value can't be found becomes "Unknown", and
 * illegal metric characters are replaced with underscores after all substitutions.
 */
using System;
using System.Text;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.github.util.Queue;
using com.melsabex.introscope.agent.httpmatch;
using com.melsabex.introscope.agent.trace;
using System.Net;
using com.melsabex.introscope.agent.urlgroup;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.GenericHttpClient
{
    public class GenericHttpClientNameFormatter : INameFormatter
    {
        private static readonly string ProtocolPlaceHolder = "{protocol}";
        private static readonly string HostNamePlaceHolder = "{host}";
        private static readonly string PortPlaceHolder = "{port}";
        private static readonly string PathPlaceHolder = "{path}";
        private static readonly string UnknownPlaceHolder = "Unknown";
        
        private static readonly Module module = new Module("GenericHttpClientNameFormatter");
        /// <summary>
        /// Read and set only inside the lock in the constructor. If GetInstance throws, the flag
        /// stays false and the next constructor tries again.
        /// </summary>
        private static bool backendGroupingInitialized = false;
        protected readonly IModuleFeedbackChannel logger;
        private static volatile BackendPathGrouping backendGrouping;
        /// <summary>
        /// Set at the start of each INameFormatter_format call and read by getURI during that call.
        /// </summary>
        protected bool isDebugEnabled;

        public GenericHttpClientNameFormatter(IAgent agent)
        {
            logger = agent.IAgent_getModuleFeedback();
            try
            {

                lock (this.GetType())
                {
                    if (!backendGroupingInitialized)
                    {
                        backendGrouping = BackendPathGrouping.GetInstance(agent);
                        backendGroupingInitialized = true;
                    }
                }
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so construction finishes even if
                // backendGrouping was not created.
                logger.error(module, e.Message);
                logger.error(module, e.ToString());
            }
        }
        
        /// <summary>
        /// Virtual so a derived formatter can supply the URI another way; null means no URI was
        /// found.
        /// </summary>
        protected virtual Uri getURI(InvocationData data)
        {
            HttpWebRequest httpRequest = data.getInvocationObject() as HttpWebRequest;
            if (httpRequest == null)
            {                
                return GenericAsyncHttpClientNameFormatter.GetUriFromHttpRequestMessage(data, logger);
            }
            
            Uri uri = httpRequest.RequestUri;
            if(uri == null)
            {
                if(isDebugEnabled)
                {
                    logger.debug(module, "Uri obtained from HttpWebRequest is NULL!");
                }
                return null;
            }
            return uri;
        }

        public string INameFormatter_format(string name, InvocationData data)
        {
            if (name == null)
            {
                return null;
            }

            isDebugEnabled = logger.isDebugEnabled(module);
            // Each placeholder test below checks the original name, while the replacements act on
            // this builder.
            StringBuilder builder = Helper.GetCachedStringBuilder(data, name);
            
            Uri uri = getURI(data);
            
            if (name.IndexOf(ProtocolPlaceHolder, 0) >= 0)
            {
                // StringBuilder.Replace changes every occurrence, so a placeholder repeated in the
                // template is filled each time.
                builder.Replace(ProtocolPlaceHolder, uri != null ? uri.Scheme : UnknownPlaceHolder);
            }
            
            if (name.IndexOf(HostNamePlaceHolder, 0) >= 0)
            {
                builder.Replace(HostNamePlaceHolder, uri != null ? uri.Host : UnknownPlaceHolder);
            }
            
            if (name.IndexOf(PortPlaceHolder, 0) >= 0)
            {
                builder.Replace(PortPlaceHolder, uri != null ? uri.Port.ToString() : UnknownPlaceHolder);
            }
            
            if (name.IndexOf(PathPlaceHolder, 0) >= 0)
            {
                // A null uri gives a null normalised URL, which falls into the "Unknown" branch
                // below.
                String normalisedUrl = GetNormalisedUrl(uri);
                if (string.IsNullOrEmpty(normalisedUrl))
                {
                    if (isDebugEnabled)
                    {
                        logger.debug(module, "INameFormatter_format normalisedUrl is NULL or empty");
                    }
                    builder.Replace(PathPlaceHolder, UnknownPlaceHolder);
                }
                else
                {
                    if (isDebugEnabled)
                    {
                        logger.debug(module, string.Format("INameFormatter_format originalUrl: {0}, normalisedUrl: {1}", uri, normalisedUrl));
                    }
                    builder.Replace(PathPlaceHolder, normalisedUrl);
                }
                
                
                
            }

            // Applied after all substitutions, so characters coming from URI parts are cleaned as
            // well as characters from the template.
            foreach (var illegalChar in KMetricNameConstants.kIllegalResourceChars)
            {
                builder.Replace(illegalChar, '_');
            }
            
            return builder.ToString();
        }

        private static String GetNormalisedUrl(Uri url)
        {
            if (url == null)
            {
                return null;
            }
            // Uri.Query includes the leading '?': "?a=1&b=2" becomes "a=1&b=2" and is passed as
            // "URL Query". A one-character query is left as is, and an empty one adds no entry.
            HashMapGlue optionalHashMapGlue = new HashMapGlue();
            string urlQuery = url.Query;
            if (urlQuery.Length > 1)
            {
                urlQuery = urlQuery.Substring(1);
            }

            if (!urlQuery.Equals(""))
            {
                optionalHashMapGlue.put("URL Query", urlQuery);
            }

            // Scheme, host, port and LocalPath are passed separately, so the query affects
            // grouping only through the optional map.
            return backendGrouping.GetNormalizedURL(url.Scheme, url.Host, url.Port, url.LocalPath, optionalHashMapGlue);
        }
    }
}
