/*
 * Traces ASP.NET page requests. On start it builds a component name from the request's application
 * path and a URL normalized by the shared URLGrouping, then hands that name to the frontend
 * tracing base. On finish it reads the same name back from the invocation data by tracer index. It
 * also registers itself as the parameter callback, so when trace parameters are gathered an
 * AspParameterLoader fills the map from the request and a normalized URL is added. Configuration
 * properties set which headers, request parameters, request attributes and session attributes the
 * loader reads, and where it gets the user ID; the first instance constructed registers them once,
 * together with the URL grouping. Static settings and error counters are shared by all instances.
 */
using System;
using System.Web;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.properties.hot;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.urlgroup;
using Helper = com.melsabex.introscope.agent.common.util.Helper;

namespace com.melsabex.introscope.agent.trace.asp
{
    public class PageInfoTracer : FrontendTracer, ITracer, IInvocationDataParameterCallback
    {
        /// <summary>
        /// Computed from the probe's parameters with kInstance as the fallback level.
        /// </summary>
        private ReentrancyLevel fReentrancyLevel;
        private IAgent fAgent;
        /// <summary>
        /// Decides whether this tracer names components and starts frontend traces; the constructor
        /// sets it from the blame type property.
        /// </summary>
        private bool fDoAppNaming = false;

        /// <summary>
        /// Constant true, so the parameter map dump and the query log in getComponentName are
        /// always written at debug level.
        /// </summary>
        private static readonly bool kLogHttpProperties = true;

        private static Module sModule = new Module("PageInfoTracer");
        private static String kURLGroupPrefix = "introscope.agent.urlgroup";
        private static String kURLGroupKeysKey = "introscope.agent.urlgroup.keys";
        private static String kURLGroupKeyPrefix = "introscope.agent.urlgroup.group.";
        private static String kURLGroupPathPrefixSuffix = ".pathprefix";
        private static String kURLGroupFormatSuffix = ".format";
        private static String kWebAppPathSeparator = "/";
        private static String kQueryMarker = "?";

        //URLGrouping declarations

        private static volatile bool sUrlGroupsInitialized = false;
        private static volatile int sUrlGroupCount = 0;
        private static URLGroupRuleContainer sRuleContainer = null;
        /// <summary>
        /// Counts consecutive failures in getComponentName and is reset to zero on each success; it
        /// is shared by all instances.
        /// </summary>
        private static int sCompNameErrorCount = 0;
        /// <summary>
        /// After this many consecutive failures (100), getComponentName stops trying and uses
        /// formatParameterizedName from then on.
        /// </summary>
        private static int sCompNameConsecutiveErrorThreshold = 100;
        private static bool sHaveGivenUpGettingCompName = false;

        /// <summary>
        /// Every constructor overwrites these two from agent properties, and addParameters passes
        /// them to each new loader; by default optional properties are off and HTTP property access
        /// is disabled.
        /// </summary>
        private static bool sGetOptionalHttpProperties = false;
        private static bool sDisableHttpProperties = false;
        
        private static readonly String kGetOptionalProperties = "introscope.agent.asp.optionalProperties";
        private static readonly String kDisableHttpParamAccess = "introscope.agent.asp.disableHttpProperties";
        /// <summary>
        /// The loaders created in addParameters and the static AspParameterLoader setters called by
        /// the nested property classes receive this same context string.
        /// </summary>
        private static readonly String kPageInfoTracerLoaderContext = "PageInfoTracerContext";

        /// <summary>
        /// Component names take the form &lt;apps category&gt;|&lt;formatted application
        /// path&gt;|URLs|&lt;normalized URL&gt;.
        /// </summary>
        private static readonly String kAppsMetricGroupPrefix = KMetricNameConstants.kAppsCategory + "|";
        private static readonly String kURLsNodeString = "|URLs|";

        private static int sNormalizationErrorCount=0;
        private static int sConsecutiveErrorThreshold = 100;
        private static bool sHaveGivenUpGettingComponents=false;

        public static readonly String kUrlUserInfoGetValue = "HttpContext.Request.Uri.UserInfo";
        public static readonly String kUserIdentityGetValue = "HttpContext.User.Identity.Name";
        public static readonly String kHttpRequestGetHeaderValue = "HttpRequest.Headers.Get";
        public static readonly String kHttpSessionGetAttributeValue = "HttpContext.Session.Contents";
        public static readonly String kDefaultCharacterEncoding = "ISO-8859-1";

        private IndexedProperties fProps = null;

        //Normalization
        private static volatile URLGrouping urlGrouping;

        private static IConfigurationListener sUrlConfigListener = null;


