/*
 * Traces ASP.NET page requests. On start it fills the invocation data with request-derived
 * parameters, registers itself as the parameter callback, runs the frontend base tracer when app
 * naming is on, and moves cross-process caller data into async-local state. Component names and
 * blame keys are built from the formatted application path, an optional synthetic or real user
 * node, and a URL normalized by the shared URL grouping. The shared static state (URL grouping,
 * synthetic header names, user header name, node names) is set up once under a type lock in the
 * constructor, then replaced by the hot configuration property classes that
 * initializeParameterLoader registers. Per-request loading goes through AspParameterLoader under
 * one fixed context name, and those same property classes push the header, request, session and
 * user-id lists into that context.
 */
using System;
using System.Runtime;
using System.Text;
using System.IO;
using System.Web;
using com.melsabex.util;
using com.melsabex.util.properties;
using com.melsabex.util.properties.hot;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.urlgroup;
using com.melsabex.introscope.agent.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.spec.agent.bizdef;
using Helper = com.melsabex.introscope.agent.common.util.Helper;

namespace com.melsabex.introscope.agent.trace.asp.hc2
{
	/// <summary>
	/// Tracer for ASP.NET page requests
	/// </summary>
	public class PageInfoTracer : com.melsabex.introscope.agent.trace.hc2.FrontendTracer, ITracer, IInvocationDataParameterCallback
	{
		private ReentrancyLevel fReentrancyLevel;
		private IAgent fAgent;
		/// <summary>
		/// True unless the blame type property is present and is not "boundary", or reading it
		/// throws. It gates the base tracer's start and finish calls and the URL-based naming in
		/// getBlameKey and getComponentName.
		/// </summary>
		private bool fDoAppNaming;
		/// <summary>
		/// Read from the charEncoding property in the constructor and passed to setASPSupport on
		/// each start and callback.
		/// </summary>
		private string fCharEncoding;
		/// <summary>
		/// Constant true, so debug dumps of parameters and query strings depend only on whether
		/// debug is enabled for sModule.
		/// </summary>
		private static readonly bool kLogHttpProperties = true;

		private static Module sModule = new Module("PageInfoTracer");

		/// <summary>
		/// Null until the synthetic header names property is set to a non-null list. Each entry is
		/// prefixed with "httprequest.header.". Whether it is null also decides where the loader
		/// runs: setASPSupport loads only when it is non-null, and the parameter callback loads
		/// only when it is null.
		/// </summary>
		private static volatile ListGlue sSyntheticHeaderParameterNames;

		/// <summary>
		/// Written by the property classes below and read on request paths; volatile so each read
		/// sees the latest write.
		/// </summary>
		private static volatile string sSyntheticUserParameterName;

		private static volatile string sSyntheticNodeName;

		private static volatile string sNonSyntheticNodeName;

		private static string kURLGroupPrefix = "introscope.agent.urlgroup";
		private static string kURLGroupKeysKey = "introscope.agent.urlgroup.keys";
		private static string kURLGroupKeyPrefix = "introscope.agent.urlgroup.group.";
		private static string kURLGroupPathPrefixSuffix = ".pathprefix";
		private static string kURLGroupFormatSuffix = ".format";
		private static string kWebAppPathSeparator = "/";
		private static string kQueryMarker = "?";

		public static string kCharEncodingPropKey = "introscope.agent.charEncoding";

		/// <summary>
		/// Checked and set under the lock in the constructor, so only the first constructed tracer
		/// creates the URL grouping and registers the configuration properties.
		/// </summary>
		private static volatile bool sUrlGroupsInitialized = false;
		private static volatile int sUrlGroupCount = 0;
		private static volatile com.melsabex.introscope.agent.urlgroup.URLGrouping urlGrouping;

		/// <summary>
		/// Consecutive failures shared by getBlameKey and getComponentName, reset to 0 by either
		/// one on success. When it reaches the threshold of 100, sHaveGivenUpGettingCompName is
		/// set, and from then on both methods use formatParameterizedName only.
		/// </summary>
		private static int sCompNameErrorCount = 0;
		private static int sCompNameConsecutiveErrorThreshold = 100;
		private static bool sHaveGivenUpGettingCompName = false;

		/// <summary>
		/// Overwritten by every constructor from agent properties. The defaults are false here, and
		/// true for disabling HTTP properties.
		/// </summary>
		private static bool sGetOptionalHttpProperties = false;
		private static bool sDisableHttpProperties = false;

		private static readonly string kGetOptionalProperties = "introscope.agent.asp.optionalProperties";
		private static readonly string kDisableHttpParamAccess = "introscope.agent.asp.disableHttpProperties";

		/// <summary>
		/// Context name shared by the configuration setters and the per-request loader, so each
		/// request's loader sees the lists the property callbacks pushed.
		/// </summary>
		private static readonly string kPageInfoTracerLoaderContext = "PageInfoTracerContext";

