/*
 * Builds business-definition parameters on demand from a per-request data map and caches them.
 * get_Renamed first checks the inherited hash map. On a miss, getBizParameterByType reads the
 * request entry for that type and wraps it in a BizParameter, and the result is cached. A miss is
 * cached as the kNullResult sentinel, so the same absent type is not rebuilt, while callers still
 * receive null. put is ignored, so contents come only from the request map.
 */
namespace com.melsabex.introscope.agent.bizdef {
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.introscope.agent.bizdef.adt;
	using com.melsabex.introscope.agent.bizdef.constants;
	using com.melsabex.introscope.agent.bizdef.parameters;
	using com.melsabex.introscope.agent.bizdef.types;
	using com.melsabex.introscope.agent.urlgroup;
	using com.melsabex.introscope.agent.servletheaderdecorator.common;
	using com.melsabex.introscope.spec.agent.beans.bizdef;
	using com.melsabex.util.feedback;
	using com.melsabex.util.text;
	
	public class LazyBizParameterSetMap : HashMapGlue, IBizParameterSet {
		private void InitBlock() {
			// The sentinel is created per instance, so the identity check in get_Renamed
			// recognizes only this map's own sentinel.
			kNullResult = new AnonymousClassIBizParameter(this);
		}

		/// <summary>
		/// Null-object IBizParameter that serves only as a cached marker for types with no data;
		/// every accessor returns null except getName.
		/// </summary>
		public class AnonymousClassIBizParameter : IBizParameter {
			private void InitBlock(LazyBizParameterSetMap enclosingInstance) {
				this.enclosingInstance = enclosingInstance;
			}
			private LazyBizParameterSetMap enclosingInstance;
			public LazyBizParameterSetMap Enclosing_Instance {
				get {
					return enclosingInstance;
				}
				
			}
			virtual public string getName() {
				return "null";
			}
			virtual public IBizParameterType getType() {
				return null;
			}
			virtual public string getValue() {
				return null;
			}
			virtual public string getValue(string key) {
				return null;
			}
			virtual public CaseSensitiveMap getValues() {
				return null;
			}
			public AnonymousClassIBizParameter(LazyBizParameterSetMap enclosingInstance) {
				InitBlock(enclosingInstance);
			}
		}
		internal IBizParameter kNullResult;
		
		
		private MapGlue lazyMap;
		private IAgent fAgent;
		private IStringLocalizer fLocalizer;
		private IModuleFeedbackChannel fFeedback;
		private IBizDefSupportBean fSupport;
		/// <summary>
		/// Read once in the constructor, so later changes to verbosity are not seen by this
		/// instance.
		/// </summary>
		private bool fIsVerboseEnabled;
		
		public LazyBizParameterSetMap(IBizDefSupportBean support,
				MapGlue lazyMap, IAgent agent) {
			InitBlock();
			fSupport = support;
			this.lazyMap = lazyMap;
			fAgent = agent;
			// The agent must be non-null and supply feedback and localizer objects, since both are
			// used immediately.
			fFeedback = fAgent.IAgent_getModuleFeedback();
			fLocalizer = fAgent.IAgent_getStringLocalizer();
			fIsVerboseEnabled =
				fFeedback.isVerboseEnabled(KBizConstants.kBizDefModule);
		}
		
		public void put(IBizParameterType type, IBizParameter parameter) {
			// Do nothing. The lazy map calculates new parameter sets automatically
			// on every request.
		}
		
		public IBizParameter get_Renamed(IBizParameterType type) {
			IBizParameter parameter = (IBizParameter)base.getValue(type);
			// There are three cases: with no cache entry the value is built and cached, the
			// sentinel means an earlier build found nothing, and anything else is returned as
			// cached.
			if (parameter == null) {
				parameter = getBizParameterByType(type);
				if (parameter == null) {
					parameter = kNullResult;
					// Caching the sentinel rather than nothing stops later lookups of the same
					// type from rereading the request map.
					base.put(type, (object)parameter);
					return null;
				} else {
					base.put(type, (object)parameter);
					return parameter;
				}
			} else if (parameter == kNullResult) {
				return null;
			}
			return parameter;
		}
		