        /// <summary>
        /// Reads the HTTP property switches and the blame type, then, under a lock on the runtime
        /// type, creates the shared URLGrouping and registers the loader properties once for all
        /// instances.
        /// </summary>
        public PageInfoTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) :
            base(agent, parameters, probe, sampleTracedObject)
        {

            fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kInstance);

            fAgent = agent;

            fProps = fAgent.IAgent_getIndexedProperties();
            // Defaults to true, so the loader is told to disable HTTP property access unless the
            // property says otherwise.
            sDisableHttpProperties = fAgent.IAgent_getIndexedProperties().getBooleanProperty(kDisableHttpParamAccess, true);
            sGetOptionalHttpProperties = fAgent.IAgent_getIndexedProperties().getBooleanProperty(kGetOptionalProperties, false);

            fDoAppNaming = true;

            try
            {
                String blameType = fAgent.IAgent_getIndexedProperties().getProperty("introscope.agent.blame.type");
                // Naming stays on when the blame type is unset; when it is set, only the exact
                // value "boundary" keeps it on, and any failure while reading it turns naming off.
                if (blameType != null)
                {
                    fDoAppNaming = blameType.Equals("boundary");
                }
            }
            catch (Exception ex)
            {
                getModuleFeedback().debug(ex);
                fDoAppNaming = false;
            }

