/*
 * Builds Web API metric names by substituting placeholders in a configured name template with
 * values taken from the current invocation. Each placeholder found in the template is resolved by
 * its own helper, mostly by reflecting from the first invocation parameter, the controller
 * context, to the request and its RequestUri. Resolved values are cached in the invocation data,
 * so later lookups for the same invocation reuse them. A placeholder that cannot be resolved
 * becomes Unknown, and illegal metric characters are replaced with underscores once substitution
 * ends. The application name also reaches the trace through the parameter callback, which the
 * application step registers.
 */
using System;
using System.Text;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.asp;
using com.melsabex.introscope.agent.trace.facade;
using com.melsabex.introscope.agent.urlgroup;
using com.melsabex.util;
using com.melsabex.util.feedback;
using Helper = com.melsabex.introscope.agent.common.util.Helper;

namespace com.melsabex.introscope.agent.WebAPI
{

    /// <summary>
    /// Formats WebApi application metric names.
    /// The format is defined by the configuration parameter. This configuration parameter can also be
    /// declared as blame point or as error detection,
    /// </summary>
    /// 
    public sealed class WebApiNameFormatter : INameFormatter, IInvocationDataParameterCallback
    {
        // WebApi supported placeholders
        private static readonly String ApplicationPlaceHolder = "{applicationname}";
        private static readonly String ControllerPlaceHolder = "{controllername}";
        private static readonly String ActionPlaceHolder = "{actionname}";
        private static readonly String HostNamePlaceHolder = "{hostname}"; // grouping support
        private static readonly String UrlPlaceHolder = "{url}"; // grouping support
        private static readonly String PortPlaceHolder = "{port}";
        private static readonly String ProtocolPlaceHolder = "{protocol}";
        /// <summary>
        /// Substituted for any placeholder whose value cannot be found.
        /// </summary>
        private static readonly String UnknownPlaceHolder = "Unknown";

        private static readonly Module module = new Module("WebApiNameFormatter");
        /// <summary>
        /// Guards the one-time URLGrouping lookup shared by all instances; it is set only after
        /// GetInstance returns, so a failed lookup leaves urlGrouping null and is retried by the
        /// next constructor.
        /// </summary>
        private static bool urlGroupingInitialized = false;
        private static volatile URLGrouping urlGrouping;
        private IAgent fAgent = null;
        private readonly IModuleFeedbackChannel logger;
        /// <summary>
        /// Refreshed on each format call and read by the helpers during that call.
        /// </summary>
        private bool isDebugEnabled;

        /// <summary>
        /// Keys for per-invocation caches in the InvocationData: application name, request Uri,
        /// controller name and action name. The Uri key is shared by the host, URL, port and
        /// protocol steps, so whichever runs first resolves it for the rest.
        /// </summary>
        private static readonly string applicationPathKey = "com.melsabex.introscope.agent.WebAPI.Application";
        private static readonly string uriPathKey = "com.melsabex.introscope.agent.WebAPI.Uri";
        private static readonly string controllerPathKey = "com.melsabex.introscope.agent.WebAPI.Controller";
        private static readonly string actionPathKey = "com.melsabex.introscope.agent.WebAPI.Action";