		private IBizParameter getBizParameterByType(IBizParameterType type) {
			// Types are compared with ==, which is reference equality on these interface values,
			// so the argument matches only when it is the very object getInstance returns.
			if (type == BizDefType.getInstance(
					KBizConstants.kBizHttpPathType)) {
				// The path parameter is built from the request map's URL entry and is named
				// "Path".
				string parameter = (string)lazyMap.getValue(KBizConstants.kBizHttpURLType);
				if (parameter != null) {
					BizParameter wrapper = new BizParameter(
						KBizConstants.kBizHttpPathName,
						parameter,
						type);
					// Each successful build logs a localized notice followed by the wrapper's
					// text, but only when verbose feedback was on at construction.
					if (fIsVerboseEnabled) {
						fFeedback.verbose(
							KBizConstants.kBizDefModule,
							fLocalizer.IStringLocalizer_getLocalizedString(
								"BizDef_Added_BizParameterSet"));
						fFeedback.verbose(
							KBizConstants.kBizDefModule,
							wrapper.ToString());
					}
					return wrapper;
				} else {
					return null;
				}
			}
			
			if (type == BizDefType.getInstance(
					KBizConstants.kBizHttpServerType)) {
				// Host and port come from fixed request-map keys and are stored as single string
				// values.
				string parameter = (string)lazyMap.getValue("Server Name");
				if (parameter != null) {
					BizParameter wrapper = new BizParameter(
						KBizConstants.kBizHttpServerName,
						parameter,
						type);
					if (fIsVerboseEnabled) {
						fFeedback.verbose(
							KBizConstants.kBizDefModule,
							fLocalizer.IStringLocalizer_getLocalizedString(
								"BizDef_Added_BizParameterSet"));
						fFeedback.verbose(
							KBizConstants.kBizDefModule,
							wrapper.ToString());
					}
					return wrapper;
				} else {
					return null;
				}
			}
			if (type == BizDefType.getInstance(
					KBizConstants.kBizHttpPortType)) {
				string parameter = (string)lazyMap.getValue("Server Port");
				if (parameter != null) {
					BizParameter wrapper = new BizParameter(
						KBizConstants.kBizHttpPortName,
						parameter,
						type);
					if (fIsVerboseEnabled) {
						fFeedback.verbose(
							KBizConstants.kBizDefModule,
							fLocalizer.IStringLocalizer_getLocalizedString(
								"BizDef_Added_BizParameterSet"));
						fFeedback.verbose(
							KBizConstants.kBizDefModule, wrapper.ToString());
					}
					return wrapper;
				} else {
					return null;
				}
			}
			if (type == BizDefType.getInstance(KBizConstants.kBizHttpUrlQueryType)) {
				string queryStringParamsstring = (string)lazyMap.getValue("URL Query");
				if (queryStringParamsstring != null) {
					MapGlue parameters = new HashMapGlue();
					// The query string is split into a name-to-value map using US-ASCII decoding;
					// this wrapper holds a map rather than one string, and it has no name.
					TomcatUtil.parseParameters(parameters,
						queryStringParamsstring, "US-ASCII");
				    BizParameter wrapper = new BizParameter((string)null,
				        CaseSensitiveMap.getInstance(parameters),
				        type);
					if (fIsVerboseEnabled) {
						fFeedback.verbose(
							KBizConstants.kBizDefModule,
							fLocalizer.IStringLocalizer_getLocalizedString(
								"BizDef_Added_BizParameterSet"));
						fFeedback.verbose(
							KBizConstants.kBizDefModule,
							wrapper.ToString());
					}
					return wrapper;
				} else {
					return null;
				}
			} else if (type == BizDefType.getInstance(
					KBizConstants.kBizHttpPostParamType)) {
				object url = lazyMap.getValue(KBizConstants.kBizHttpURLType);
				// POST data is offered only when the support bean does not veto the request URL; a
				// vetoed URL yields null, and the sentinel is cached.
				if (!fSupport.isVetoedPostURI(url)) {
					// The request map must hold a MapGlue under this key, or the cast throws.
					MapGlue postParams = (MapGlue)lazyMap.getValue(
						"introscope.agent.HttpServletTracer.postParameters");
					if (postParams != null) {
					    BizParameter wrapper = new BizParameter((string)null,
					        CaseSensitiveMap.getInstance(postParams),
					        type);
						if (fIsVerboseEnabled) {
							fFeedback.verbose(
								KBizConstants.kBizDefModule,
								fLocalizer.IStringLocalizer_getLocalizedString(
									"BizDef_Added_BizParameterSet"));
							fFeedback.verbose(
								KBizConstants.kBizDefModule,
								wrapper.ToString());
						}
						return wrapper;
					}
				}
				return null;
			} else if (type == BizDefType.getInstance(
					KBizConstants.kBizHttpCookieType)) {
				MapGlue cookieParams = (MapGlue)lazyMap.getValue(
					"introscope.agent.HttpServletTracer.cookieParameters");
				if (cookieParams != null) {
				    BizParameter wrapper = new BizParameter((string)null,
				        CaseSensitiveMap.getInstance(cookieParams),
				        type);
					if (fIsVerboseEnabled) {
						fFeedback.verbose(
							KBizConstants.kBizDefModule,
							fLocalizer.IStringLocalizer_getLocalizedString(
								"BizDef_Added_BizParameterSet"));
						fFeedback.verbose(
							KBizConstants.kBizDefModule,
							wrapper.ToString());
					}
					return wrapper;
				} else {
					return null;
				}
			} else if (type == BizDefType.getInstance(
					KBizConstants.kBizHttpHeaderType)) {
				MapGlue headerParams = (MapGlue)lazyMap.
					getValue("introscope.agent.HttpServletTracer.headerParameters");
				if (headerParams != null) {
				    BizParameter wrapper = new BizParameter((string)null,
				        CaseSensitiveMap.getInstance(headerParams),
				        type);
					if (fIsVerboseEnabled) {
						fFeedback.verbose(
							KBizConstants.kBizDefModule,
							fLocalizer.IStringLocalizer_getLocalizedString(
								"BizDef_Added_BizParameterSet"));
						fFeedback.verbose(
							KBizConstants.kBizDefModule,
							wrapper.ToString());
					}
					return wrapper;
				} else {
					return null;
				}
			} else if (type == BizDefType.getInstance(
					KBizConstants.kBizHttpXWTGName)) {
				// This branch looks up the type by kBizHttpXWTGName, whose value equals
				// kBizHttpXWTGType, and reads a map stored under the key "XWTG".
				MapGlue xwtgParams = (MapGlue)lazyMap.getValue("XWTG");
				if (xwtgParams != null) {
					BizParameter wrapper = new BizParameter((string)null,
					        CaseSensitiveMap.getInstance(xwtgParams),
					        type);
					if (fIsVerboseEnabled) {
						fFeedback.verbose(
							KBizConstants.kBizDefModule,
							fLocalizer.IStringLocalizer_getLocalizedString(
								"BizDef_Added_BizParameterSet"));
						fFeedback.verbose(
							KBizConstants.kBizDefModule, wrapper.ToString());
					}
					return wrapper;
				} else {
					return null;
				}
			} else {
				// Types with no branch here, including URL itself, always resolve to null and are
				// cached as the sentinel.
				return null;
			}
		}
		
		public int size() {
			// Counts cached entries, sentinels included, which means the distinct types looked up
			// so far rather than the parameters present in the request.
			return base.size();
		}
	}
}