            //need to do this before any operation on old URLGrouping
            //to avoid timing issues.
            lock (this.GetType())
            {
                // The flag and the registration are both inside the lock, so a second constructor
                // waiting on it sees the flag and skips creating the grouping and registering
                // properties again.
                if (!sUrlGroupsInitialized)
                {
                    /* Init Old URL Grouping */
                    urlGrouping = URLGrouping.GetInstance(agent);

                    sUrlGroupsInitialized = true;
                    PageInfoTracer.initializeParameterLoader(agent);
                }
            }

        }

        override public void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            object invo = data.getInvocationObject();
            // A null invocation object, or one whose full type name is in the skip set, marks the
            // trace as skipped; finishTrace checks that mark and returns at once.
            if (invo == null || getClassesToSkip().contains(invo.GetType().FullName))
            {
                this.setSkippedClass();
                return;
            }
            // Set before naming starts; it is cleared in finish whether or not naming is on.
            getComponentTracer().setInURLTracingContext();

            //Set the callback to add servlet-specific data
            data.setParameterCallback(this);

            if (fDoAppNaming)
            {
                // The name is stored at this tracer's index so finishTrace can pass the same name
                // to doFinishFrontendTrace.
                String componentName = this.getComponentName(data);
                data.setComponentNameAt(componentName, tracerIndex);
                base.doStartFrontendTrace(tracerIndex, data, componentName);
            }
        }

        override public void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            if (this.isSkippedClass())
            {
                return;
            }

            long finishTime = SystemGlue.currentTimeMillis();

            if (fDoAppNaming)
            {
                // Errors from finishing the frontend trace are only logged at verbose level, and
                // finally still clears the URL tracing context.
                try
                {
                    String appname = data.getComponentNameAt(tracerIndex);
                    base.doFinishFrontendTrace(tracerIndex, data, appname);
                }
                catch (Exception ex)
                {
                    fAgent.IAgent_getModuleFeedback().verbose(ex);
                }
                finally
                {
                    getComponentTracer().clearInURLTracingContext();
                }
            }
            else
            {
                getComponentTracer().clearInURLTracingContext();
            }
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kNone;
        }

        //IInvocationDataParameterCallback method
        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters_)
        {
            // The cast expects a HashMapGlue; the loader is given the original reference, so the
            // entries it adds land in the same map that is dumped below.
            HashMapGlue parameters = (HashMapGlue)parameters_;
            com.melsabex.util.feedback.IModuleFeedbackChannel feedback = fAgent.IAgent_getModuleFeedback();

            // Parameters are loaded only when invocation arguments exist; otherwise only the dump
            // runs.
            if (data.hasInvocationParametersAvailable() && data.getInvocationParameterCount() > 0)
            {

                AspParameterLoader loader;
                loader = new AspParameterLoader(feedback, kPageInfoTracerLoaderContext, parameters_);

                loader.setDisableHttpParams(sDisableHttpProperties);
                loader.setLoadOptionalParams(sGetOptionalHttpProperties);
                // Any exception from the loader, from resolving the HttpContext or from URL
                // normalization is swallowed, and entries already put into the map stay there.
                try
                {
                    loader.execute(data);
                    HttpContext context = Helper.GetHttpContext(data.getInvocationParameterAsObject(0));
                    HttpRequest request = context.Request;
                    HttpServerUtility server = context.Server;
                    // The normalized URL is added only when both the request and the server
                    // utility are present.
                    if (server != null && request != null)
                    {
                        addNormalizedURL(context, request, server, parameters);
                    }
                }
                catch (Exception)
                {
                }
            }

            if (PageInfoTracer.kLogHttpProperties)
            {
                feedback.debug("[PageInfoTracer::addParameters] Dumping map content");
                IteratorGlue iter = parameters.entrySet().iterator();
                while (iter.hasNext())
                {
                    MapEntryGlue entry = (MapEntryGlue)iter.next();
                    // Each entry is logged as key=value; a null key or value prints as empty text
                    // because of the null-conditional ToString.
                    feedback.debug(entry.getKey()?.ToString() + "=" + entry.getValue()?.ToString());
                }
            }
        }

        //Add in the normalized URL value, based on configured URL Groups
        private void addNormalizedURL(HttpContext context, HttpRequest request, HttpServerUtility server, HashMapGlue parameters)
        {
            // Uses the request path, the scheme and port from Request.Url, and the server's
            // machine name rather than the Host header; the whole gathered parameter map is passed
            // to the grouping.
            String path = request.Path;
            Uri requestUri = request.Url;
            String scheme = requestUri.Scheme;
            String serverName = server.MachineName;
            int portNumber = requestUri.Port;
            
            String normalizedURL = urlGrouping.GetNormalizedURL(scheme, serverName, portNumber, path, parameters, false);
            if (normalizedURL != null)
            {
                // A null result leaves the map without a "Normalized URL" entry.
                parameters.put("Normalized URL", normalizedURL);
            }
        }

        /// <summary>
        /// Builds the name from the request. It falls back to formatParameterizedName when naming
        /// is off or has been given up, when there is no first argument, HttpContext or request, or
        /// when formatting throws.
        /// </summary>
        protected internal override String getComponentName(InvocationData data)
        {
            String componentName = null;

            if (fDoAppNaming && !sHaveGivenUpGettingCompName)
            {
                if (data.getInvocationParameterCount() > 0)
                {
                    HttpContext context = Helper.GetHttpContext(data.getInvocationParameterAsObject(0));

                    if (context != null)
                    {
                        HttpRequest request = context.Request;
                        if (request != null)
                        {
                            try
                            {
                                String path = request.Path;
                                Uri requestUri = request.Url;
                                String scheme = requestUri.Scheme;
                                HttpServerUtility server = context.Server;
                                String serverName = server.MachineName;
                                int portNumber = requestUri.Port;

                                HashMapGlue parameters = new HashMapGlue();
                                if (parameters.getValue("URL Query") == null)
                                {
                                    // Uri.Query includes the leading "?", so "?id=7" is stored as
                                    // "id=7"; a URL without a query gives "", which is not stored.
                                    String queryParam = requestUri.Query;
                                    if (PageInfoTracer.kLogHttpProperties)
                                    {
                                        fAgent.IAgent_getModuleFeedback().debug("[PageInfoTracer::] query from URL->" + queryParam);
                                    }
                                    if (queryParam != null)
                                    {
                                        if (queryParam.Length > 1)
                                        {
                                            queryParam = queryParam.Substring(1);
                                        }
                                        if (!queryParam.Equals(""))
                                        {
                                            parameters.put("URL Query", queryParam);
                                        }
                                    }
                                }

                                // The map passed here holds at most the "URL Query" entry, unlike
                                // the loader's full map used in addNormalizedURL.
                                String normalizedURL = urlGrouping.GetNormalizedURL(scheme, serverName, portNumber, path, parameters, false);
                                String applicationName = request.ApplicationPath;

                                // For example, an application path and a normalized URL give
                                // "<apps category>|<formatted path>|URLs|<normalized URL>".
                                applicationName = AspApplicationNameLoader.formatApplicationName(applicationName);
                                componentName = kAppsMetricGroupPrefix + applicationName + kURLsNodeString + normalizedURL;
                                // A success resets the streak, so only consecutive failures count
                                // toward giving up.
                                sCompNameErrorCount = 0;
                            }
                            catch (Exception ex)
                            {
                                // Logging is guarded separately so that a failing feedback channel
                                // cannot stop the failure from being counted.
                                try
                                {
                                        getModuleFeedback().error("An error occurred while formatting asp metrics: " + ex);
                                        getModuleFeedback().verbose(ex);
                                }
                                catch (Exception ) { /* Ignore */ }

                                sCompNameErrorCount = sCompNameErrorCount + 1;
                                // Once the count reaches the threshold the flag stays set, and
                                // every later call goes straight to the fallback name.
                                if (sCompNameErrorCount >= sCompNameConsecutiveErrorThreshold)
                                {
                                    sHaveGivenUpGettingCompName = true;
                                }
                            }
                        }
                    }
                }
            }

            if (componentName == null)
            {
                componentName = formatParameterizedName(data);
            }

            return componentName;
        }

        /// <summary>
        /// Registers four string-set properties, each feeding one list to AspParameterLoader, plus
        /// one property set that pairs the user-ID method with the user-ID key.
        /// </summary>
        public static void initializeParameterLoader(IAgent agent)
        {
            IModuleFeedbackChannel feedback = agent.IAgent_getModuleFeedback();
            IStringLocalizer localizer = agent.IAgent_getStringLocalizer();
            ConfigurationManager cm = agent.IAgent_getConfigurationManager();

            cm.add(new PageInfoTracerProperty("introscope.agent.transactiontracer.parameter.httprequest.headers",
                                                feedback, sModule, localizer));
            cm.add(new PageInfoTracerProperty("introscope.agent.transactiontracer.parameter.httprequest.parameters",
                                                feedback, sModule, localizer));
            cm.add(new PageInfoTracerProperty("introscope.agent.transactiontracer.parameter.httprequest.attributes",
                                                feedback, sModule, localizer));
            cm.add(new PageInfoTracerProperty("introscope.agent.transactiontracer.parameter.httpsession.attributes",
                                                feedback, sModule, localizer));

            // The two user-ID properties are grouped in a set so that
            // PageInfoUserIdPropertySet.set_Renamed passes the method and the key to the loader
            // together.
            PageInfoUserIdPropertySet uidPropertySet = new PageInfoUserIdPropertySet(feedback);

            uidPropertySet.add(new ConfigurationProperty("introscope.agent.transactiontracer.userid.method", null, null, null, true,
                                                       true, feedback, sModule, localizer));
            uidPropertySet.add(new ConfigurationProperty("introscope.agent.transactiontracer.userid.key", null, null, null, true, true,
                                                       feedback, sModule, localizer));

            cm.add(uidPropertySet, true);
        }

        /// <summary>
        /// Starts from an empty set; fName decides which loader list each update replaces.
        /// </summary>
        private class PageInfoTracerProperty : StringSetConfigurationProperty
        {
            private String fName;
            public PageInfoTracerProperty(String name, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
                : base(name, new HashSetGlue(), null, null, true, true, feedback, module, localizer)
            {
                fName = name;
            }

            public override void set_Renamed(Object value)
            {
                // Copies the incoming collection into a String[] for the loader; an empty set
                // gives an empty array.
                CollectionGlue col = (CollectionGlue)value;
                String[] array = new String[0];
                array = (String[])col.toArray(array);

                // Only the four registered names are matched; any other name falls through and
                // changes nothing.
                if (fName.Equals("introscope.agent.transactiontracer.parameter.httprequest.headers"))
                {
                    AspParameterLoader.setLoadHeaderParams(getFeedback(), PageInfoTracer.kPageInfoTracerLoaderContext, array);
                }
                else if (fName.Equals("introscope.agent.transactiontracer.parameter.httprequest.parameters"))
                {
                    AspParameterLoader.setLoadRequestParams(getFeedback(), PageInfoTracer.kPageInfoTracerLoaderContext, array);
                }
                else if (fName.Equals("introscope.agent.transactiontracer.parameter.httprequest.attributes"))
                {
                    AspParameterLoader.setLoadRequestAttributes(getFeedback(), PageInfoTracer.kPageInfoTracerLoaderContext, array);
                }
                else if (fName.Equals("introscope.agent.transactiontracer.parameter.httpsession.attributes"))
                {
                    AspParameterLoader.setLoadSessionAttributes(getFeedback(), PageInfoTracer.kPageInfoTracerLoaderContext, array);
                }
            }

        }

        private class PageInfoUserIdPropertySet : ConfigurationPropertySet
        {
            private IModuleFeedbackChannel fFeedback;

            public PageInfoUserIdPropertySet(IModuleFeedbackChannel feedback)
            {
                fFeedback = feedback;
            }

            public override void set_Renamed()
            {
                // Reads both values from the set and casts them to string, so an unset value
                // reaches setLoadUserId as null.
                AspParameterLoader.setLoadUserId(fFeedback, PageInfoTracer.kPageInfoTracerLoaderContext, (String) getConfigurationProperty("introscope.agent.transactiontracer.userid.method").getValue(), (String)getConfigurationProperty("introscope.agent.transactiontracer.userid.key").getValue());
            }
        }
    }
}