        public WebApiNameFormatter( IAgent agent )
        {
            this.fAgent = agent;
            this.logger = agent.IAgent_getModuleFeedback();
            try
            {
                // Locks on the type object so that concurrent constructors perform the lookup only
                // once.
                lock (GetType())
                {
                    if (!urlGroupingInitialized)
                    {
                        urlGrouping = URLGrouping.GetInstance(agent);
                        urlGroupingInitialized = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and not rethrown, so the formatter is still built even
                // when no URL grouping is available.
                this.logger.error(WebApiNameFormatter.module, ex.Message);
                this.logger.error(WebApiNameFormatter.module, ex.ToString());
            }
        }

        public String INameFormatter_format(String name, InvocationData data)
        {
            // A null template yields null, and no callback is registered.
            if (name == null)
            {
                return null;
            }

            isDebugEnabled = logger.isDebugEnabled(module);
            
            // Every placeholder is replaced inside this one builder, which Helper supplies for
            // this data and name.
            StringBuilder builder = Helper.GetCachedStringBuilder(data, name);

            // Each test looks at the template rather than the builder, so a placeholder that
            // appears only inside substituted text triggers no step; StringBuilder.Replace then
            // replaces every occurrence of the placeholder in the builder.
            if (name.IndexOf(WebApiNameFormatter.ApplicationPlaceHolder, 0) >= 0)
            {
                ProcessApplicationName(data, builder);
            }
            if (name.IndexOf(WebApiNameFormatter.ControllerPlaceHolder, 0) >= 0)
            {
                ProcessControllerName(data, builder);
            }
            if (name.IndexOf(WebApiNameFormatter.ActionPlaceHolder, 0) >= 0)
            {
                ProcessActionName(data, builder);
            }
            if (name.IndexOf(WebApiNameFormatter.HostNamePlaceHolder, 0) >= 0)
            {
                ProcessHostname(data, builder);
            }
            if (name.IndexOf(WebApiNameFormatter.UrlPlaceHolder, 0) >= 0)
            {
                ProcessUrl(data, builder);
            }
            if (name.IndexOf(WebApiNameFormatter.PortPlaceHolder, 0) >= 0)
            {
                ProcessPort(data, builder);
            }
            if (name.IndexOf(WebApiNameFormatter.ProtocolPlaceHolder, 0) >= 0)
            {
                ProcessProtocol(data, builder);
            }

            // replace all illegal chars with _
            char[] illegals = KMetricNameConstants.kIllegalResourceChars;

            // Runs after all substitution, so characters brought in by resolved values such as a
            // URL path are replaced too.
            foreach (char c in illegals)
            {
                builder.Replace(c, '_');
            }

            return builder.ToString();
        }

        /// <summary>
        /// This is the only step that registers the parameter callback, so Application Name reaches
        /// the trace only for templates containing {applicationname}.
        /// </summary>
        private void ProcessApplicationName(InvocationData data, StringBuilder builder)
        {
            data.setParameterCallback(this);

            // Try to get application name from the agent properties
            string appNameProperty = fAgent.IAgent_getIndexedProperties().getProperty("introscope.agent.application.name");
            // A non-empty agent property wins over every other source and is not stored under the
            // application key.
            if (appNameProperty != null && appNameProperty.Length > 0)
            {
                builder.Replace(ApplicationPlaceHolder, appNameProperty);
                data.put("Application Name", appNameProperty);
                return;
            }

            string tmpAppName = "";
            string applicationpath = "";
            if (!string.IsNullOrEmpty(applicationpath))
            {
                applicationpath = StringExtensions.ExtractLastFolderNameFromPath(applicationpath);
                tmpAppName = AspApplicationNameLoader.GetProperApplicationName(applicationpath); // Use properties for case-sensitivity
                builder.Replace(ApplicationPlaceHolder, tmpAppName);
                data.put("Application Name", tmpAppName);
                return;
            }

            // Only the HttpContext path below stores this key, so a name found there is reused by
            // later format calls on the same invocation.
            string appName = data.get(applicationPathKey) as String;
            if (appName != null)
            {
                tmpAppName = AspApplicationNameLoader.GetProperApplicationName(appName); // Use properties for case-sensitivity
                builder.Replace(ApplicationPlaceHolder, tmpAppName);
                data.put("Application Name", tmpAppName);
                return;
            }

            // With no current HttpContext the placeholder becomes an empty string, not Unknown,
            // and the empty Application Name is later skipped by the callback.
            IHttpContextFacade httpContext = FrameworkFacade.WrapCurrentHttpContext();
            if (httpContext == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessApplicationName HttpContext.Current property is null");
                }
                builder.Replace(ApplicationPlaceHolder, tmpAppName);
                data.put("Application Name", tmpAppName);
                return;
            }

            if (httpContext.Request == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessApplicationName HttpContext.Current.Request property is null");
                }
                // Here the loader is given null, and nothing is stored in the invocation data.
                builder.Replace(ApplicationPlaceHolder, AspApplicationNameLoader.GetProperApplicationName(null));
                return;
            }


            // The last folder of the physical application path goes through the loader and is then
            // cached under the application key.
            appName = StringExtensions.ExtractLastFolderNameFromPath(httpContext.Request.PhysicalApplicationPath);
            appName = AspApplicationNameLoader.GetProperApplicationName(appName); // Use properties for case-sensitivity

            if (isDebugEnabled)
            {
                logger.debug(module, String.Format("ProcessApplicationName HttpContext.Current.Request.PhysicalApplicationPath = {0} ({1})", httpContext.Request.PhysicalApplicationPath, appName));
            }
            data.put(applicationPathKey, appName);
            data.put("Application Name", appName);
            builder.Replace(ApplicationPlaceHolder, appName);
        }

