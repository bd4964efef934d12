/*
 * Builds metric names by filling placeholder tokens in a name template with values taken from the
 * current invocation's request: application name, host, grouped URL, MVC area, controller and
 * action, controller kind, and async state-machine type. INameFormatter_format checks the raw
 * template for each token and calls the matching Process method. Each Process method edits one
 * shared StringBuilder and falls back to "Unknown", or to an empty string for the state machine,
 * when its data cannot be found. After all tokens are filled, illegal resource characters become
 * underscores. The application-name step stores the name on the invocation data and registers this
 * object as its parameter callback, so IInvocationDataParameterCallback_addParameters can later
 * copy the name into the reported parameters.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.asp;
using com.melsabex.introscope.agent.urlgroup;
using com.melsabex.util;
using com.melsabex.util.feedback;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Reflection;
using System.Security.Principal;
using System.Text;
using Helper = com.melsabex.introscope.agent.common.util.Helper;

namespace com.melsabex.introscope.agent.MVC {
    public sealed class ControllerNameFormatter: INameFormatter, IInvocationDataParameterCallback {

        /// <summary>
        /// Tokens are matched literally and case-sensitively, both by IndexOf on the template and
        /// by StringBuilder.Replace on the result.
        /// </summary>
        private static readonly String ApplicationNamePlaceHolder = "{applicationname}";
        private static readonly String HostNamePlaceHolder = "{hostname}";
        private static readonly String UrlPlaceHolder = "{url}";
        private static readonly String AreaName = "{areaname}";
        private static readonly String ControllerType = "{controllertype}";
        private static readonly String ControllerName = "{controllername}";
        private static readonly String ActionName = "{actionname}";
        private static readonly String StateMachineName = "{statemachinename}";
        /// <summary>
        /// Substituted for host, URL, route and controller-type tokens whose value cannot be
        /// determined.
        /// </summary>
        private static readonly String UnknownPlaceHolder = "Unknown";
        private static readonly com.melsabex.util.feedback.Module module = new com.melsabex.util.feedback.Module("ControllerNameFormatter");
        /// <summary>
        /// Written only under the lock in the constructor, so URLGrouping.GetInstance runs once per
        /// process.
        /// </summary>
        private static bool urlGroupingInitialized = false;
        private const String AspNetCoreRouteAttributeType = "Microsoft.AspNetCore.Mvc.RouteAttribute";
        
        private IAgent fAgent;
        private readonly IModuleFeedbackChannel logger;
        
        /// <summary>
        /// Shared by every formatter instance and read by ProcessUrl without locking.
        /// </summary>
        private static volatile URLGrouping urlGrouping;
        /// <summary>
        /// Refreshed at the start of each format call and read by all Process methods during that
        /// call.
        /// </summary>
        private bool isDebugEnabled;

        public ControllerNameFormatter(IAgent agent) {
            fAgent = agent;
            logger = agent.IAgent_getModuleFeedback();
            // The class is sealed, so GetType() returns the same Type object for every instance
            // and this lock serializes first-time setup across them.
            lock (GetType()) {
                if (!urlGroupingInitialized) {
                    urlGrouping = URLGrouping.GetInstance(agent);
                    urlGroupingInitialized = true;
                }
            }
        }

        /// <summary>
        /// Returns null for a null template. Otherwise every token found in the template is
        /// replaced. For example, "{controllername}/{actionname}" with route values controller=Home
        /// and action=Index yields "Home/Index" before the illegal-character pass.
        /// </summary>
        public String INameFormatter_format(String name, InvocationData data) {

            if (name == null)
            {
                return null;
            }

            isDebugEnabled = logger.isDebugEnabled(module);
            // All Process methods below write into this one builder; the template string itself is
            // only used to decide which steps run.
            var sb = Helper.GetCachedStringBuilder(data, name);

            // check for the format strings and apply
            if (name.IndexOf(ControllerType, 0) >= 0)
            {
                ProcessControllerType(data, sb);
            }

            if (name.IndexOf(ApplicationNamePlaceHolder, 0) >= 0)
            {
                ProcessApplicationName(data, sb);
            }
            if (name.IndexOf(HostNamePlaceHolder, 0) >= 0)
            {
                ProcessHostname(data, sb);
            }

            if (name.IndexOf(UrlPlaceHolder, 0) >= 0)
            {
                ProcessUrl(data, sb);
            }

            if (name.IndexOf(AreaName, 0) >= 0)
            {
                ProcessRouteDataTokens(data, sb, AreaName, "area");
            }

            if (name.IndexOf(ControllerName, 0) >= 0)
            {
                ProcessRouteData(data, sb, ControllerName, "controller");
            }

            if (name.IndexOf(ActionName, 0) >= 0)
            {
                ProcessRouteData(data, sb, ActionName, "action");
            }

            if (name.IndexOf(StateMachineName, 0) >= 0)
            {
                ProcessStateMachineName(data, sb);
            }

            // This pass runs after substitution, so characters that come in through request values
            // are replaced too.
            var invalidChars = KMetricNameConstants.kIllegalResourceChars;

            foreach (var ic in invalidChars)
            {
                sb.Replace(ic, '_');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Classifies the action as "MVC" or "WebAPI". A cached result is used first. Otherwise, on
        /// ASP.NET Core, the action method's return type is inspected, and a missing
        /// ActionDescriptor is taken to mean classic MVC. The value stays "Unknown", and nothing is
        /// cached, when the controller context or MethodInfo is missing.
        /// </summary>
        private void ProcessControllerType(InvocationData data, StringBuilder builder)
        {
            string controllerType = "Unknown";
            object type = null;
            Helper.AsyncCache.TryGetValue("ControllerType", out type);
            if (type != null)
            {
                // A cached value that is not a string gives null here.
                controllerType = type as string;
            }
            else
            {
                object controllerContext = Helper.GetControllerContext(data);
                if (controllerContext == null)
                {
                    if (isDebugEnabled)
                    {
                        logger.debug(module, "ControllerContext is NULL");
                    }
                }
                else
                {
                    // The descriptor type is resolved by name at run time; Type.GetType returns
                    // null when that assembly cannot be loaded.
                    Type controllerActionDescriptorType = Type.GetType("Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor,Microsoft.AspNetCore.Mvc.Core");
                    var actionDescriptor = ReflectionUtil.GetPropertyOfType(controllerContext, controllerActionDescriptorType, "ActionDescriptor");
                    if (actionDescriptor != null)
                    {
                        var methodInfo = Helper.GetProperty(actionDescriptor, "MethodInfo") as MethodInfo;
                        if (methodInfo != null)
                        {
                            var returnType = methodInfo.ReturnType;
                            // This is a substring test on the full name, so Task<IActionResult>
                            // contains "ActionResult" and counts as MVC, while Task<string>
                            // becomes WebAPI.
                            if (returnType.FullName.Contains("ActionResult"))
                            {
                                controllerType = "MVC";
                            }
                            else
                            {
                                controllerType = "WebAPI";
                            }
                            //since this is a async task, the computation will be executed only once
                            Helper.AsyncCache.Add("ControllerType", controllerType);

                            if (isDebugEnabled)
                            {
                                logger.debug(module, "ASP netcore MVC Controller type: " + controllerType + " for " + returnType.FullName);
                            }
                        }
                    }
                    else
                    {
                        controllerType = "MVC";
                        //since this is a async task, the computation will be executed only once
                        Helper.AsyncCache.Add("ControllerType", controllerType);

                        if (isDebugEnabled)
                        {
                            logger.debug(module, "ASP dotnet Framework MVC Controller type: " + controllerType );
                        }
                    }
                }
            }
            builder.Replace(ControllerType, controllerType);

        }

        /// <summary>
        /// Starts from the invocation object's short type name. If the called method carries
        /// AsyncStateMachineAttribute with a Type argument, the text after the last '.' of that
        /// type's full name is used instead. For example,
        /// "Shop.Controllers.HomeController+&lt;Index&gt;d__3" becomes
        /// "HomeController+&lt;Index&gt;d__3". Without an invocation object the token becomes an
        /// empty string.
        /// </summary>
        private void ProcessStateMachineName(InvocationData data, StringBuilder builder)
        {
            string stateMachineName = string.Empty;
            object invocationObj = data.getInvocationObject() as object;
            if(invocationObj != null)
            {
                stateMachineName = invocationObj.GetType().Name;

                MethodBase m = data.getCalledMethod();
                var asyncStateMachineAttributeType = Type.GetType("System.Runtime.CompilerServices.AsyncStateMachineAttribute");

                foreach (var attrData in CustomAttributeData.GetCustomAttributes(m))
                {
                    // AttributeType and ConstructorArguments are read through reflection on the
                    // CustomAttributeData instance rather than through direct property access.
                    var attrType = attrData.GetType().GetProperty("AttributeType").GetValue(attrData, null) as Type;
                    if (attrType != null && attrType == asyncStateMachineAttributeType)
                    {
                        var constructorArguments = attrData.GetType().GetProperty("ConstructorArguments").GetValue(attrData, null) as System.Collections.Generic.IList<CustomAttributeTypedArgument>;
                        if (constructorArguments.Count > 0)
                        {
                            var argData = constructorArguments[0].Value as Type;
                            if (argData != null)
                            {
                                stateMachineName = argData.FullName;
                                stateMachineName = stateMachineName.Substring(stateMachineName.LastIndexOf('.') + 1);
                                // Only the first matching attribute with a Type argument is used.
                                break;
                            }
                        }
                    }
                }
            }
            builder.Replace(StateMachineName, stateMachineName);
        }

        /// <summary>
        /// A non-empty "introscope.agent.application.name" property takes priority and skips the
        /// path lookup. Otherwise the loader's default name is used, replaced by a name derived
        /// from the last folder of the physical application path when that path is known. Both
        /// routes store the name under "Application Name" and register this object as the parameter
        /// callback.
        /// </summary>
        private void ProcessApplicationName(InvocationData data, StringBuilder builder)
        {
            var appNameFromArtifact = fAgent.IAgent_getIndexedProperties().getProperty("introscope.agent.application.name");
            if (appNameFromArtifact != null && appNameFromArtifact.Length>0)
            {
                builder.Replace(ApplicationNamePlaceHolder, appNameFromArtifact);
                data.setParameterCallback(this);
                data.put("Application Name", appNameFromArtifact);
                return;
            }

            var physicalPath = Helper.GetPhysicalApplicationPath(data, logger, module, isDebugEnabled);
            //appname should be tagged against the RED metrics/Error Events.
            data.setParameterCallback(this);
            var appName = trace.asp.AspApplicationNameLoader.GetProperApplicationName(null);

            if (physicalPath == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessApplicationName physicalPath is NULL");
                }
            }
            else
            {
                try
                {
                    //do not change to GetFileName because there could be a weird exception, ?% etc.
                    var path = physicalPath.ExtractLastFolderNameFromPath();
                    appName = trace.asp.AspApplicationNameLoader.GetProperApplicationName(path);
                }
                catch (Exception ex)
                {
                    logger.error(module, string.Format("Error getting directory name from path: {0}", physicalPath));
                    logger.error(ex);
                }
            }
            builder.Replace(ApplicationNamePlaceHolder, appName);
            data.put("Application Name", appName);
        }

        private void ProcessHostname(InvocationData data, StringBuilder builder)
        {
            Uri uri = Helper.GetUrl(data, logger, module, isDebugEnabled);
            if (uri == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessHostname uri/url is NULL");
                }
                builder.Replace(HostNamePlaceHolder, UnknownPlaceHolder);
            }
            else if (string.IsNullOrEmpty(uri.Host))
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessHostname uri/url host is NULL or empty");
                }
                builder.Replace(HostNamePlaceHolder, UnknownPlaceHolder);
            }
            else
            {
                builder.Replace(HostNamePlaceHolder, uri.Host);
            }
        }

        /// <summary>
        /// Passes the request URL through the shared URL grouping and puts the result in place of
        /// the token. The query string, without its leading '?', goes in as the "URL Query"
        /// parameter; for example, "?id=5&amp;x=1" is passed as "id=5&amp;x=1". An empty query adds
        /// no entry.
        /// </summary>
        private void ProcessUrl(InvocationData data, StringBuilder builder)
        {
            Uri uri = Helper.GetUrl(data, logger, module, isDebugEnabled);
            if (uri == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessUrl uri/url is NULL");
                }
                builder.Replace(UrlPlaceHolder, UnknownPlaceHolder);
                return;
            }

            var urlParams = new HashMapGlue();
            string queryStr = uri.Query;
            if (queryStr.Length > 1)
            {
                queryStr = queryStr.Substring(1);
            }
            if (!queryStr.Equals(""))
            {
                urlParams.put("URL Query", queryStr);
            }

            // The final argument passed to the grouping call is false.
            string normalizedUrl = urlGrouping.GetNormalizedURL(uri.Scheme, uri.Host, uri.Port, uri.LocalPath, urlParams, false);

            // Tweak the formatter to correctly set the API URL in case of ApiControllers
            var invocationObj = data.getInvocationObject() as object;
            if (invocationObj != null)
            {
                // Only the direct base type is compared, so controllers deriving from
                // ApiController through an intermediate class still get the grouped URL.
                var invocationBaseType = invocationObj.GetType().BaseType.Name;
                if (invocationBaseType != null && invocationBaseType.Equals("ApiController"))
                {
                    // For ApiController subclasses, the raw path replaces the grouped URL.
                    normalizedUrl = uri.LocalPath;
                }
            }

            if (string.IsNullOrEmpty(normalizedUrl))
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessUrl normalisedUrl is NULL or empty");
                }
                builder.Replace(UrlPlaceHolder, UnknownPlaceHolder);
            }
            else
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessUrl originalUrl:   " + uri);
                    logger.debug(module, "ProcessUrl normalisedUrl: " + normalizedUrl);
                }
                builder.Replace(UrlPlaceHolder, normalizedUrl);
            }
        }

        /// <summary>
        /// Reads one route value by key. When the key is missing and it names the action,
        /// Helper.GetActionName is tried before falling back to "Unknown". A null route-data result
        /// also gives "Unknown".
        /// </summary>
        private void ProcessRouteData(InvocationData data, StringBuilder builder, String placeHolder, String keyName)
        {
            var routeData = Helper.GetRouteData(data, logger, module, isDebugEnabled);
            if (routeData == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessRouteData routeData is NULL");
                }
                builder.Replace(placeHolder, UnknownPlaceHolder);
            }
            else if (!routeData.ContainsKey(keyName))
            {
                // If the action is not present in the routeData, try to figure it out anyway
                if (keyName.Contains("action"))
                {
                    var defaultType = Helper.GetActionName(data, logger, module, isDebugEnabled);
                    if (defaultType != null)
                    {
                        builder.Replace(placeHolder, defaultType);
                        return;
                    }

                }

                if (isDebugEnabled)
                {
                    // The message lists every route-data entry so you can see which keys were
                    // available.
                    String msg = String.Format(@"ProcessRouteData ""{0}"" is not present, routeData keys {1}", keyName, string.Join(", ", routeData.ToArray()));
                    logger.debug(module, msg);
                }
                builder.Replace(placeHolder, UnknownPlaceHolder);
            }
            else
            {
                builder.Replace(placeHolder, routeData[keyName].ToString());
            }
        }

        /// <summary>
        /// Works like ProcessRouteData but reads route data tokens and has no fallback lookup, so a
        /// missing key always gives "Unknown".
        /// </summary>
        private void ProcessRouteDataTokens(InvocationData data, StringBuilder builder, String placeHolder, String keyName)
        {
            var routeDataTokens = Helper.GetRouteDataTokens(data, logger, module, isDebugEnabled, false);
            if (routeDataTokens == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessRouteDataTokens routeDataTokens is NULL");
                }
                builder.Replace(placeHolder, UnknownPlaceHolder);
            }
            else if (!routeDataTokens.ContainsKey(keyName))
            {
                if (isDebugEnabled)
                {
                    String msg = String.Format(@"ProcessRouteDataTokens ""{0}"" is not present, routeDataTokens keys {1}", keyName, string.Join(", ", routeDataTokens.ToArray()));
                    logger.debug(module, msg);
                }
                builder.Replace(placeHolder, UnknownPlaceHolder);
            }
            else
            {
                builder.Replace(placeHolder, routeDataTokens[keyName].ToString());
            }
        }
        /// <summary>
        /// Called back through the registration made in ProcessApplicationName; a null or empty
        /// stored name adds nothing to the parameters.
        /// </summary>
        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            var applicationName = data.get_Renamed("Application Name") as string;
            if (string.IsNullOrEmpty(applicationName) == false)
            {
                parameters.put("Application Name", applicationName);
            }
        }
    }
}
