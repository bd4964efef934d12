/*
 * Expands placeholders in a metric name template with values taken from the current Web API
 * invocation: application, controller, action, host, normalized URL, port and protocol. It then
 * turns every illegal resource character into an underscore. Each resolver stores what it reads in
 * the InvocationData under its own key, so a later format call for the same invocation reuses it.
 * The host, URL, port and protocol resolvers all share one stored Uri. Resolving the application
 * name also registers the parameter callback, which copies the stored "Application Name" into the
 * trace parameters. One URLGrouping instance is fetched once and kept in a static field shared by
 * all instances.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.common.util;
using System.Text;
using com.melsabex.introscope.agent.util;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.urlgroup;
using System.Web;
using com.melsabex.introscope.agent.trace.asp;
using com.melsabex.introscope.agent.trace.facade;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.WebAPI
{
    public sealed class WebApiNameFormatter : INameFormatter, IInvocationDataParameterCallback
    {

        private IAgent fAgent;
        private readonly IModuleFeedbackChannel logger;
        private static readonly String ApplicationPlaceHolder = "{applicationname}";
        private static readonly String ControllerPlaceHolder = "{controllername}";
        private static readonly String ActionPlaceHolder = "{actionname}";
        private static readonly String HostNamePlaceHolder = "{hostname}";
        private static readonly String UrlPlaceHolder = "{url}";        
        private static readonly String PortPlaceHolder = "{port}";
        private static readonly String ProtocolPlaceHolder = "{protocol}";
        private static readonly String UnknownPlaceHolder = "Unknown";
        private static readonly Module module = new Module("WebApiNameFormatter");
        /// <summary>
        /// Shared by all instances. It stays null if GetInstance throws, and in that case
        /// ProcessUrl puts "Unknown" in place of the URL.
        /// </summary>
        private static volatile URLGrouping urlGrouping;
        /// <summary>
        /// Set only after GetInstance returns, so a failed attempt leaves it false and the next
        /// constructor tries again.
        /// </summary>
        private static bool urlGroupingInitialized = false;
        /// <summary>
        /// These keys store per-invocation values in InvocationData, so repeated format calls for
        /// one invocation skip the lookups.
        /// </summary>
        private static readonly string applicationPathKey = "com.melsabex.introscope.agent.WebAPI.Application";
        private static readonly string uriPathKey = "com.melsabex.introscope.agent.WebAPI.Uri";
        private static readonly string controllerPathKey = "com.melsabex.introscope.agent.WebAPI.Controller";
        private static readonly string actionPathKey = "com.melsabex.introscope.agent.WebAPI.Action";

        public WebApiNameFormatter(IAgent agent)
        {
            this.fAgent = agent;
            logger = agent.IAgent_getModuleFeedback();
            try
            {
                lock (GetType())
                {
                    if (!urlGroupingInitialized)
                    {
                        urlGrouping = URLGrouping.GetInstance(agent);
                        urlGroupingInitialized = true;
                    }
                }
            }
            catch (Exception t)
            {
                // The exception is logged and not rethrown, so the formatter is still built with
                // urlGrouping possibly null.
                logger.error(module, t.Message);
                logger.error(module, t.ToString());
            }
        }

        bool isDebugEnabled = false;

        /// <summary>
        /// Each placeholder is searched for in the original name, but replaced in the builder, and
        /// Replace swaps every occurrence. Example: with controller "Orders" and action "Get", the
        /// template "Api {controllername} {actionname}" becomes "Api Orders Get" before the
        /// illegal-character pass.
        /// </summary>
        public string INameFormatter_format(string name, InvocationData data)
        {
            if(name == null)
            {
                return null;
            }
            isDebugEnabled = logger.isDebugEnabled(module);
            StringBuilder builder = Helper.GetCachedStringBuilder(data, name);
            if (name.IndexOf(ApplicationPlaceHolder, 0) >= 0)
            {
                ProcessApplicationName(data, builder);
            }
            if (name.IndexOf(ControllerPlaceHolder, 0) >= 0)
            {
                ProcessControllerName(data, builder);
            }
            if (name.IndexOf(ActionPlaceHolder, 0) >= 0)
            {
                ProcessActionName(data, builder);
            }
            if (name.IndexOf(HostNamePlaceHolder, 0) >= 0)
            {
                ProcessHostname(data, builder);
            }
            if (name.IndexOf(UrlPlaceHolder, 0) >= 0)
            {
                ProcessUrl(data, builder);
            }
            if (name.IndexOf(PortPlaceHolder, 0) >= 0)
            {
                ProcessPort(data, builder);
            }
            if (name.IndexOf(ProtocolPlaceHolder, 0) >= 0)
            {
                ProcessProtocol(data, builder);
            }
            // The pass covers the whole result, so illegal characters in the template text itself
            // become '_', as do those in the inserted values.
            char[] illegalCharsRule = KMetricNameConstants.kIllegalResourceChars;
            for (int i = 0; i < illegalCharsRule.Length; i++)
            {
                builder.Replace(illegalCharsRule[i], '_');
            }
            return builder.ToString();
        }

        /// <summary>
        /// Precedence is the configured application name property, then the app domain's
        /// ".appPath", then the path already stored for this invocation, and last the current
        /// HttpContext's physical application path.
        /// </summary>
        private void ProcessApplicationName(InvocationData data, StringBuilder builder)
        {

            // The callback is set only here, so the "Application Name" trace parameter appears
            // only when the template contains {applicationname}.
            data.setParameterCallback(this);
            string defaultAppName = fAgent.IAgent_getIndexedProperties().getProperty("introscope.agent.application.name");

            if (defaultAppName != null && defaultAppName.Length > 0)
            {
                builder.Replace(ApplicationPlaceHolder, defaultAppName);
                data.put("Application Name", defaultAppName);
                return;
            }

            string aspAppName = "";
            string aspAppPath = "";

            // Computed from null first; it is the value used later when no HttpContext is
            // available.
            aspAppName = AspApplicationNameLoader.GetProperApplicationName(null);
            aspAppPath = AppDomain.CurrentDomain.GetData(".appPath") as string;

            if (!string.IsNullOrEmpty(aspAppPath))
            {
                // The app path is reduced to its last folder name before being turned into the
                // application name.
                aspAppPath = StringExtensions.ExtractLastFolderNameFromPath(aspAppPath);
                aspAppName = AspApplicationNameLoader.GetProperApplicationName(aspAppPath);
                builder.Replace(ApplicationPlaceHolder, aspAppName);
                data.put("Application Name", aspAppName);
                return;
            }

            // Only the HttpContext branch below writes this key, so this hit needs ".appPath" to
            // be empty and an earlier call for this invocation to have gone down that branch.
            string savedAppPath = data.get_Renamed(applicationPathKey) as string;
            if (savedAppPath != null)
            {
                aspAppName = AspApplicationNameLoader.GetProperApplicationName(savedAppPath);
                builder.Replace(ApplicationPlaceHolder, aspAppName);
                data.put("Application Name", aspAppName);
                return;
            }

            IHttpContextFacade httpContextFacade = FrameworkFacade.WrapCurrentHttpContext();
            if ((object)httpContextFacade == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessApplicationName HttpContext.Current property is null");
                }
                builder.Replace(ApplicationPlaceHolder, aspAppName);
                data.put("Application Name", aspAppName);
                return;
            }
            if (httpContextFacade.Request == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessApplicationName HttpContext.Current.Request property is null");
                }
                builder.Replace(ApplicationPlaceHolder, AspApplicationNameLoader.GetProperApplicationName(null));
                return;
            }
            // The physical path goes through the same last-folder and name steps as the ".appPath"
            // branch, and the result is stored for later calls on this invocation.
            savedAppPath = httpContextFacade.Request.PhysicalApplicationPath.ExtractLastFolderNameFromPath();           
            savedAppPath = AspApplicationNameLoader.GetProperApplicationName(savedAppPath);

            if (isDebugEnabled)
            {
                logger.debug(module, String.Format("ProcessApplicationName HttpContext.Current.Request.PhysicalApplicationPath = {0} ({1})",
                    httpContextFacade.Request.PhysicalApplicationPath, savedAppPath));
            }
            data.put(applicationPathKey, savedAppPath);
            data.put("Application Name", savedAppPath);
            builder.Replace(ApplicationPlaceHolder, savedAppPath);
        }

        /// <summary>
        /// Reads ControllerName from the ControllerDescriptor of parameter 0. A null at any step
        /// gives "Unknown", and that value is not stored, so the next call tries again.
        /// </summary>
        private void ProcessControllerName(InvocationData data, StringBuilder builder)
        {
            string cachedController = data.get_Renamed(controllerPathKey) as string;
            if (cachedController != null)
            {
                builder.Replace(ControllerPlaceHolder, cachedController);
                return;
            }

            object controllerContext = data.getInvocationParameterAsObject(0);
            if (controllerContext == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessControllerName controllerContext parameter is null");
                }
                builder.Replace(ControllerPlaceHolder, UnknownPlaceHolder);
                return;
            }

            object controllerDescriptor = Helper.GetProperty(controllerContext, "ControllerDescriptor");
            if (controllerDescriptor == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessControllerName ControllerDescriptor property is null");
                }
                builder.Replace(ControllerPlaceHolder, UnknownPlaceHolder);
                return;
            }

            cachedController = Helper.GetProperty(controllerDescriptor, "ControllerName") as string;
            if (cachedController == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessControllerName ControllerName property is null");
                }
                builder.Replace(ControllerPlaceHolder, UnknownPlaceHolder);
                return;
            }
            data.put(controllerPathKey, cachedController);
            builder.Replace(ControllerPlaceHolder, cachedController);
        }

        private void ProcessActionName(InvocationData data, StringBuilder builder)
        {
            string cachedAction = data.get_Renamed(actionPathKey) as string;
            if (cachedAction != null)
            {
                builder.Replace(ActionPlaceHolder, cachedAction);
                return;
            }

            // The action name comes from a field of the invoked object itself, not from parameter
            // 0. An empty string counts as missing and gives "Unknown".
            string fieldName = "_actionName";
            cachedAction = Helper.GetField(data.getInvocationObject(), fieldName) as string;
            if (!string.IsNullOrEmpty(cachedAction))
            {
                data.put(actionPathKey, cachedAction);
                builder.Replace(ActionPlaceHolder, cachedAction);
                return;
            }

            if (isDebugEnabled)
            {
                logger.debug(module, string.Format("Unable to read field \"{0}\"", fieldName));
            }
            builder.Replace(ActionPlaceHolder, UnknownPlaceHolder);
        }

        private void ProcessHostname(InvocationData data, StringBuilder builder)
        {

            // The whole Uri is stored under uriPathKey, so the URL, port and protocol resolvers
            // reuse it through GetUriFromCacheOrDirectly.
            Uri cachedURI = data.get_Renamed(uriPathKey) as Uri;
            if (cachedURI != null) {
                builder.Replace(HostNamePlaceHolder, cachedURI.Host);
                return;
            }

            object controllerContext = data.getInvocationParameterAsObject(0);
            if (controllerContext == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessHostname controllerContext parameter is null");
                }
                builder.Replace(HostNamePlaceHolder, UnknownPlaceHolder);
                return;
            }

            var request = Helper.GetProperty(controllerContext, "Request");
            if (request == null) {

                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessUrl Request property is null");
                }
                builder.Replace(HostNamePlaceHolder, UnknownPlaceHolder);
                return;
            }

            cachedURI = Helper.GetProperty(request, "RequestUri") as Uri;
            if (cachedURI == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessHostname RequestUri property (on Request) is null");
                }
                builder.Replace(HostNamePlaceHolder, UnknownPlaceHolder);
                return;
            }
            data.put(uriPathKey, cachedURI);
            builder.Replace(HostNamePlaceHolder, cachedURI.Host);
        }

        private void ProcessUrl(InvocationData data, StringBuilder builder)
        {
            Uri uri;
            if (!GetUriFromCacheOrDirectly(data, out uri)) {
                builder.Replace(UrlPlaceHolder, UnknownPlaceHolder);
                return;
            }

            HashMapGlue attributes = new HashMapGlue();
            // Uri.Query includes the leading '?', which is stripped here: "?id=3" becomes "id=3".
            // An empty query is not added to the attributes, while a query of exactly "?" has
            // length 1 and is kept and added as "?".
            string query = uri.Query;
            if (query.Length > 1)
            {
                query = query.Substring(1);
            }
            if (!query.Equals(""))
            {
                attributes.put("URL Query" as Object, query);
            }
            // The normalized URL is built from the scheme, host, port, path and query attributes.
            // A null grouping instance gives null, which the check below turns into "Unknown".
            String normalisedUrl = urlGrouping == null ? null : urlGrouping.GetNormalizedURL(uri.Scheme, uri.Host, uri.Port, uri.LocalPath, attributes);

            if (string.IsNullOrEmpty(normalisedUrl))
            {
                if(isDebugEnabled)
                {
                    logger.debug(module, "ProcessUrl normalisedUrl is NULL or empty");
                }
                builder.Replace(UrlPlaceHolder, UnknownPlaceHolder);
                return;
            }
            if(isDebugEnabled)
            {
                logger.debug(module, string.Format("ProcessUrl originalUrl: {0}, normalisedUrl: {1}",uri, normalisedUrl));
            }            
            builder.Replace(UrlPlaceHolder, normalisedUrl);
        }

        private void ProcessPort(InvocationData data, StringBuilder builder)
        {
            Uri cachedURI;
            if (GetUriFromCacheOrDirectly(data, out cachedURI)) {
                // Uri.Port gives the scheme's default port when none is explicit, for example 443
                // for https.
                builder.Replace(PortPlaceHolder, cachedURI.Port.ToString());
                return;
            }
            builder.Replace(PortPlaceHolder, UnknownPlaceHolder);
        }

        private void ProcessProtocol(InvocationData data, StringBuilder builder)
        {
            Uri cachedURI;
            if (GetUriFromCacheOrDirectly(data, out cachedURI))
            {
                builder.Replace(ProtocolPlaceHolder, cachedURI.Scheme);
                return;
            }
            builder.Replace(ProtocolPlaceHolder, UnknownPlaceHolder);
        }

        /// <summary>
        /// Returns true with either the stored Uri or one read from parameter 0's
        /// Request.RequestUri, and stores a freshly read one. It returns false as soon as any step
        /// is null, leaving uri null.
        /// </summary>
        private bool GetUriFromCacheOrDirectly(InvocationData data, out Uri uri) {

            uri = data.get_Renamed(uriPathKey) as Uri;
            if (uri == null)
            {
                var controllerContext = data.getInvocationParameterAsObject(0);
                if (controllerContext == null)
                {
                    if (isDebugEnabled)
                    {
                        logger.debug(module, "GetUriFromCacheOrDirectly controllerContext parameter is null");
                    }
                    return false;
                }

                var request = Helper.GetProperty(controllerContext, "Request");
                if (request == null)
                {

                    if (isDebugEnabled)
                    {
                        logger.debug(module, "GetUriFromCacheOrDirectly Request property is null");
                    }
                    return false;
                }

                uri = Helper.GetProperty(request, "RequestUri") as Uri;
                if (uri == null)
                {
                    if (isDebugEnabled)
                    {
                        logger.debug(module, "GetUriFromCacheOrDirectly RequestUri property (on Request) is null");
                    }
                    return false;
                }
                data.put(uriPathKey, uri);
            }
            return true;
        }

        /// <summary>
        /// Copies the value that ProcessApplicationName put into the invocation data. Nothing is
        /// added when it is missing or empty.
        /// </summary>
        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            string applicationName = data.get_Renamed("Application Name") as string;
            if (!string.IsNullOrEmpty(applicationName))
            {
                parameters.put("Application Name", applicationName);
            }
        }
    }
}