        private void ProcessControllerName(InvocationData data, StringBuilder builder)
        {
            // A cached name is reused; each failure below substitutes Unknown without caching, so
            // a later call tries the lookup again.
            string controllerName = data.get(controllerPathKey) as String;
            if (controllerName != null)
            {
                builder.Replace(ControllerPlaceHolder, controllerName);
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

            object controllerDescriptor = Helper.GetProperty( controllerContext, "ControllerDescriptor" );
            if (controllerDescriptor == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessControllerName ControllerDescriptor property is null");
                }
                builder.Replace(ControllerPlaceHolder, UnknownPlaceHolder);
                return;
            }

            controllerName = Helper.GetProperty( controllerDescriptor, "ControllerName" ) as string;
            if (controllerName == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessControllerName ControllerName property is null");
                }
                builder.Replace( ControllerPlaceHolder, UnknownPlaceHolder);
                return;
            }
            data.put(controllerPathKey, controllerName);
            builder.Replace(ControllerPlaceHolder, controllerName);
        }

        private void ProcessActionName(InvocationData data, StringBuilder builder)
        {
            string actionName = data.get(actionPathKey) as String;
            if (actionName != null)
            {
                builder.Replace( ActionPlaceHolder, actionName);
                return;
            }

            string fieldName = "_actionName"; // no CONST..
            // The action name is read from the field named _actionName on the invoked object
            // itself, not from the controller context.
            actionName = Helper.GetField( data.getInvocationObject(), fieldName ) as string;

            // An empty string counts as not found and is neither cached nor used.
            if (!String.IsNullOrEmpty(actionName))
            {
                data.put(actionPathKey, actionName);
                builder.Replace(ActionPlaceHolder, actionName);
                return;
            }
            if (isDebugEnabled)
            {
                logger.debug(module, String.Format( "Unable to read field \"{0}\"", fieldName ));     
            }
            builder.Replace( ActionPlaceHolder, UnknownPlaceHolder);
        }

        private void ProcessHostname(InvocationData data, StringBuilder builder) //grouping support
        {
            // Uses the same Uri cache as GetUriFromCacheOrDirectly; on success the resolved Uri is
            // stored for the other URI-based steps.
            Uri uriObject = data.get(uriPathKey) as Uri;
            if (uriObject != null)
            {
                builder.Replace(HostNamePlaceHolder, uriObject.Host);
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
            
            object requestObject = Helper.GetProperty( controllerContext, "Request" );
            if (requestObject == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessUrl Request property is null");
                }
                builder.Replace(HostNamePlaceHolder, UnknownPlaceHolder);
                return;
            }

            Uri uri = Helper.GetProperty( requestObject, "RequestUri" ) as Uri;
            if (uri == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessHostname RequestUri property (on Request) is null");
                }
                builder.Replace(HostNamePlaceHolder, UnknownPlaceHolder);
                return;
            }

