/*
 * Fills a metric name template for controller calls with the controller type, application name,
 * host, URL, area, controller, action and async state machine name. Each part is handled by its
 * own method, which runs only when the template contains that placeholder. Missing values mostly
 * become "Unknown", while a missing controller type or state machine name removes its placeholder.
 * ProcessApplicationName caches the name on the invocation data and registers this instance as the
 * parameter callback. addParameters later copies that name into the trace's parameters. URL
 * normalisation uses one URLGrouping instance shared by all instances, created under a lock by the
 * first constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.trace;
using System.Web;
using com.melsabex.introscope.agent.trace.asp;
using com.melsabex.introscope.agent.urlgroup;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.MVC
{
    public sealed class ControllerNameFormatter : INameFormatter, IInvocationDataParameterCallback
    {
        private const string AspNetCoreRouteAttributeType = "Microsoft.AspNetCore.Mvc.RouteAttribute";
        private static readonly string ApplicationNamePlaceHolder = "{applicationname}";
        private static readonly string HostNamePlaceHolder = "{hostname}";
        private static readonly string UrlPlaceHolder = "{url}";
        private static readonly string AreaName = "{areaname}";
        private static readonly string ControllerType = "{controllertype}";
        private static readonly string ControllerName = "{controllername}";
        private static readonly string ActionName = "{actionname}";
        private static readonly string StateMachineName = "{statemachinename}";
        private static readonly string UnknownPlaceHolder = "Unknown";
        private static readonly com.melsabex.util.feedback.Module module = new com.melsabex.util.feedback.Module("ControllerNameFormatter");
        /// <summary>
        /// Kept only so ProcessApplicationName can read the agent's indexed properties.
        /// </summary>
        IAgent fAgent;
        private readonly IModuleFeedbackChannel logger;
        /// <summary>
        /// Set inside the lock once URLGrouping.GetInstance succeeds. An exception from GetInstance
        /// leaves it false and propagates out of the constructor.
        /// </summary>
        private static bool urlGroupingInitialized = false;
        private static volatile URLGrouping urlGrouping;
        /// <summary>
        /// Set at the start of each format call and read by the Process methods it calls.
        /// </summary>
        private bool isDebugEnabled;
        public ControllerNameFormatter(com.melsabex.introscope.agent.IAgent agent)
        {
            fAgent = agent;
            logger = agent.IAgent_getModuleFeedback();
            lock(this.GetType())
            {
                if (!urlGroupingInitialized)
                {
                    urlGrouping = URLGrouping.GetInstance(agent);
                    urlGroupingInitialized = true;
                }
            }
        }

        public string INameFormatter_format(string name, InvocationData data)
        {
            if (name == null)
                return null;
            
            isDebugEnabled = logger.isDebugEnabled(module);

            StringBuilder builder = Helper.GetCachedStringBuilder(data, name);

            // Each test checks the original template, so a placeholder is processed only if the
            // caller's name contains it.
            if (name.IndexOf(ControllerType, 0) >= 0)
            {
                ProcessControllerType(data, builder);
            }
            if (name.IndexOf(ApplicationNamePlaceHolder, 0) >= 0)
            {
                ProcessApplicationName(data, builder);
            }
            if (name.IndexOf(HostNamePlaceHolder, 0) >= 0)
            {
                ProcessHostname(data, builder);
            }
            if (name.IndexOf(UrlPlaceHolder, 0) >= 0)
            {
                ProcessUrl(data, builder);
            }
            if (name.IndexOf(AreaName, 0) >= 0)
            {                
                // The area comes from the route data tokens, while controller and action are read
                // from the route values.
                ProcessRouteDataTokens(data, builder, AreaName, "area");
            }
            if (name.IndexOf(ControllerName, 0) >= 0)
            {             
               ProcessRouteData(data, builder, ControllerName, "controller");
            }
            if (name.IndexOf(ActionName, 0) >= 0)
            {
                ProcessRouteData(data, builder, ActionName, "action");
            }
            if (name.IndexOf(StateMachineName, 0) >= 0)
            {
                ProcessStateMachineName(data, builder);
            }

            // Runs after every substitution, so characters from route values, host or URL are
            // cleaned too.
            foreach (char illegalChar in KMetricNameConstants.kIllegalResourceChars)
            {
                builder.Replace(illegalChar, '_');
            }

            return builder.ToString();
        }

        private void ProcessControllerType(InvocationData data, StringBuilder builder)
        {
            string controllerType = null;
            // Without a controller context, the null controllerType replaces the placeholder with
            // nothing, so "{controllertype}" is removed.
            object controllerContext = Helper.GetControllerContext(data);
            if (controllerContext == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ControllerContext is NULL");
                }
                builder.Replace(ControllerType, controllerType);
                return;
            }
            
            // Type.GetType returns null when this assembly-qualified type cannot be found. That
            // happens, for example, on a runtime without the ASP.NET Core MVC assembly.
            Type controllerActionDescriptorType =
                    Type.GetType(
                            "Microsoft.AspNetCore.Mvc.Controllers.ControllerActionDescriptor,Microsoft.AspNetCore.Mvc.Core");

            object actionDescriptorObject =
                ReflectionUtil.GetPropertyOfType(controllerContext, controllerActionDescriptorType,
                    "ActionDescriptor");

            // A found ActionDescriptor means ASP.NET Core; otherwise the call is treated as
            // ASP.NET Framework MVC.
            if (actionDescriptorObject != null)
            {
                var methodInfoObject =
                    Helper.GetProperty(actionDescriptorObject, "MethodInfo") as MethodInfo;

                // When the descriptor has no MethodInfo, controllerType stays null and the
                // placeholder is removed.
                if (methodInfoObject != null)
                {
                    var returnObjectType = methodInfoObject.ReturnType;
                    // Generic full names include their type arguments, so a return type of
                    // IActionResult or Task<IActionResult> gives "MVC", while string gives
                    // "WebAPI".
                    if (returnObjectType.FullName.Contains("ActionResult"))
                        controllerType = "MVC";
                    else
                    {
                        controllerType = "WebAPI";
                    }

                    if (isDebugEnabled)
                    {
                        logger.debug(module, "ASP netcore MVC Controller type: " + controllerType + " for " +
                                             returnObjectType.FullName);
                    }
                }
            }
            else
            {
                controllerType = "MVC";               
                if (isDebugEnabled)
                {
                    logger.debug(module, "ASP dotnet Framework MVC Controller type: " + controllerType);
                }
            }
            
            builder.Replace(ControllerType, controllerType);
        }

        private void ProcessStateMachineName(InvocationData data, StringBuilder builder)
        {
            // Stays empty when there is no invocation object, which removes the placeholder.
            string name = string.Empty;
            var invocationObject = data.getInvocationObject();
            if (invocationObject != null)
            {
                // The invocation object's type name is the fallback when no AsyncStateMachine
                // attribute is found.
                name = invocationObject.GetType().Name;
                
                var method = data.getCalledMethod();
                var asyncStateMachineAttributeType = Type.GetType("System.Runtime.CompilerServices.AsyncStateMachineAttribute");
                // Reading CustomAttributeData lists the attributes without creating attribute
                // instances.
                var customAttributeDataList = CustomAttributeData.GetCustomAttributes(method);
                foreach (var customAttributeData in customAttributeDataList)
                {
                    // AttributeType and ConstructorArguments are read through reflection on the
                    // CustomAttributeData object's own type.
                    var attributeType = customAttributeData.GetType().GetProperty("AttributeType").GetValue(customAttributeData, null) as Type;
                    if (attributeType != null && attributeType == asyncStateMachineAttributeType)
                    {
                       var ctorArgs =  customAttributeData.GetType().GetProperty("ConstructorArguments").GetValue(customAttributeData, null) as  IList<CustomAttributeTypedArgument>;
                        if (ctorArgs.Count > 0)
                        {
                            // The first constructor argument of AsyncStateMachineAttribute is the
                            // generated state machine type.
                            var origAsyncMethodType = ctorArgs[0].Value as Type;
                            if (origAsyncMethodType != null)
                            {
                                name = origAsyncMethodType.FullName;
                                // Only the text after the last '.' is kept. Nested types use '+',
                                // so "Ns.HomeController+<Index>d__0" gives
                                // "HomeController+<Index>d__0".
                                name = name.Substring(name.LastIndexOf('.') + 1);
                                break;
                            }
                        }
                    }
                }
            }

            builder.Replace(StateMachineName, name);
        }
        private void ProcessApplicationName(InvocationData data, StringBuilder builder)
        {
            // A configured application name takes precedence, and the physical path is then not
            // consulted at all.
            String applicationName = fAgent.IAgent_getIndexedProperties().getProperty("introscope.agent.application.name");
            if(applicationName != null && applicationName.Length > 0)
            {
                builder.Replace(ApplicationNamePlaceHolder, applicationName);
                // The name is cached for IInvocationDataParameterCallback_addParameters, the same
                // as on the path-based route below.
                data.setParameterCallback(this);
                data.put("Application Name", applicationName);
                return;
            }
            
                        
            string physicalApplicationPath = Helper.GetPhysicalApplicationPath(data, logger, module, isDebugEnabled);
            data.setParameterCallback(this);            
            // Computed before the path is examined so it can be used both when the path is null
            // and when extracting the folder name throws.
            string properApplicationName = AspApplicationNameLoader.GetProperApplicationName(null);
            if (physicalApplicationPath == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessApplicationName physicalPath is NULL");
                }
                builder.Replace(ApplicationNamePlaceHolder, properApplicationName);
            }
            else
            {
                try
                {
                    string directoryName = physicalApplicationPath.ExtractLastFolderNameFromPath();
                    // The last folder of the physical application path is used as the basis for
                    // the name.
                    properApplicationName = AspApplicationNameLoader.GetProperApplicationName(directoryName);
                    builder.Replace(ApplicationNamePlaceHolder, properApplicationName);
                }
                catch (Exception ex)
                {
                    logger.error(module, string.Format("Error getting directory name from path: {0}", physicalApplicationPath));
                    logger.error(ex);
                    builder.Replace(ApplicationNamePlaceHolder, properApplicationName);
                }
            } 
            // Cache application name on invocation data so it can be added back to TraceCache during IInvocationDataParameterCallback_addParameters
            data.put("Application Name", properApplicationName);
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
                return;
            }

            // A URI without a host falls back to "Unknown" just as a missing URI does.
            if (string.IsNullOrEmpty(uri.Host))
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessHostname uri/url host is NULL or empty");
                }
                builder.Replace(HostNamePlaceHolder, UnknownPlaceHolder);
                return;
            }
                
            builder.Replace(HostNamePlaceHolder, uri.Host);
        }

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
            
            HashMapGlue optionalHashMapGlue = new HashMapGlue();
            // The leading '?' is stripped when the query is longer than one character. A non-empty
            // result is passed to URL grouping as "URL Query".
            string urlQuery = uri.Query;
            if (urlQuery.Length > 1)
            {
                urlQuery = urlQuery.Substring(1);
            }
            if (!urlQuery.Equals(""))
            {
                optionalHashMapGlue.put("URL Query", urlQuery);
            }
            
            String normalisedUrl = urlGrouping.GetNormalizedURL(uri.Scheme, uri.Host, uri.Port, uri.LocalPath, optionalHashMapGlue);
            object objectObject = data.getInvocationObject();
            if (objectObject != null)
            {
                // Only the direct base type is checked. A controller deriving straight from
                // ApiController bypasses grouping and uses its raw LocalPath.
                string typeName = objectObject.GetType().BaseType.Name;
                if (typeName != null && typeName.Equals("ApiController"))
                {
                    normalisedUrl = uri.LocalPath;
                }
            }
            
            if (string.IsNullOrEmpty(normalisedUrl))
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
                    logger.debug(module, "ProcessUrl normalisedUrl: " + normalisedUrl);
                }
                builder.Replace(UrlPlaceHolder, normalisedUrl);
            }
        }
        
        private void ProcessRouteData(InvocationData data, StringBuilder builder, string placeHolder, string keyName)
        {
            IDictionary<string, object> routeData = Helper.GetRouteData(data, logger, module, isDebugEnabled);
            if (routeData == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessRouteData routeData is NULL");
                }
                builder.Replace(placeHolder, UnknownPlaceHolder);
                return;
            }

            if (!routeData.ContainsKey(keyName))
            {
                // The action name may be missing from the route values, so Helper.GetActionName is
                // tried before falling back to "Unknown". Controller has no such fallback.
                if (keyName.Contains("action"))
                {
                    var actionName = Helper.GetActionName(data, logger, module, isDebugEnabled);

                    if (actionName != null)
                    {
                        builder.Replace(placeHolder, actionName);
                        return;
                    }
                }

                if (isDebugEnabled)
                {
                    // The debug message lists the keys that are present, to show why the lookup
                    // failed.
                    string message = string.Format("ProcessRouteData \"{0}\" is not present, routeData keys {1}", keyName, StringExtensions.Join(", ", routeData));
                    logger.debug(module, message);
                }
                builder.Replace(placeHolder, UnknownPlaceHolder);
                return;
            }
            
            // The route value is converted with ToString, so a non-string value is inserted as its
            // text form.
            builder.Replace(placeHolder, routeData[keyName].ToString());
        }

        private void ProcessRouteDataTokens(InvocationData data, StringBuilder builder, string placeHolder, string keyName)
        {
            var routeDataTokens = Helper.GetRouteDataTokens(data, logger, module, isDebugEnabled, false);
            if (routeDataTokens == null)
            {
                if (isDebugEnabled)
                {
                    logger.debug(module, "ProcessRouteDataTokens routeDataTokens is NULL");
                }
                builder.Replace(placeHolder, UnknownPlaceHolder);
                return;
            }

            if (!routeDataTokens.ContainsKey(keyName))
            {
                if (isDebugEnabled)
                {
                    string message = string.Format("ProcessRouteDataTokens \"{0}\" is not present, routeDataTokens keys {1}", keyName, StringExtensions.Join(", ", routeDataTokens));
                    logger.debug(module, message);
                }
                builder.Replace(placeHolder, UnknownPlaceHolder);
                return;
            }
            
            
            builder.Replace(placeHolder, routeDataTokens[keyName].ToString());
        }
        
        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            // Reads the name cached by ProcessApplicationName. Nothing is added when it was not
            // cached or is empty.
            string applicationName = data.get_Renamed("Application Name") as string;
            if (!string.IsNullOrEmpty(applicationName))
            {
                parameters.put("Application Name", applicationName);
            }
        }
    }
}
