/*
 * Gathers HTTP request data for an ASP.NET transaction trace into the caller's parameter map.
 * Static setters, keyed by an application context string, build a shared LoaderContext. That
 * context holds the parameter accessors, the user-ID accessor and a fingerprint of the last
 * configuration. execute finds or wraps an HTTP context, then loadParametersWithCaching fills
 * fParams from up to four maps: basic, watched, extra and post. Each map is built once and kept in
 * the invocation's sync storage, so later calls on the same InvocationData reuse it. A change in
 * the context's fingerprint since the last check discards the cached watched map.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.@extension;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.urlgroup;
using Helper = com.melsabex.introscope.agent.common.util.Helper;
using TomcatUtil = com.melsabex.introscope.agent.servletheaderdecorator.common.TomcatUtil;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.util;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.trace.asp
{
	public class AspParameterLoader
	{
		
		
		// based on changes in ParameterLoader to get agent reload support to work ....
		private static System.String kWebAppPathSeparator = "/";
		
		/// <summary>
		/// Recognized values of the user-ID method setting; setLoadUserId compares them
		/// case-insensitively to choose which user-ID accessor to install.
		/// </summary>
		public static readonly System.String kUrlUserInfoGetValue = "HttpContext.Request.Uri.UserInfo";
		public static readonly System.String kUserIdentityGetValue = "HttpContext.User.Identity.Name";
		public static readonly System.String kHttpRequestGetHeaderValue = "HttpRequest.Headers.Get";
		public static readonly System.String kHttpSessionGetAttributeValue = "HttpContext.Session.Contents";

		
		/// <summary>
		/// Key prefixes for fAccessors entries; each setter removes only keys with its own prefix
		/// before adding new ones, so the four groups are replaced independently of each other.
		/// </summary>
		private const System.String kHeaderParametersPrefix = "header.";
		private const System.String kRequestParametersPrefix = "request.params.";
		private const System.String kRequestAttributesPrefix = "request.attrs.";
		private const System.String kSessionAttributesPrefix = "session.attrs.";
		/// <summary>
		/// Keys into the per-invocation sync storage; each names one cached map that
		/// loadParametersWithCaching stores at most once per storage, plus the config map used for
		/// change detection.
		/// </summary>
		private const System.String kServlerPArameterLoaderCacheParams = "ServletParameterLoader.cache.params";
		private const System.String kServletParameterLoaderCacheConfig = "ServletParameterLoader.cache.config";
		
		private static readonly System.Object kServlerPArameterLoaderCacheWatchedParams = "ServletParameterLoader.cache.watched";
		private static readonly System.Object kServlerPArameterLoaderCacheExtraParams = "ServletParameterLoader.cache.extra";
		private static readonly System.Object kServlerPArameterLoaderCachePostParams = "ServletParameterLoader.cache.post";
		/// <summary>
		/// Key inside the cache config map under which hasWatchParamsListChanged keeps a copy of
		/// the context's fingerprint array.
		/// </summary>
		private static readonly System.Object kLastWatchedParameterList = "LastWatchedParameterList";
		
		/// <summary>
		/// Slots of LoaderContext.fWatchedParamList; each holds the string form of the last list
		/// given to one setter, and the user-ID slot holds "method,key".
		/// </summary>
		private const int kHeaderParamIdx = 0;
		private const int kRequestParamIdx = 1;
		private const int kRequestAttrIdx = 2;
		private const int kSessionAttrIdx = 3;
		private const int kUserMethodKeyIdx = 4;
		
		private System.String fContextKey;
		/// <summary>
		/// Shared configuration for this loader's context string; it is also the lock taken while
		/// reading the accessors, the user-ID accessor and the fingerprint array.
		/// </summary>
		private LoaderContext fCurrentContext;
		private bool fDisableHttpParams;
		private bool fLoadOptionalParams = true;
		private bool fLoadExtraParams;
		private bool fLoadPostParams;
		private IModuleFeedbackChannel fFeedback;
		internal bool fDebugOut;
		/// <summary>
		/// Output map supplied by the caller; every load copies the cached maps into it with
		/// putAll, so later maps overwrite equal keys from earlier ones.
		/// </summary>
		private MapGlue fParams;
		
		// Since these are largely static methods, we need to persist a context key and session parameter loader for each context.
		// Otherwise we can't configure one context for user info by web server.
		private static HashMapGlue sContextMap = new HashMapGlue(); // <String (Application Name), LoaderContext>
		
		/// <summary>
		/// Per-application configuration shared by all loaders and static setters using the same
		/// context string; callers lock the instance while reading or changing it.
		/// </summary>
		private class LoaderContext
		{
			internal LoaderContext()
			{
				InitBlock();
			}
			internal HashMapGlue fAccessors; // <String (parameter location + name), Accessor>
			internal IUserIDAccessor fUserIdAccessor;
			/// <summary>
			/// Fingerprint of the current configuration, kWatchedParamListNum entries long; a
			/// change to any entry makes cached watched maps stale.
			/// </summary>
			internal System.String[] fWatchedParamList;
			internal System.String fCharEncoding;
			private void  InitBlock()
			{
				fWatchedParamList = new System.String[kWatchedParamListNum];
			}
		}
		
		private static readonly System.Int32 kWatchedParamListNum = 5;
		
		/// <summary>
		/// Returns the context for a name, creating it on first use with empty-string fingerprints,
		/// so the setters' Equals checks never see null, and an empty accessor map.
		/// </summary>
		private static LoaderContext getLoaderContext(System.String context)
		{
			LoaderContext ctx = null;
			
			lock (sContextMap)
			{
				ctx = (LoaderContext) sContextMap.getValue( context);
				if (ctx == null)
				{
					ctx = new LoaderContext();
					for (int idx = 0; idx < AspParameterLoader.kWatchedParamListNum; idx++)
					{
						ctx.fWatchedParamList[idx] = "";
					}
					ctx.fAccessors = new HashMapGlue();
					sContextMap.put(context, ctx);
				}
			}
			
			return ctx;
		}
		
		/// <summary>
		/// Binds the loader to the shared configuration of its context; the debug flag is read once
		/// here, so later changes to the channel's debug level don't reach this instance.
		/// </summary>
		public AspParameterLoader(IModuleFeedbackChannel feedback, System.String context, MapGlue aspParams)
		{
			fFeedback = feedback;
			fParams = aspParams;
			fDebugOut = feedback.isDebugEnabled();
			
			fContextKey = context;
			fCurrentContext = getLoaderContext(context);
		}
		
		/// <summary>
		/// When set, the basic map holds only the URL, and loading stops after the basic map.
		/// </summary>
		public virtual void  setDisableHttpParams(bool b)
		{
			fDisableHttpParams = b;
		}
		/// <summary>
		/// Controls HTTP method, referrer and scheme in the basic map; on by default.
		/// </summary>
		public virtual void  setLoadOptionalParams(bool b)
		{
			fLoadOptionalParams = b;
		}
		/// <summary>
		/// Enables the extra map of all request headers and cookies.
		/// </summary>
		public virtual void  setLoadExtraParams(bool b)
		{
			fLoadExtraParams = b;
		}
		/// <summary>
		/// Enables the form map, which is still loaded only when the cached HTTP Method is exactly
		/// "POST".
		/// </summary>
		public virtual void  setLoadPostParams(bool b)
		{
			fLoadPostParams = b;
		}
		
		/// <summary>
		/// Stores the encoding on the shared context under its lock; it applies to every loader
		/// using that context string.
		/// </summary>
		public static void  setCharEncoding(IModuleFeedbackChannel feedback, System.String context, System.String charencoding)
		{
			LoaderContext ctx = getLoaderContext(context);
			lock (ctx)
			{
				ctx.fCharEncoding = charencoding;
			}
		}
		
		/// <summary>
		/// Removes entries through the iterator, so the entry set can be changed while it is being
		/// walked.
		/// </summary>
		private static void  removeAccessors(LoaderContext ctx, System.String prefix)
		{
			IteratorGlue it = ctx.fAccessors.entrySet().iterator();
			while (it.hasNext())
			{
				MapEntryGlue e = (MapEntryGlue) it.next();
				System.String key = (System.String) e.getKey();
				if (key.StartsWith(prefix))
				{
					it.remove();
				}
			}
		}
		
		/// <summary>
		/// A null or empty string leaves the previous header configuration in place; otherwise the
		/// comma-separated list is split and passed on.
		/// </summary>
		public static void  setLoadHeaderParams(IModuleFeedbackChannel feedback, System.String context, System.String paramList)
		{
			if (paramList != null && paramList.Length > 0)
			{
				setLoadHeaderParams(feedback, context, StringUtils.parseList(paramList, ","));
			}
		}
		/// <summary>
		/// Rebuilds the header accessors only when the list's string form differs from the stored
		/// one. For example, passing "a,b" twice rebuilds them only the first time. Each name gets
		/// the key "header.&lt;name&gt;".
		/// </summary>
		public static void  setLoadHeaderParams(IModuleFeedbackChannel feedback, System.String context, System.String[] params_Renamed)
		{
			LoaderContext ctx = getLoaderContext(context);
			
			bool debugOut = feedback.isDebugEnabled();
			System.String newWatchedParams = SupportClass.CollectionToString(ArraysGlue.asList(params_Renamed));
			
			lock (ctx)
			{
				// An unchanged list keeps the existing accessors and skips the debug log.
				if ((ctx.fWatchedParamList[kHeaderParamIdx]).Equals(newWatchedParams))
					return ;
				
				ctx.fWatchedParamList[kHeaderParamIdx] = newWatchedParams;
				
				if (debugOut)
				{
					feedback.debug(kModule, "Using headers: " + newWatchedParams);
				}
				
				// Old header accessors are removed first, so names dropped from the list stop
				// being collected.
				removeAccessors(ctx, kHeaderParametersPrefix);
				
				if (params_Renamed != null && params_Renamed.Length != 0)
				{
					for (int i = 0; i < params_Renamed.Length; i++)
					{
						ctx.fAccessors.put(kHeaderParametersPrefix + params_Renamed[i], new GetHeaderAccessor(params_Renamed[i]));
					}
				}
			}
		}
		
		/// <summary>
		/// A null or empty string is ignored; otherwise the comma-separated list is split and
		/// passed on.
		/// </summary>
		public static void  setLoadRequestParams(IModuleFeedbackChannel feedback, System.String context, System.String paramList)
		{
			if (paramList != null && paramList.Length > 0)
			{
				setLoadRequestParams(feedback, context, StringUtils.parseList(paramList, ","));
			}
		}
		/// <summary>
		/// Same replace-on-change steps as the header setter, for request parameters under the
		/// "request.params." prefix.
		/// </summary>
		public static void  setLoadRequestParams(IModuleFeedbackChannel feedback, System.String context, System.String[] params_Renamed)
		{
			bool debugOut = feedback.isDebugEnabled();
			LoaderContext ctx = getLoaderContext(context);
			
			lock (ctx)
			{
				System.String reqParams = SupportClass.CollectionToString(ArraysGlue.asList(params_Renamed));
				if ((ctx.fWatchedParamList[kRequestParamIdx]).Equals(reqParams))
					return ;
				
				ctx.fWatchedParamList[kRequestParamIdx] = reqParams;
				
				if (debugOut)
				{
					feedback.debug(kModule, "Using request parameters: " + reqParams);
				}
				
				removeAccessors(ctx, kRequestParametersPrefix);
				
				if (params_Renamed != null && params_Renamed.Length != 0)
				{
					for (int i = 0; i < params_Renamed.Length; i++)
					{
						ctx.fAccessors.put(kRequestParametersPrefix + params_Renamed[i], new RequestGetParameterAccessor(params_Renamed[i]));
					}
				}
			}
		}
		
		/// <summary>
		/// A null or empty string is ignored; otherwise the comma-separated list is split and
		/// passed on.
		/// </summary>
		public static void  setLoadRequestAttributes(IModuleFeedbackChannel feedback, System.String context, System.String attrList)
		{
			if (attrList != null && attrList.Length > 0)
			{
				setLoadRequestAttributes(feedback, context, StringUtils.parseList(attrList, ","));
			}
		}
		/// <summary>
		/// Same replace-on-change steps as the header setter, for request attributes under the
		/// "request.attrs." prefix.
		/// </summary>
		public static void setLoadRequestAttributes(IModuleFeedbackChannel feedback, System.String context, System.String[] attrs)
		{
			bool debugOut = feedback.isDebugEnabled();
			LoaderContext ctx = getLoaderContext(context);
			
			lock (ctx)
			{
				System.String reqAttrs = SupportClass.CollectionToString(ArraysGlue.asList(attrs));
				if ((ctx.fWatchedParamList[kRequestAttrIdx]).Equals(reqAttrs))
					return ;
				
				ctx.fWatchedParamList[kRequestAttrIdx] = reqAttrs;
				
				if (debugOut)
				{
					feedback.debug(kModule, "Using request attributes: " + reqAttrs);
				}
				
				removeAccessors(ctx, kRequestAttributesPrefix);
				
				if (attrs != null && attrs.Length != 0)
				{
					for (int i = 0; i < attrs.Length; i++)
					{
						ctx.fAccessors.put(kRequestAttributesPrefix + attrs[i], new RequestGetAttributeAccessor(attrs[i]));
					}
				}
			}
		}
		
		/// <summary>
		/// A null or empty string is ignored; otherwise the comma-separated list is split and
		/// passed on.
		/// </summary>
		public static void setLoadSessionAttributes(IModuleFeedbackChannel feedback, System.String context, System.String attrList)
		{
			if (attrList != null && attrList.Length > 0)
			{
				setLoadSessionAttributes(feedback, context, StringUtils.parseList(attrList, ","));
			}
		}
		/// <summary>
		/// Same replace-on-change steps as the header setter, for session attributes under the
		/// "session.attrs." prefix.
		/// </summary>
		public static void setLoadSessionAttributes(IModuleFeedbackChannel feedback, System.String context, System.String[] attrs)
		{
			bool debugOut = feedback.isDebugEnabled();
			LoaderContext ctx = getLoaderContext(context);
			
			lock (ctx)
			{
				System.String sessionAttrs = SupportClass.CollectionToString(ArraysGlue.asList(attrs));
				if ((ctx.fWatchedParamList[kSessionAttrIdx]).Equals(sessionAttrs))
					return ;
				
				ctx.fWatchedParamList[kSessionAttrIdx] = sessionAttrs;
				
				if (debugOut)
				{
					feedback.debug(kModule, "Using session attributes: " + sessionAttrs);
				}
				
				removeAccessors(ctx, kSessionAttributesPrefix);
				
				if (attrs != null && attrs.Length != 0)
				{
					for (int i = 0; i < attrs.Length; i++)
					{
						ctx.fAccessors.put(kSessionAttributesPrefix + attrs[i], new SessionGetAttributeAccessor(attrs[i]));
					}
				}
			}
		}
		/// <summary>
		/// Chooses the user-ID accessor for a context. A repeated method and key pair does nothing.
		/// A null method, an unknown method, or a header or session method without a key installs
		/// NoUserIDAccessor, which yields no user ID.
		/// </summary>
		public static void setLoadUserId(IModuleFeedbackChannel feedback, System.String context, System.String userIDMethod, System.String key)
		{
			bool debugOut = feedback.isDebugEnabled();
			LoaderContext ctx = getLoaderContext(context);

			lock (ctx)
			{
				IUserIDAccessor userIdAccessor = null;
				System.Text.StringBuilder configChangeKey = new System.Text.StringBuilder();
				if (userIDMethod != null)
				{
					configChangeKey.Append(userIDMethod);
				}
				// The comma keeps pairs apart: method "ab" with no key gives "ab,", while method
				// "a" with key "b" gives "a,b".
				configChangeKey.Append(",");
				if (key != null)
				{
					configChangeKey.Append(key);
				}
				System.String configKeyString = configChangeKey.ToString();
				if ((ctx.fWatchedParamList[kUserMethodKeyIdx]).Equals(configKeyString))
				{
					return ;
				}
				ctx.fWatchedParamList[kUserMethodKeyIdx] = configKeyString;
				
				if (userIDMethod == null)
				{
					userIdAccessor = new NoUserIDAccessor();
					feedback.warn(com.melsabex.util.text.StringLocalizerHandle.getStringLocalizer().IStringLocalizer_getLocalizedString("Agent_Transaction_Trace_UserID_Not_Configured"));
				}
				else if (StringGlue.equalsIgnoreCase(userIDMethod, kUrlUserInfoGetValue))
				{
					userIdAccessor = new UrlUserInfoUserIDAccessor();
				}
				else if (StringGlue.equalsIgnoreCase(userIDMethod, kUserIdentityGetValue))
				{
					userIdAccessor = new ContextIdentityUserIDAccessor();
				}
				else if (StringGlue.equalsIgnoreCase(userIDMethod, kHttpRequestGetHeaderValue))
				{
					if (key == null)
					{
						userIdAccessor = new NoUserIDAccessor();
						feedback.error("Agent_Transaction_Trace_UserID_Missing_Key");
					}
					else
					{
						userIdAccessor = new GetHeaderUserIDAccessor(key);
					}
				}
				else if (StringGlue.equalsIgnoreCase(userIDMethod, kHttpSessionGetAttributeValue))
				{
					if (key == null)
					{
						userIdAccessor = new NoUserIDAccessor();
						feedback.error("Agent_Transaction_Trace_UserID_Missing_Key");
					}
					else
					{
						userIdAccessor = new SessionGetAttributeUserIdAccessor(key);
					}
				}
				else
				{
					userIdAccessor = new NoUserIDAccessor();
					feedback.error("Agent_Transaction_Trace_UserID_Unknown_Method");
				}
				
				ctx.fUserIdAccessor = userIdAccessor;
			}
		}
		
		/// <summary>
		/// Looks for the HTTP context first in the first invocation parameter, then in an
		/// HttpContext property of the invoked object. A System.Web.HttpContext is wrapped
		/// directly. Anything else, null included, goes to the extension factory for a wrapper.
		/// Parameters are loaded only when a wrapper results.
		/// </summary>
		public void execute(InvocationData data)
		{
			//NEST version uses InvocationData instead of System.Web.HttpContext - irritating but works.
			System.Object httpContext = null;
			
			if (data.hasInvocationParametersAvailable() && data.getInvocationParameterCount() > 0)
			{
				//calling tracer does not implement IHttpContextWrapper directly...therefore nest conversion to http context object necessary
				httpContext = Helper.GetHttpContext(data.getInvocationParameterAsObject(0));
			}

            if (httpContext == null)
                httpContext = ReflectionUtil.GetProperty(data.getInvocationObject(), new string[] { "HttpContext" });

			ExtensionAdministrator extAdmin = data.getAgent().IAgent_getExtensionAdministrator();
			IHttpContextWrapper context = httpContext is System.Web.HttpContext ? new SystemWebHttpContextWrapper((System.Web.HttpContext) httpContext) : extAdmin.CreateExtensionInstance<IHttpContextWrapper>(
				"melsabex.MVC", "com.melsabex.introscope.agent.MVC.HttpContextWrapper", new System.Object[] { data.getAgent(), httpContext });
			if(context!=null){
				loadParametersWithCaching(data,context);
			}
		}
		
		/// <summary>
		/// Overload for callers that already hold a wrapper; a null wrapper loads nothing.
		/// </summary>
		public void execute(InvocationData data, IHttpContextWrapper context)
		{
			if (context != null)
			{
				loadParametersWithCaching(data, context);
			}
		}
		
		/// <summary>
		/// The first locked block gets or creates the storage and decides which maps must be
		/// rebuilt. Maps are then built outside the lock. Each is stored only if no other thread
		/// stored one meanwhile, but this call still copies its own freshly built map.
		/// </summary>
		private void loadParametersWithCaching(InvocationData data, IHttpContextWrapper context)
		{
			//optimization for calculate the static params once only
			//get the static synchronized cache for a request
			MapGlue synchronizedCache = null;
			
			// see if cached param loading has even changed since last call
			MapGlue cachedConfig = null;
			bool hasCachedParams = false;
			MapGlue cachedParams = null;
			bool hasCachedWatchedParams = false;
			MapGlue cachedWatchedParams = null;
			bool hasCachedExtraParams = false;
			MapGlue cachedExtraParams = null;
			bool hasCachedPostParams = false;
			MapGlue cachedPostParams = null;
			
			//synchronized on data (contained within requet) keeping to a minimum for contetion and deadlock risks
			lock (data)
			{
				// The sync storage is created lazily on the first call for this InvocationData and
				// reused by every later call on it.
				synchronizedCache = (MapGlue) data.getSyncStorage();
				if (synchronizedCache == null)
				{
					synchronizedCache = new HashMapGlue( 8);
					data.setSyncStorage(synchronizedCache);
				}
				
				cachedConfig = (MapGlue)synchronizedCache.getValue(kServletParameterLoaderCacheConfig);
				
				if (cachedConfig == null)
				{
					cachedConfig = new HashMapGlue(3);
					synchronizedCache.put(kServletParameterLoaderCacheConfig, cachedConfig);
				}
				
				cachedParams = (MapGlue)synchronizedCache.getValue(kServlerPArameterLoaderCacheParams);
				
				// A cached basic map is thrown away when areOptionalParamsNeeded says it lacks
				// values the current flags require. For example, a map built with HTTP params
				// disabled has no Server Port.
				if (cachedParams != null && areOptionalParamsNeeded(cachedParams))
				{
					synchronizedCache.put(kServlerPArameterLoaderCacheParams, null);
					cachedParams = null;
				}
				hasCachedParams = cachedParams != null;
				
				cachedWatchedParams = (MapGlue)synchronizedCache.getValue(kServlerPArameterLoaderCacheWatchedParams);
				
				// This check also saves the current fingerprint, so after a configuration change
				// the watched map is rebuilt once and then reused.
				if (hasWatchParamsListChanged(cachedConfig))
				{
					synchronizedCache.put(kServlerPArameterLoaderCacheWatchedParams, null);
					cachedWatchedParams = null;
				}
				hasCachedWatchedParams = cachedWatchedParams != null;
				
				// Extra and post caches are read only when their flags are on; otherwise their
				// flags stay false and those sections are skipped later.
				if (fLoadExtraParams)
				{
					cachedExtraParams = (MapGlue)synchronizedCache.getValue(kServlerPArameterLoaderCacheExtraParams);
					
					hasCachedExtraParams = cachedExtraParams != null;
				}
				
				if (fLoadPostParams)
				{
					cachedPostParams = (MapGlue)synchronizedCache.getValue(kServlerPArameterLoaderCachePostParams);
					
					hasCachedPostParams = cachedPostParams != null;
				}
			}
			
			// preload params if necessary
			if (!hasCachedParams)
			{
				// since cached_params map may be modified concurrently
				// by another thread, store the effective map in a new variable
				cachedParams = new HashMapGlue();
				
				addParameters(cachedParams, data, context);

				lock (data)
				{
					MapGlue tstValue = (MapGlue) synchronizedCache.getValue(kServlerPArameterLoaderCacheParams);
					if (tstValue == null)
					{
						synchronizedCache.put(kServlerPArameterLoaderCacheParams, cachedParams);
					}
				}
			}
			
			// The basic map is always copied, even when HTTP params are disabled.
			fParams.putAll(cachedParams);
			
			// With HTTP params disabled, nothing beyond the basic map is loaded.
			if (fDisableHttpParams)
			{
				return ;
			}
			
			// preload watched params if necessary
			if (!hasCachedWatchedParams)
			{
				// since cached_watched_params map may be modified concurrently
				// by another thread, store the effective map in a new variable
				cachedWatchedParams = new HashMapGlue();
				
				addWatchedParameters(cachedWatchedParams, context);
				
				lock (data)
				{
					MapGlue tstValue = (MapGlue) synchronizedCache.getValue(kServlerPArameterLoaderCacheWatchedParams);
					if (tstValue == null)
					{
						synchronizedCache.put(kServlerPArameterLoaderCacheWatchedParams, cachedWatchedParams);
					}
				}
			}
			fParams.putAll(cachedWatchedParams);
			
			// extra config params are optional
			if (fLoadExtraParams)
			{
				if (!hasCachedExtraParams)
				{
					cachedExtraParams = new HashMapGlue();
					
					addExtraParameters(cachedExtraParams, context);
					
					lock (data)
					{
						MapGlue tstValue = (MapGlue) synchronizedCache.getValue(kServlerPArameterLoaderCacheExtraParams);
						if (tstValue == null)
						{
							synchronizedCache.put(kServlerPArameterLoaderCacheExtraParams, cachedExtraParams);
						}
					}
				}
				fParams.putAll(cachedExtraParams);
			}
			
			// post params are optional
			if (fLoadPostParams)
			{
				// The method comes from the basic map, which holds it only when optional params
				// were loaded; without it, no post parameters are added.
				System.String requestMethod = (System.String) cachedParams.getValue("HTTP Method");
				// only in case of HTTP POST..
				if (requestMethod != null && requestMethod.Equals("POST"))
				{
					if (!hasCachedPostParams)
					{
						cachedPostParams = new HashMapGlue();
						
						addPostParameters(cachedPostParams, context);
						
						lock (data)
						{
							MapGlue tstValue = (MapGlue) synchronizedCache.getValue(kServlerPArameterLoaderCachePostParams);
							if (tstValue == null)
							{
								synchronizedCache.put(kServlerPArameterLoaderCachePostParams, cachedPostParams);
							}
						}
					}
					fParams.putAll(cachedPostParams);
				}
			}
		}
		
		/// <summary>
		/// Builds the basic map. With HTTP params disabled, the request is taken without adding the
		/// context path, and only the URL is stored. Otherwise it also adds application name and
		/// context path, query, server port, CorGUID, server name and session ID. Method, referrer
		/// and scheme are added only when optional params are on.
		/// </summary>
		private void  addParameters(MapGlue cachedParams, InvocationData data, IHttpContextWrapper context)
		{
			// context path, url and query string
			IHttpRequestWrapper request;
			if (!fDisableHttpParams)
			{
				request = addContextPath(cachedParams, context);
			}
			else
			{
				request = context.Request;
			}
			
			if (request != null)
			{
				addURL(cachedParams, request);
				if (!fDisableHttpParams)
				{
					if (fLoadOptionalParams)
					{
						addHttpMethod(cachedParams, request);
						addReferingURLHeader(cachedParams, request);
					}
					System.Uri uri = addURLQuery(cachedParams, request);
					if (uri != null)
					{
						if (fLoadOptionalParams)
						{
							addScheme(cachedParams, uri);
						}
						addServerPort(cachedParams, uri);
					}
				}
			}
			// get server name
			if (!fDisableHttpParams)
			{
				addCorGUID(cachedParams, data);
				addServerName(cachedParams, context);
				addSessionID(cachedParams, context);
			}
		}
		
		/// <summary>
		/// Stores the formatted application path under both "Application Name" and "Context Path".
		/// Returns the request even when the path is null, and null only when there is no request.
		/// </summary>
		private IHttpRequestWrapper addContextPath(MapGlue cachedParams, IHttpContextWrapper context)
		{
			IHttpRequestWrapper request = context.Request;
			if (request == null)
			{
				return null;
			}
			
			System.String path = request.ApplicationPath;
			if (path != null)
			{
				path = AspApplicationNameLoader.formatApplicationName(path);
				cachedParams.put("Application Name", path);
				cachedParams.put("Context Path", path);
			}
			return request;
		}
		
		private void  addURL(MapGlue cachedParams, IHttpRequestWrapper request)
		{
			System.String urlString = request.Path;
			if (urlString != null)
			{
				cachedParams.put("URL", urlString);
			}
		}
		
		private void  addHttpMethod(MapGlue cachedParams, IHttpRequestWrapper request)
		{
			System.String method = request.HttpMethod;
			if (method != null)
			{
				cachedParams.put("HTTP Method", method);
			}
		}
		
		/// <summary>
		/// Checked for null before ToString, since a request without a Referer header has no
		/// referrer Uri.
		/// </summary>
		private void  addReferingURLHeader(MapGlue cachedParams, IHttpRequestWrapper request)
		{
			if(request.UrlReferrer == null)
				return;
            System.String headerString = request.UrlReferrer.ToString();
			if (headerString != null)
			{
				cachedParams.put("Refering URL", headerString);
			}
		}
		
		/// <summary>
		/// Drops the leading '?' of Uri.Query, so "?a=1" is stored as "a=1", and an empty query is
		/// not stored. Returns the Uri so the caller can add scheme and port, or null when the
		/// request has no Url.
		/// </summary>
		private System.Uri addURLQuery(MapGlue cachedParams, IHttpRequestWrapper request)
		{
			System.Uri uri = request.Url;
			if (uri == null)
			{
				return null;
			}
			System.String query = uri.Query;
			if (query != null)
			{
				if (query.Length > 1)
				{
					query = query.Substring(1);
				}
				if (!query.Equals(""))
				{
					cachedParams.put("URL Query", query);
				}
			}
			return uri;
		}
		
		private void  addScheme(MapGlue cachedParams, System.Uri uri)
		{
			System.String scheme = uri.Scheme;
			if (scheme != null)
			{
				cachedParams.put("Scheme", scheme);
			}
		}
		
		/// <summary>
		/// Stored as a string; for a URI without an explicit port, Uri.Port is the scheme's
		/// default, such as 80 for http. areOptionalParamsNeeded checks for this entry.
		/// </summary>
		private void  addServerPort(MapGlue cachedParams, System.Uri uri)
		{
			int port = uri.Port;
			cachedParams.put("Server Port", port.ToString());
		}
		
		private void  addServerName(MapGlue cachedParams, IHttpContextWrapper context)
		{
			IHttpServerWrapper server = context.Server;
			if (server != null)
			{
				System.String machineName = server.MachineName.ToString();
				if (machineName != null)
				{
					cachedParams.put("Server Name", machineName);
				}
			}
		}
		
		/// <summary>
		/// Any exception while reading the session is swallowed, so an unavailable session leaves
		/// out Session ID instead of failing the whole load.
		/// </summary>
		private void  addSessionID(MapGlue cachedParams, IHttpContextWrapper context)
		{
			try
			{
				IHttpSessionWrapper session = context.Session;
				if (session != null)
				{
					System.String ID = session.SessionID;
					cachedParams.put("Session ID", ID);
				}
			}
			catch
			{
			}
		}
		
		/// <summary>
		/// Runs under the context lock, so setLoadUserId can't swap the accessor mid-call; a null
		/// user ID adds nothing.
		/// </summary>
		private void  addUserInfo(MapGlue cachedParams, IHttpContextWrapper context)
		{
			lock (fCurrentContext)
			{
				if (fCurrentContext.fUserIdAccessor != null)
				{
					System.String userId = fCurrentContext.fUserIdAccessor.IUserIDAccessor_accessUserID(context);
					if (userId != null)
					{
						cachedParams.put("User ID", userId);
					}
				}
			}
		}
		
		/// <summary>
		/// Copies the value held in the invocation data under "x-melsabex-guid", skipping null or
		/// empty values.
		/// </summary>
		private void  addCorGUID(MapGlue parameters, InvocationData data)
		{
			System.String corGUID = (System.String) data.get_Renamed("x-melsabex-guid");
			if (corGUID != null && corGUID.Length > 0)
			{
				parameters.put("CorGUID", corGUID);
			}
		}
		
		/// <summary>
		/// Compares the copy saved in the cache config with the context's current fingerprint.
		/// Returns true on the first call, when no copy exists, and after any setter changed the
		/// context. In both cases it saves a clone, so later setter writes to the shared array
		/// can't alter the saved copy.
		/// </summary>
		private bool hasWatchParamsListChanged(MapGlue cacheConfig)
		{
			System.String[] cachedWatchedParamList;
            cachedWatchedParamList = (System.String[])cacheConfig.getValue(kLastWatchedParameterList);
			bool listChanged = true;
			lock (fCurrentContext)
			{
				System.String[] watchedParamList = fCurrentContext.fWatchedParamList;
				if (cachedWatchedParamList != null && SupportClass.ArraySupport.Equals(cachedWatchedParamList, watchedParamList))
				{
					listChanged = false;
				}
				else
				{
					cacheConfig.put(AspParameterLoader.kLastWatchedParameterList, watchedParamList.Clone());
				}
			}
			return listChanged;
		}
		
		/// <summary>
		/// Decides whether a cached basic map must be rebuilt: never when HTTP params are disabled,
		/// and always when the map has no Server Port.
		/// </summary>
		private bool areOptionalParamsNeeded(MapGlue myCachedParams)
		{
			if (fDisableHttpParams)
			{
				return false; // if this makes much since...
			}
			if (myCachedParams.getValue("Server Port") == null) // behavior default parameters
			{
				return true;
			}
			if (!fLoadOptionalParams)
			{
				return false; // if needed, we have em.--Note, fLoadOprionalParams defaults to true...
			}
			if (myCachedParams.getValue("Method") == null) // there are no default settings for the rest
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Builds the watched map: the user ID first, then one value per configured accessor. Each
		/// value is stored under the name the accessor reports, not its fAccessors key. Null values
		/// are skipped.
		/// </summary>
		private void addWatchedParameters(MapGlue watchedParams, IHttpContextWrapper context)
		{
			addUserInfo(watchedParams, context);
			
			lock (fCurrentContext)
			{
                IteratorGlue it = fCurrentContext.fAccessors.entrySet().iterator();
				while (it.hasNext())
				{
					MapEntryGlue entry = (MapEntryGlue) it.next();
					IParameterAccessor accessor = (IParameterAccessor) entry.getValue();
					System.String paramValue = accessor.IParameterAccessor_accessParameter(context);
					if (paramValue != null)
					{
						System.String paramName = accessor.IParameterAcessor_getParameterName();
						watchedParams.put(paramName, paramValue);
					}
				}
			}
		}
		
		/// <summary>
		/// The extra map holds every request header and every cookie, each group in its own nested
		/// map.
		/// </summary>
		private void addExtraParameters(MapGlue cachedExtraParams, IHttpContextWrapper context)
		{
			addHeaderParamMap(cachedExtraParams, context);
			addCookieParamMap(cachedExtraParams, context);
		}
		
		
		#region Headers
		
		/// <summary>
		/// Collects every header except Cookie and Host, matched trimmed and case-insensitive, into
		/// a nested map. x-wtg-info and x-apm-bt are kept out of that map: x-apm-bt is stored as a
		/// plain string, and x-wtg-info is parsed into an "XWTG" map. Nothing is done when the
		/// nested map already exists or there is no request.
		/// </summary>
		private void addHeaderParamMap(MapGlue parameters, IHttpContextWrapper context)
		{
			MapGlue headerParams = (MapGlue)parameters.getValue("introscope.agent.HttpServletTracer.headerParameters");
			System.String tempWtgString = null;
			System.String apmBtString = null;
			
			IHttpRequestWrapper request = context.Request;
			
			if (headerParams == null && request != null)
			{
				headerParams = new HashMapGlue();
				IHttpMapWrapper headers = request.Headers;
				if (headers != null)
				{
                    System.Collections.Generic.ICollection<System.String> keys = headers.AllKeys;
                    foreach (System.String key in keys)
					{
						if (key != null && (!key.Trim().ToLower().Equals("cookie") && !key.Trim().ToLower().Equals("host")))
						{
						    System.String value_Renamed = headers.Get(key);
							if (key.Trim().ToLower().Equals("x-wtg-info"))
							{
								tempWtgString = value_Renamed;
							}
                            else if (key.Trim().ToLower().Equals("x-apm-bt"))
                            {
                                apmBtString = value_Renamed;
                            }
							else
							{
								headerParams.put(key, value_Renamed);
							}
						}
					}
				}
				
				if (tempWtgString != null)
				{
					MapGlue wtgParams = new HashMapGlue();
					
					int startIndex = 0;
					// startIndex stays positive only when the header starts with the expected
					// prefix and has text after it. A header equal to the prefix alone resets it
					// to 0, so the header is dropped.
					if (tempWtgString.ToLower().StartsWith(KBizDefConstants.kBizXWTGINFOHeaderStartValue))
					{
						startIndex += KBizDefConstants.kBizXWTGINFOHeaderStartValue.Length;
						if (startIndex < tempWtgString.Length)
							tempWtgString = tempWtgString.Substring(startIndex);
						else
							startIndex = 0;
					}
					
					if (startIndex > 0)
					{
						// The remainder is parsed with US-ASCII, and an empty result adds no XWTG
						// entry.
						TomcatUtil.parseParameters(wtgParams, tempWtgString, "US-ASCII");
						if (wtgParams != null && wtgParams.size() > 0)
						{
							parameters.put("XWTG", wtgParams);
						}
					}
				}
                
                if(apmBtString != null)
                {
                    parameters.put("x-apm-bt", apmBtString);
                }

				
				// Only a non-empty header map is added, so a request with just Cookie and Host
				// headers leaves no entry.
				if (headerParams.size() > 0)
				{
					parameters.put("introscope.agent.HttpServletTracer.headerParameters", headerParams);
				}
			}
		}
		#endregion
		
		#region Cookies
		/// <summary>
		/// Collects cookies with a non-null name and value into a nested map, added only when
		/// non-empty and only when the map is absent and a request exists.
		/// </summary>
		private void addCookieParamMap(MapGlue parameters, IHttpContextWrapper context)
		{
			MapGlue cookieParams = (MapGlue) parameters.getValue("introscope.agent.HttpServletTracer.cookieParameters");
			IHttpRequestWrapper request = context.Request;
			if (cookieParams == null && request != null)
			{
				cookieParams = new HashMapGlue();
				IHttpMapWrapper cookies = request.Cookies;
                if (cookies != null)
                {
                    System.Collections.Generic.ICollection<System.String> keys = cookies.AllKeys;
                    foreach (System.String key in keys)
                    {
                        System.String value_Renamed = cookies.Get(key);
                        if (value_Renamed != null && key != null && value_Renamed != null)
                        {
                            cookieParams.put(key, value_Renamed);
                        }
                    }
                }
                if (cookieParams.size() > 0)
				{
					parameters.put("introscope.agent.HttpServletTracer.cookieParameters", cookieParams);
				}
			}
		}
		#endregion
		
		#region Form (POST) parameters
		
		/// <summary>
		/// Collects form fields with a non-null name into a nested map; values are stored as
		/// returned, null included. The map is added only when non-empty.
		/// </summary>
		private void addPostParameters(MapGlue parameters, IHttpContextWrapper context)
		{
			MapGlue postParams = (MapGlue) parameters.getValue("introscope.agent.HttpServletTracer.postParameters");
			
			IHttpRequestWrapper request = context.Request;
			
			if (postParams == null && request != null)
			{
				postParams = new HashMapGlue();
				IHttpMapWrapper form = request.Form;
				if (form != null)
				{
                    System.Collections.Generic.ICollection<System.String> keys = form.AllKeys;
                    foreach (System.String key in keys)
                    {
                        if (key != null)
                        {
                            System.String value_Renamed = form.Get(key);
                            postParams.put(key, value_Renamed);
                        }
                    }
				}
				if (postParams.size() > 0)
				{
					parameters.put("introscope.agent.HttpServletTracer.postParameters", postParams);
				}
			}
		}
		#endregion
		
		/// <summary>
		/// Module tag the static setters pass to feedback.debug.
		/// </summary>
		internal static readonly Module kModule = new Module("AspParameterLoader");
	}
}