            data.put(uriPathKey, uri);
            builder.Replace( HostNamePlaceHolder, uri.Host );
        }

        private void ProcessUrl(InvocationData data, StringBuilder builder) // grouping support
        {
            Uri uri;

            // Without a Uri from the cache or the request, {url} becomes Unknown before any
            // grouping is attempted.
            if (!GetUriFromCacheOrDirectly(data, out uri))
            {
                builder.Replace( UrlPlaceHolder, UnknownPlaceHolder );
                return;
            }

            // Add query to a new map in ordert to avoid reconstructing URLs using MapGlue
            MapGlue otherParams = new HashMapGlue();
            // Uri.Query is either empty or starts with a question mark. Example: ?page=2 becomes
            // page=2 and goes into the extra map under URL Query; an empty query adds nothing, and
            // a lone question mark, being of length one, is kept as is.
            string query = uri.Query;

            if (query.Length > 1)
            {
                query = query.Substring(1); // remove the ? at the start of the query
            }

            if (!(query.Equals("")))
            {
                otherParams.put( "URL Query", query);
            }

            // The final false is passed through unchanged; the normalised result replaces {url},
            // and an empty result becomes "Unknown".
            // urlGrouping is null when its initialisation failed in the constructor; the URL is
            // then "Unknown".
            string normalisedUrl = urlGrouping == null ? null : urlGrouping.GetNormalizedURL(uri.Scheme,
                                                                uri.Host,
                                                                uri.Port,
                                                                uri.LocalPath,
                                                                otherParams,
                                                                false);
            if (string.IsNullOrEmpty(normalisedUrl))
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessUrl normalisedUrl is NULL or empty");
                }
                builder.Replace(UrlPlaceHolder, UnknownPlaceHolder);
                return;
            }

            if (isDebugEnabled)
            {
                logger.debug(module, String.Format("ProcessUrl originalUrl: {0}, normalisedUrl: {1}", uri, normalisedUrl));
            }

            builder.Replace(UrlPlaceHolder, normalisedUrl);
        }


        private void ProcessPort(InvocationData data, StringBuilder builder) //grouping support
        {
            Uri uri;
            if (GetUriFromCacheOrDirectly( data, out uri ))
            {
                // Uri.Port yields the scheme's default when no port is given, so an https URI
                // without a port gives 443.
                builder.Replace(PortPlaceHolder, uri.Port.ToString());
                return;
            }
            builder.Replace(PortPlaceHolder, UnknownPlaceHolder);
        }

        private void ProcessProtocol(InvocationData data, StringBuilder builder) //grouping support
        {
            Uri uri;
            if (GetUriFromCacheOrDirectly(data, out uri))
            {
                builder.Replace(ProtocolPlaceHolder, uri.Scheme);
                return;
            }
            builder.Replace(ProtocolPlaceHolder, UnknownPlaceHolder);
        }

        /// <summary>
        /// Returns true with the cached or newly read request Uri, caching a newly read one;
        /// returns false with uri null when the controller context, its Request or the RequestUri
        /// is missing. The request's type is not checked here, so any Request whose RequestUri is a
        /// Uri is accepted.
        /// </summary>
        private bool GetUriFromCacheOrDirectly(InvocationData data, out Uri uri)
        {
            uri = data.get(uriPathKey) as Uri;
            if (uri == null)
            {
                object controllerContext = data.getInvocationParameterAsObject(0);
                if (controllerContext == null)
                {
                    if (isDebugEnabled)
                    {
                        logger.debug(module, "GetUriFromCacheOrDirectly controllerContext parameter is null");
                    }
                    return false;
                }

                object requestObject = Helper.GetProperty( controllerContext, "Request");
                if (requestObject == null)
                {
                    if (isDebugEnabled)
                    {
                        logger.debug(module, "GetUriFromCacheOrDirectly Request property is null");
                    }
                    return false;
                }

                uri = Helper.GetProperty( requestObject, "RequestUri" ) as Uri;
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

        public void IInvocationDataParameterCallback_addParameters(InvocationData data, com.melsabex.dotnetglue.java.util.MapGlue parameters)
        {
            // Set by ProcessApplicationName; an empty name, as stored when no HttpContext exists,
            // is not added.
            String applicationName = data.get("Application Name") as String;
            if (!String.IsNullOrEmpty(applicationName))
            {
                parameters.put("Application Name", applicationName);
            }
        }
    }

}