		/// <summary>
		/// Category name plus '|'; the first segment of every URL-based component name and blame
		/// key.
		/// </summary>
		private static readonly string kAppsMetricGroupPrefix = KMetricNameConstants.kAppsCategory + '|';
		private static readonly string kURLsNodeString = "|URLs|";

		private static int sNormalizationErrorCount = 0;
		private static int sConsecutiveErrorThreshold = 100;
		private static bool sHaveGivenUpGettingComponents = false;

		public static readonly string kUrlUserInfoGetValue = "HttpContext.Request.Uri.UserInfo";
		public static readonly string kUserIdentityGetValue = "HttpContext.User.Identity.Name";
		public static readonly string kHttpRequestGetHeaderValue = "HttpRequest.Headers.Get";
		public static readonly string kHttpSessionGetAttributeValue = "HttpContext.Session.Contents";
		public static readonly string kDefaultCharacterEncoding = "ISO-8859-1";

		/// <summary>
		/// Default node names, used when no override is configured for the synthetic and
		/// non-synthetic node name properties.
		/// </summary>
		private static string kAgentSyntheticTransactionTracerSyntheticNodeNameDefaultValue = "Synthetic Users";

		private static string kAgentSyntheticTransactionTracerNonSyntheticNodeNameDefaultValue = "Real Users";

		private IndexedProperties fProps;

		private static IConfigurationListener sUrlConfigListener;

		/// <summary>
		/// ctor
		/// </summary>
		/// <param name="agent">The agent</param>
		/// <param name="parameters"></param>
		/// <param name="probe"></param>
		/// <param name="sampleTracedObject"></param>
		public PageInfoTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
			: base(agent, parameters, probe, sampleTracedObject)
		{
			fReentrancyLevel = calculateReentrancyLevel(ReentrancyLevel.kInstance);
			fAgent = agent;
			fProps = fAgent.IAgent_getIndexedProperties();
			// These are static, so each new tracer replaces the values for all tracers.
			sDisableHttpProperties = fAgent.IAgent_getIndexedProperties().getBooleanProperty(kDisableHttpParamAccess, true);
			sGetOptionalHttpProperties = fAgent.IAgent_getIndexedProperties().getBooleanProperty(kGetOptionalProperties, false);
			fCharEncoding = agent.IAgent_getIndexedProperties().getProperty("introscope.agent.charEncoding");
			fDoAppNaming = true;
			try
			{
				// App naming stays on when the property is missing or equals "boundary". Any other
				// value turns it off, and so does an exception while reading it.
				string blameType = fAgent.IAgent_getIndexedProperties().getProperty("introscope.agent.blame.type");
				if (blameType != null)
				{
					fDoAppNaming = blameType.Equals("boundary");
				}
			}
			catch (Exception e)
			{
				getModuleFeedback().debug(e);
				fDoAppNaming = false;
			}
            // The flag is set before initializeParameterLoader runs. Later constructors skip the
            // whole block, even if that registration threw.
            lock (GetType())
            {
                if (!sUrlGroupsInitialized)
                {
                    urlGrouping = URLGrouping.GetInstance(agent);
                    sUrlGroupsInitialized = true;
                    initializeParameterLoader(agent);
                }
            }
		}


        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			object kmethod = data.getInvocationObject();
			// A skipped start marks the tracer, and finishTrace then returns at once. The URL
			// tracing context is neither entered nor cleared for that request.
			if (kmethod == null || (getClassesToSkip().contains(kmethod.GetType().FullName)))
			{
				setSkippedClass();
				return;
			}

			// The URL tracing context is entered here and cleared in finishTrace whether or not
			// app naming is on.
			getComponentTracer().setInURLTracingContext();
			// Attaches the request and the ASP parameter map to the data before the callback is
			// registered. The callback checks hasASPSupport again in case it is missing.
			PageInfoTracer.setASPSupport(this.fCharEncoding, getAgent(), data);
			data.setParameterCallback(this);
			if (fDoAppNaming)
			{
				// Paired with the base finish call in ITracer_finishTrace; both run only when app
				// naming is on.
				base.ITracer_startTrace(tracerIndex, data);
			}

			SharedCrossProcessData crossProcessCorrelationData = data.getSharedCrossProcessData();
			if (crossProcessCorrelationData == null)
			{
				// Used only when the invocation data has no cross-process data of its own. The
				// caller info is consumed first, then the global async-local data is set from the
				// invocation.
				crossProcessCorrelationData = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
			}
			AsyncLocalHelper.ConsumeCallerInfoFromHeaderAsyncLocal(crossProcessCorrelationData, fAgent.IAgent_getModuleFeedback(), sModule);
			AsyncLocalHelper.SetGlobalAsyncLocalData(data, fAgent.IAgent_getModuleFeedback(), sModule);
		}
		
		/// <summary>
		/// Returns the filter enabler bit used for this component type.
		/// </summary>
		/// <returns></returns>
		protected internal override long getFilterEnablerBit()
		{
			return 4;
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (this.isSkippedClass())
			{
				return;
			}

			long now = SystemGlue.currentTimeMillis();

			// The URL tracing context is cleared on both branches. With app naming on, the finally
			// clears it even if the base finish throws, and that exception is logged at verbose
			// level and not rethrown.
			if (this.fDoAppNaming)
			{
				try
				{
					string componentName = data.getComponentNameAt(tracerIndex);
					base.ITracer_finishTrace(tracerIndex, data);
				}
				catch (Exception e)
				{
					fAgent.IAgent_getModuleFeedback().verbose(e);
				}
				finally
				{
					this.getComponentTracer().clearInURLTracingContext();
				}
			}
			else
			{
				this.getComponentTracer().clearInURLTracingContext();
			}
		}


		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			// Reports kNone to the factory; fReentrancyLevel, computed in the constructor, is not
			// used here.
			return ReentrancyLevel.kNone;
		}


		/// <summary>
		/// Called back with the outgoing parameter map. The map is copied into the ASP parameter
		/// map first, so "Normalized URL" and the business definition entries, which are added
		/// later, reach only the outgoing map.
		/// </summary>
		public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters_)
		{
			if (!data.hasASPSupport())
			{
				setASPSupport(this.fCharEncoding, getAgent(), data);
			}
			HashMapGlue parameters = (HashMapGlue)parameters_;
			HashMapGlue ASPParameters = (HashMapGlue) data.getASPParameterMap();
			ASPParameters.putAll(parameters);
			
			IModuleFeedbackChannel feedback = fAgent.IAgent_getModuleFeedback();
			if ( data.hasInvocationParametersAvailable() && data.getInvocationParameterCount() > 0)
			{
				try
				{
					// Without synthetic header names the parameters have not been loaded yet, so load them here
					if (sSyntheticHeaderParameterNames == null)
					{
						addParametersViaLoader(data, parameters, feedback);
					}

                    // The context comes from the first invocation parameter. Any exception in this
                    // block is dropped silently, and entries already added stay in place.
                    System.Web.HttpContext httpContext = Helper.GetHttpContext(data.getInvocationParameterAsObject(0));
                    System.Web.HttpRequest httpRequest = httpContext.Request;
                    System.Web.HttpServerUtility httpServer = httpContext.Server;

                    if (httpServer != null && httpRequest != null) {
						addNormalizedURL(httpContext, httpRequest, httpServer, parameters);
					}

					addBizDefParameters(data, parameters_);
				}
				catch (Exception)
				{
				}
			}

			// Dumps every key=value pair. A null value prints as an empty string after '='.
			if (kLogHttpProperties && feedback.isDebugEnabled(sModule))
			{
				feedback.debug(sModule, "IInvocationDataParameterCallback_addParameters: Dumping map content");
				IteratorGlue iterator = parameters.entrySet().iterator();
				while (iterator.hasNext())
				{
					MapEntryGlue pairs = (MapEntryGlue)iterator.next();
					feedback.debug(sModule, pairs.getKey()?.ToString() + "="
							+ (pairs.getValue() == null ? pairs.getValue() : pairs.getValue().ToString()));
				}

			}

		}

		/// <summary>
		/// Does nothing unless there is at least one invocation parameter with a non-null context
		/// and request. When synthetic header names are configured, the loader fills a fresh header
		/// map with HTTP properties enabled, so the synthetic headers are available for naming even
		/// if HTTP properties are disabled. populateParams then adds the query and the application
		/// name.
		/// </summary>
		public static void setASPSupport(string charEncoding, IAgent agent, InvocationData data)
		{
			if (data.getInvocationParameterCount() > 0)
			{
                System.Web.HttpContext httpContext = Helper.GetHttpContext(data.getInvocationParameterAsObject(0));
                if (httpContext != null)
				{
                    System.Web.HttpRequest httpRequest = httpContext.Request;
					if (httpRequest != null)
					{
						HashMapGlue headerMap = new HashMapGlue();
						if (sSyntheticHeaderParameterNames != null)
						{
							addParametersViaLoader(data, headerMap, agent.IAgent_getModuleFeedback());
						}
						
						data.setASPSupport(httpRequest, headerMap);
						populateParams(data, agent.IAgent_getModuleFeedback());
					}
				}
			}
		}

		private static void addParametersViaLoader(InvocationData data, HashMapGlue parameters, IModuleFeedbackChannel feedback)
		{
			// The loader reads its header, request, session and user-id lists from the shared
			// context name and writes results into the given map. A failure is logged at error and
			// debug level and is not rethrown.
			AspParameterLoader loader = new AspParameterLoader(feedback, kPageInfoTracerLoaderContext, parameters);
			// True only when no synthetic header names are set and the disable property is true.
			loader.setDisableHttpParams(sSyntheticHeaderParameterNames == null && sDisableHttpProperties);
			loader.setLoadOptionalParams(sGetOptionalHttpProperties);
			// The below will populate the parameters with the correct values
			try
			{
				loader.execute(data);
			}
			catch (Exception e)
			{
				string msg = "addParametersViaLoader: failed to get parameters: " + e;
				feedback.error(sModule, msg);
				feedback.debug(sModule, msg, e);
			}
		}

		/// <summary>
		/// Uses the request path without the query, the URL scheme and port, and the server's
		/// machine name rather than the URL host. The entry is added only when normalization
		/// returns non-null.
		/// </summary>
		private void addNormalizedURL(System.Web.HttpContext context, System.Web.HttpRequest request, System.Web.HttpServerUtility server, HashMapGlue parameters)
		{
			string uri = request.Path;

			Uri url = request.Url;
			string protocol = url.Scheme;
			string host = server.MachineName;
			int port = url.Port;

			string normalizedURL = urlGrouping.GetNormalizedURL(protocol, host, port, uri, parameters, false);
			if (normalizedURL != null)
			{
				parameters.put("Normalized URL", normalizedURL);
			}
		}

		private static void addBizDefParameters(InvocationData data, MapGlue parameters)
		{
			// The business transaction is read from the "BusinessTrxData" slot; without one,
			// nothing is added.
			IBizTrx trx = (IBizTrx) data.get_Renamed("BusinessTrxData");
			if (trx != null)
			{
				parameters.put("Business Definition", trx.getBizFullName());
				parameters.put("CEM Business Transaction", trx.getBizTrxName());
				// A transaction that is not identifying is marked with a forced-trace flag.
				if (!trx.isIdentifying())
				{
					parameters.put("CEM Force Trace", "true");
				}
			}
		}

		/// <summary>
		/// Adds "URL Query" and "Application Name" to the ASP parameter map. Errors are logged, and
		/// the logging sits in its own try so a failure there cannot escape.
		/// </summary>
		private static void populateParams(InvocationData data, IModuleFeedbackChannel feedback)
		{
			if (data.getInvocationParameterCount() > 0)
			{
                System.Web.HttpContext httpContext = Helper.GetHttpContext(data.getInvocationParameterAsObject(0));
                if (httpContext != null)
				{
                    System.Web.HttpRequest httpRequest = httpContext.Request;
					if (httpRequest != null)
					{
						try
						{
							string uri = httpRequest.Path;

							Uri url = httpRequest.Url;
							string protocol = url.Scheme;
                            System.Web.HttpServerUtility server = httpContext.Server;
                            string host = server.MachineName;
							int port = url.Port;
							string servletPath = httpRequest.ApplicationPath;

							HashMapGlue aspmap = (HashMapGlue) data.getASPParameterMap();
							// An existing "URL Query" entry, for example one set by the loader, is
							// kept. Otherwise a query such as "?a=1&b=2" becomes "a=1&b=2", and an
							// empty query is not stored.
							if (aspmap.getValue("URL Query") == null)
							{
								string query = url.Query;
								if (query != null)
								{
									// skip '?'
									if (query.Length > 1)
									{
										query = query.Substring(1);
									}

									if (!query.Equals(""))
									{
										aspmap.put("URL Query", query);
									}
								}
							}

							string urlName = urlGrouping.GetNormalizedURL(protocol, host, port, uri, aspmap, false);

							string appName = AspApplicationNameLoader.formatApplicationName(servletPath);
							aspmap.put("Application Name", appName);

						}
						catch (Exception e)
						{
							try
							{
							    string msg = "An error occurred while formatting ASP metrics: " + e;
								feedback.error(sModule, msg);
								feedback.debug(sModule, msg, e);
							}
							catch (Exception)
							{
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Builds the key from a notes array of length 4 to 6. Slots 0 to 3 hold the apps prefix,
		/// the application name, "|URLs|" and the normalized URL. A business transaction takes the
		/// next slot, then the synthetic name takes the one after. Example with both: length 6,
		/// notes[4] is the transaction and notes[5] is the synthetic name. With only the synthetic
		/// name: length 5, notes[4] is the name. If naming is off, has been given up, the request
		/// is missing, or an exception occurs, key stays null and the parameterized name is used.
		/// </summary>
		protected internal override Object getBlameKey(InvocationData data)
		{
			ABlameComponent key = null;

			String appName = null;
			String uri = null;

			if (fDoAppNaming && !sHaveGivenUpGettingCompName && data.getInvocationParameterCount() > 0)
			{
                System.Web.HttpContext httpContext = Helper.GetHttpContext(data.getInvocationParameterAsObject(0));
                if (httpContext != null)
                {
                    System.Web.HttpRequest httpRequest = httpContext.Request;
                    if (httpRequest != null)
                    {
                        try
                        {
                            string uri_ = httpRequest.Path;

                            Uri url = httpRequest.Url;
                            string protocol = url.Scheme;
                            System.Web.HttpServerUtility server = httpContext.Server;
                            string host = server.MachineName;
                            int port = url.Port;

                            HashMapGlue aspmap = (HashMapGlue)data.getASPParameterMap();
                            if (aspmap.getValue("URL Query") == null)
                            {
                                string query = url.Query;
                                if (kLogHttpProperties && fAgent.IAgent_getModuleFeedback().isDebugEnabled(sModule))
                                {
                                    fAgent.IAgent_getModuleFeedback().debug(sModule, "getBlameKey: query from URL->" + query);
                                }
                                if (query != null)
                                {
                                    // skip '?'
                                    if (query.Length > 1)
                                    {
                                        query = query.Substring(1);
                                    }

                                    if (!query.Equals(""))
                                    {
                                        aspmap.put("URL Query", query);
                                    }
                                }
                            }

                            // set the bizTrxCache
                            Object bizTransaction = data.get_Renamed("BusinessTrxData");
                            // The business transaction is cached for this transaction before the
                            // key is built.
                            if (bizTransaction != null)
                            {
                                VirtualStack.getTransactionCache().setBizTrx((IBizTrx)bizTransaction);
                            }

                            string urlName = urlGrouping.GetNormalizedURL(protocol, host, port, uri_, aspmap, false);
                            appName = httpRequest.ApplicationPath;

                            appName = AspApplicationNameLoader.formatApplicationName(appName);

                            Object syntheticTransactionName = getSyntheticTransactionName(aspmap);

                            int len = 4;
                            int appNameIndex = -1;
                            int syntheticTransactionNameIndex = -1;
                            int uriIndex = -1;

                            if (bizTransaction != null)
                            {
                                uriIndex = len++;
                            }
                            if (syntheticTransactionName != null)
                            {
                                syntheticTransactionNameIndex = len++;
                            }

                            Object[] notes = (Object[])Array.CreateInstance(typeof(Object), len);
                            notes[0] = kAppsMetricGroupPrefix;
                            notes[1] = appName;
                            notes[2] = kURLsNodeString;
                            notes[3] = urlName;
                            // The optional indices start at 4, so a test for greater than 0 tells
                            // an assigned slot from the unset -1.
                            if (uriIndex > 0)
                            {
                                notes[uriIndex] = bizTransaction;
                            }
                            if (syntheticTransactionNameIndex > 0)
                            {
                                notes[syntheticTransactionNameIndex] = syntheticTransactionName;
                            }

                            key = ABlameComponent.getArrayInstance(notes);
                            sCompNameErrorCount = 0;
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                string msg = "An error occurred while creating Blame key: " + e;
                                getModuleFeedback().error(sModule, msg);
                                getModuleFeedback().debug(sModule, msg, e);
                            }
                            catch (Exception)
                            {
                            }
                            if (++(sCompNameErrorCount) >= sCompNameConsecutiveErrorThreshold)
                            {
                                sHaveGivenUpGettingCompName = true;
                            }
                        }
                    }
                }
            }
			if (key == null)
			{
				key = ABlameComponent.getInstance(formatParameterizedName(data));
			}

			return key;	
		}

		/// <summary>
		/// Retrieve the application path as the application name from the data
		/// </summary>
		/// <param name="data"></param>
		/// <returns>the applicationName or "rootContext" if getInvocationParameterCount &lt;= 0 or request == null</returns>

        public static string getApplicationName(InvocationData data)
        {
			if (data.getInvocationParameterCount() > 0)
			{
                System.Web.HttpContext httpContext = Helper.GetHttpContext(data.getInvocationParameterAsObject(0));
                if (httpContext != null)
				{
                    System.Web.HttpRequest httpRequest = httpContext.Request;
					if (httpRequest != null)
					{
						string appName = httpRequest.ApplicationPath;
						appName = AspApplicationNameLoader.formatApplicationName(appName);
						return appName;
					}
				}
			}

			return "rootContext";
		}

		/// <summary>
		/// Same inputs as getBlameKey, but as a string, with the synthetic node placed before the
		/// URLs node. Example with app name A, synthetic name "Real Users" and URL U: apps prefix +
		/// "A|Real Users|URLs|U". Without a synthetic name: apps prefix + "A|URLs|U".
		/// </summary>
		public override string getComponentName(InvocationData data)
		{
			string name = null;

			if (fDoAppNaming && !sHaveGivenUpGettingCompName && data.getInvocationParameterCount() > 0)
			{
                System.Web.HttpContext httpContext = Helper.GetHttpContext(data.getInvocationParameterAsObject(0));
                if (httpContext != null)
				{
                    System.Web.HttpRequest httpRequest = httpContext.Request;
					if (httpRequest != null)
					{
						try
						{
							string uri = httpRequest.Path;

							Uri url = httpRequest.Url;
							string protocol = url.Scheme;
                            System.Web.HttpServerUtility server = httpContext.Server;
                            string host = server.MachineName;
							int port = url.Port;

							HashMapGlue aspmap = (HashMapGlue) data.getASPParameterMap();
							// Same query handling as populateParams: an existing entry wins, and
							// the leading '?' is dropped before storing.
							if (aspmap.getValue("URL Query") == null)
							{
								string query = url.Query;
								if (kLogHttpProperties && fAgent.IAgent_getModuleFeedback().isDebugEnabled(sModule))
								{
									fAgent.IAgent_getModuleFeedback().debug(sModule, "query from URL->" + query);
								}
								if (query != null)
								{
									// skip '?'
									if (query.Length > 1)
									{
										query = query.Substring(1);
									}

									if (!query.Equals(""))
									{
										aspmap.put("URL Query", query);
									}
								}
							}

							string urlName = urlGrouping.GetNormalizedURL(protocol, host, port, uri, aspmap, false);
							string appName = httpRequest.ApplicationPath;

							appName = AspApplicationNameLoader.formatApplicationName(appName);

							Object syntheticTransactionName = getSyntheticTransactionName(aspmap);

							StringBuilder sb = new StringBuilder();
							sb.Append(kAppsMetricGroupPrefix);
							sb.Append(appName);

							if (syntheticTransactionName != null)
							{
								sb.Append('|');
								sb.Append(syntheticTransactionName);
							}

							sb.Append(kURLsNodeString);
							sb.Append(urlName);

							name = sb.ToString();
							sCompNameErrorCount = 0;
						}
						catch (Exception e)
						{
							try
							{
								string msg = "An error occurred while formatting ASP metrics: " + e;
								getModuleFeedback().error(sModule, msg);
								getModuleFeedback().debug(sModule, msg, e);
							}
							catch (Exception)
							{
							}
							if (++(sCompNameErrorCount) >= sCompNameConsecutiveErrorThreshold)
							{
								sHaveGivenUpGettingCompName = true;
							}
						}
					}
				}
			}

			if (name == null)
			{
				name = formatParameterizedName(data);
			}


			return name;
		}

		// builds the synthetic or real user node name from the request parameters
		private Object getSyntheticTransactionName(HashMapGlue parameters)
		{
			// Returns null when no header names are configured, so the name gets no user node at
			// all. Otherwise the configured names are checked in order, and the first one with a
			// non-empty value decides the synthetic name.
			if (sSyntheticHeaderParameterNames == null)
				return null;

			StringBuilder sb = null;

			IteratorGlue iterator = sSyntheticHeaderParameterNames.iterator();
			while (iterator.hasNext())
			{
				string parameterName = (string) iterator.next();
				if (parameterName == null)
					continue;
				string syntheticTransactionNameParameter = (string) parameters.getValue(parameterName);
				if (!StringUtils.isEmpty(syntheticTransactionNameParameter))
				{
					// Three formats: the x-wtg-info header is parsed into four path segments, the
					// lisaframeid header becomes a fixed label, and any other header value is
					// turned into a valid metric path.
					if ("httprequest.header.x-wtg-info".Equals(parameterName)) //we need to fromat the X-WTGInfo header in a particular way, parse the value of the X-WTGInfo header
						syntheticTransactionNameParameter = getSyntheticTransactionNameFromWTGInfo(syntheticTransactionNameParameter);
					else if ("httprequest.header.lisaframeid".Equals(parameterName))
						syntheticTransactionNameParameter = "CA LISA";
					else
						syntheticTransactionNameParameter = MetricPathUtils.convertToValidMetricPath(syntheticTransactionNameParameter);
					// Result is the synthetic node name, then "|user" if the user header has a
					// value, then "|" and the transaction name. Example: node "Synthetic Users",
					// user u1, header value t1 gives "Synthetic Users|u1|t1" when path conversion
					// leaves the values unchanged.
					sb = new StringBuilder();
					sb.Append(sSyntheticNodeName);
					string syntheticUserNameParameter = (string) parameters.getValue(sSyntheticUserParameterName);
					if (!StringUtils.isEmpty(syntheticUserNameParameter))
					{
						sb.Append('|' + MetricPathUtils.convertToValidMetricPath(syntheticUserNameParameter));
					}
					sb.Append('|' + syntheticTransactionNameParameter);
					break;
				}


			}
			if (sb != null)
				return sb.ToString();

			// With no synthetic header present, the real-user node name is returned, or null if
			// that name is empty.
			if (StringUtils.isEmpty(sNonSyntheticNodeName))
				return null;

			return sNonSyntheticNodeName;
		}


		/// <summary>
		/// Splits on '&amp;', trims each pair, and takes the text after the first '=' for
		/// request_id, ipaddress, name and group. A later pair with the same key overwrites an
		/// earlier one, and missing keys keep their defaults. Example: "name=login&amp; group=g1"
		/// gives the default ip, then "g1|login|Action".
		/// </summary>
		private string getSyntheticTransactionNameFromWTGInfo(string wtgInfo)
		{
			//parse the wtgInfo into the individual properties
			// the name is built from ipaddress, group, name and request_id

			string[] properties = wtgInfo.Split(new char[] { '&' }, StringSplitOptions.None);
			string requestID = "Action";
			string ip = "0.0.0.0";
			string serviceName = "unknownScript";
			string serviceGroup = "unknownGroup";

			foreach (string pair in properties)
			{
				string trimmedPair = pair.Trim();
				if (trimmedPair.StartsWith("request_id="))
				{
					int equalPos = trimmedPair.IndexOf("=");
					requestID = MetricPathUtils.convertToValidMetricPath(trimmedPair.Substring(equalPos+1).Trim());
				}
				if (trimmedPair.StartsWith("ipaddress="))
				{
					int equalPos = trimmedPair.IndexOf("=");
					ip = MetricPathUtils.convertToValidMetricPath(trimmedPair.Substring(equalPos+1).Trim());
				}
				if (trimmedPair.StartsWith("name="))
				{
					int equalPos = trimmedPair.IndexOf("=");
					serviceName = MetricPathUtils.convertToValidMetricPath(trimmedPair.Substring(equalPos+1).Trim());
				}
				if (trimmedPair.StartsWith("group="))
				{
					int equalPos = trimmedPair.IndexOf("=");
					serviceGroup = MetricPathUtils.convertToValidMetricPath(trimmedPair.Substring(equalPos+1).Trim());
				}
			}
			string transactionName = ip + "|" + serviceGroup + "|" + serviceName + "|" + requestID;

			return transactionName;
		}



		/// <summary>
		/// Registers the hot configuration properties. The headers list and the synthetic header
		/// and user name properties go into one set, so their values are merged into the header
		/// load list. Request parameters, request attributes and session attributes are registered
		/// one by one. The user-id method and key form their own set. The two node names are
		/// registered with defaults and validation. Each set is added to the manager only after its
		/// members are in place.
		/// </summary>
		public static void initializeParameterLoader(IAgent agent)
		{

			IModuleFeedbackChannel feedback = agent.IAgent_getModuleFeedback();
			IStringLocalizer stringLocalizer = agent.IAgent_getStringLocalizer();
			ConfigurationManager configurationManager = agent.IAgent_getConfigurationManager();
			ConfigurationPropertySet httpParamProps = new PageInfoTracerPropertySet(feedback);

			httpParamProps.add(new StringSetConfigurationProperty("introscope.agent.transactiontracer.parameter.httprequest.headers", new HashSetGlue(),
					null, null, true, true, feedback, PageInfoTracer.sModule, stringLocalizer));
			configurationManager.add(new PageInfoTracerProperty("introscope.agent.transactiontracer.parameter.httprequest.parameters", feedback,
					PageInfoTracer.sModule, stringLocalizer));
			configurationManager.add(new PageInfoTracerProperty("introscope.agent.transactiontracer.parameter.httprequest.attributes", feedback,
					PageInfoTracer.sModule, stringLocalizer));
			configurationManager.add(new PageInfoTracerProperty("introscope.agent.transactiontracer.parameter.httpsession.attributes", feedback,
					PageInfoTracer.sModule, stringLocalizer));
			PageInfoUserIdPropertySet userIdPropSet = new PageInfoUserIdPropertySet(feedback);
			userIdPropSet.add(new ConfigurationProperty("introscope.agent.transactiontracer.userid.method",
					null, null, null, true, true, feedback, PageInfoTracer.sModule,
					stringLocalizer));
			userIdPropSet.add(new ConfigurationProperty("introscope.agent.transactiontracer.userid.key",
					null, null, null, true, true, feedback,
					PageInfoTracer.sModule, stringLocalizer));
			configurationManager.add(userIdPropSet, true);

			httpParamProps.add(new SyntheticHeaderNamesProperty("introscope.agent.synthetic.header.names", feedback,
					sModule, stringLocalizer));
			httpParamProps.add(new SyntheticUserNameProperty("introscope.agent.synthetic.user.name", null, feedback,
					sModule, stringLocalizer));
			configurationManager.add(new SyntheticNodeNameProperty("introscope.agent.synthetic.node.name",
					PageInfoTracer.kAgentSyntheticTransactionTracerSyntheticNodeNameDefaultValue, feedback, sModule, stringLocalizer));
			configurationManager.add(new NonSyntheticNodeNameProperty("introscope.agent.non.synthetic.node.name",
					PageInfoTracer.kAgentSyntheticTransactionTracerNonSyntheticNodeNameDefaultValue, feedback, sModule, stringLocalizer));
			configurationManager.add(httpParamProps, true);
		}

		private class PageInfoTracerPropertySet : ConfigurationPropertySet
		{

			private IModuleFeedbackChannel fFeedback;

			public PageInfoTracerPropertySet(IModuleFeedbackChannel feedback)
				: base()
			{
				fFeedback = feedback;
			}

			/// <summary>
			/// Flattens every member's value into one list: collections are expanded, other values
			/// are turned into strings, and nulls are skipped. The list is pushed to the loader as
			/// the header names to load for this context.
			/// </summary>
			public override void set_Renamed()
			{
				ListGlue synheaders = new ArrayListGlue();
				IteratorGlue iterator = this.iterator();
				while (iterator.hasNext())
				{
					ConfigurationProperty property = (ConfigurationProperty)iterator.next();
					Object value = property.getValue();
					if (value != null)
					{
						if (value is CollectionGlue)
						{
							synheaders.addAll((CollectionGlue)value);
						}
						else
						{
							synheaders.add(value.ToString());
						}
					}
				}
				var c = synheaders;
				string[] parameters = (string[])((CollectionGlue)c).toArray(new string[0]);
				AspParameterLoader.setLoadHeaderParams(fFeedback, kPageInfoTracerLoaderContext, parameters);
			}
		}

		private class PageInfoTracerProperty : StringSetConfigurationProperty
		{
			private string fName;

			public PageInfoTracerProperty(string name, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
				: base(name, new HashSetGlue(), null, null, true, true, feedback, module, localizer)
			{
				fName = name;
			}

			/// <summary>
			/// Sends the value to one of three loader setters chosen by property name. Any other
			/// name is ignored.
			/// </summary>
			public override void set_Renamed(Object value)
			{
				var c = (SetGlue)value;
				string[] parameters = (string[])((CollectionGlue)c).toArray(new string[0]);
				if (fName.Equals("introscope.agent.transactiontracer.parameter.httprequest.parameters"))
				{
					AspParameterLoader.setLoadRequestParams(getFeedback(), kPageInfoTracerLoaderContext, parameters);
				}
				else if (fName.Equals("introscope.agent.transactiontracer.parameter.httprequest.attributes"))
				{
					AspParameterLoader.setLoadRequestAttributes(getFeedback(), kPageInfoTracerLoaderContext, parameters);
				}
				else if (fName.Equals("introscope.agent.transactiontracer.parameter.httpsession.attributes"))
				{
					AspParameterLoader.setLoadSessionAttributes(getFeedback(), kPageInfoTracerLoaderContext, parameters);
				}

			}
		}

		private class PageInfoUserIdPropertySet : ConfigurationPropertySet
		{

			private IModuleFeedbackChannel fFeedback;

			public PageInfoUserIdPropertySet(IModuleFeedbackChannel feedback)
				: base()
			{
				fFeedback = feedback;
			}

			public override void set_Renamed()
			{
				// The method and key are read together and pushed in one call, so the loader gets
				// both current values whenever the set changes.
				AspParameterLoader.setLoadUserId(fFeedback, kPageInfoTracerLoaderContext, (string)getConfigurationProperty("introscope.agent.transactiontracer.userid.method").getValue(), (string)getConfigurationProperty("introscope.agent.transactiontracer.userid.key").getValue());

			}
		}

		private class SyntheticHeaderNamesProperty : StringListConfigurationProperty
		{

			public SyntheticHeaderNamesProperty(string name, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
				: base(name, (ListGlue)null, null, null, true, true, feedback, module, localizer)
			{ }

			/// <summary>
			/// A null value clears the list, which turns off synthetic naming and moves loading to
			/// the parameter callback. Otherwise each name is prefixed; for example "x-test"
			/// becomes "httprequest.header.x-test", the key the loader uses in the parameter maps.
			/// A new list is built and then assigned, so readers never see a half-filled list.
			/// </summary>
			public override void set_Renamed(Object value)
			{
				ListGlue synheaders = null;
				if (value != null)
				{
					synheaders = new ArrayListGlue();
					IteratorGlue iterator = ((ListGlue)value).iterator();
					while (iterator.hasNext())
					{
						synheaders.add("httprequest.header." + iterator.next()?.ToString());
					}
				}
				sSyntheticHeaderParameterNames = synheaders;
			}
		}

		private class SyntheticUserNameProperty : com.melsabex.util.properties.hot.ConfigurationProperty
		{

			public SyntheticUserNameProperty(string name, string defaultValue, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
				: base(name, defaultValue, null, null, true, true, feedback, module, localizer)
			{ }

			public override void set_Renamed(Object value)
			{
				// Prefixed the same way as the header names, so it can be looked up in the same
				// parameter map.
				sSyntheticUserParameterName = "httprequest.header." + (string)value;
			}
		}

		private class SyntheticNodeNameProperty : com.melsabex.util.properties.hot.ConfigurationProperty
		{

			public SyntheticNodeNameProperty(string name, string defaultValue, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
				: base(name, defaultValue, null, null, true, true, feedback, module, localizer)
			{ }

			public override bool validate(Object value)
			{
				// Values that are not valid metric paths are rejected.
				return MetricPathUtils.isValidMetricPath((string)value);
			}

			public override void set_Renamed(Object value)
			{
				sSyntheticNodeName = (string)value;
			}
		}

		private class NonSyntheticNodeNameProperty : com.melsabex.util.properties.hot.ConfigurationProperty
		{

			public NonSyntheticNodeNameProperty(string name, string defaultValue, IModuleFeedbackChannel feedback, Module module, IStringLocalizer localizer)
				: base(name, defaultValue, null, null, true, true, feedback, module, localizer)
			{ }

			public override bool validate(Object value)
			{
				// Same rule as the synthetic node name: only valid metric paths are accepted.
				return MetricPathUtils.isValidMetricPath((string)value);
			}

			public override void set_Renamed(Object value)
			{
				sNonSyntheticNodeName = (string)value;
			}
		}

	}

}
