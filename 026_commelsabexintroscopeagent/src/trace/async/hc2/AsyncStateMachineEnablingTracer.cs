/*
 * Records async methods whose compiler-generated state machines are not yet instrumented, and
 * builds the naming data those state machines use when traced. On trace start, an AsyncLocal cache
 * is filled with resolved formatter keys, the invoked class and method names and, in the
 * business-transaction role, business-transaction parameters. On trace finish, the state machine
 * class name (or a glob of it) is worked out and checked against a per-thread enabled set. If it
 * is not enabled, a class-identification directive is added dynamically, MoveNext is re-JITted
 * when possible, and the directive is persisted. The static helpers expose the per-thread enabled
 * set and a copy of the cache to other tracers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.MVC;
using com.melsabex.introscope.agent.probegen;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.introscope.agent.trace.asp;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.autoprobe.dotnet;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.introscope.spec.agent.beans.bizdef;

namespace com.melsabex.introscope.agent.trace.async.hc2 {

	public class AsyncStateMachineEnablingTracer : ASingleInstanceTracerFactory {
		
		/// <summary>
		/// Parameter key whose value is a comma-separated list of name formatters, loaded once in
		/// the constructor.
		/// </summary>
		public static readonly string kNameFormattersKey = "nameformatters";
		
		/// <summary>
		/// Directive prefix used when the state machine name is exact; getDirectiveEntry picks it
		/// when the name holds no "*".
		/// </summary>
		private const string dirIdentifyClassAsWithSpaceAndColon = "IdentifyClassAs: ";
		
		/// <summary>
		/// Directive prefix used when the name contains "*" and so must be matched as a pattern.
		/// </summary>
		private const string dirMatchingClassWithSpaceAndColon = "IdentifyMatchingClassesAs: ";
		
		/// <summary>
		/// Tracer group appended as the last token of every directive; defaults to
		/// "StateMachineDefaultTracing" when the "tracerGroup" parameter is null or empty.
		/// </summary>
		private string tracingFlag;
		
		/// <summary>
		/// Static and reassigned by every constructor, so all instances log through the last
		/// agent's feedback channel.
		/// </summary>
		private static IModuleFeedbackChannel logger;
		
		/// <summary>
		/// When true, the state machine name is always the glob "*&lt;Method&gt;*", and the
		/// attribute lookup is skipped.
		/// </summary>
		private bool shouldUseWildCard;
		
		private INameFormatter[] nameformatters;
		
		/// <summary>
		/// Each thread starts with its own empty set of state machine class names that are enabled
		/// for instrumentation.
		/// </summary>
		internal static readonly ThreadLocalGlue stateMachineInstrumentationSetThreadLocal = new StateMachineInstrumentationSetThreadLocal();

		/// <summary>
		/// AsyncLocal, so the map flows into async continuations of the traced call; it maps
		/// formatter keys and placeholders to resolved text.
		/// </summary>
		private static AsyncLocal<HashMapGlue> formatterCache = new AsyncLocal<HashMapGlue>();

		private static readonly com.melsabex.util.feedback.Module kModule = new com.melsabex.util.feedback.Module("AsyncStateMachineEnablingTracer");

		public const string AsyncBTParams = "Async.BT.Params";
		
		internal IBizDefSupportBean fBizDefSupport;
		
		/// <summary>
		/// Set from the "IsBTRole" parameter and forced off if the business-definition support
		/// cannot be loaded.
		/// </summary>
		private bool IsBTRole = false;

		/// <summary>
		/// For each key in "formattingKeys", formatters are tried in list order, and the first
		/// result without "{" is stored. With two formatters, where the first returns "{x}" and the
		/// second returns "Foo", the key maps to "Foo". If every result still holds "{", the key is
		/// left out.
		/// </summary>
		private void loadFormatterCache(InvocationData data) {
			String formatters = this.getParameter("formattingKeys");
			String[] formatterArray = formatters.Split(',');
			HashMapGlue cache = formatterCache.Value;
			// The cache is created on the first call in this async flow; later calls reuse it and
			// overwrite entries.
			if (cache == null) {
				cache = new HashMapGlue();
				formatterCache.Value = cache;
			}

			if (cache != null) {
				foreach (String format in formatterArray) {
					for (int j = 0; j < nameformatters.Length; j++) {
						INameFormatter formatter = nameformatters[j];
						String temp = formatter.INameFormatter_format(format, data);

						if(temp.IndexOf("{") < 0) {
							cache.put(format, temp);
							break;
						}
					}
				}
				if(this.IsBTRole)
					LoadBusinessTxnDetails(cache, data);
			} else
				logger.error(kModule, "The thread local formatter cache is null.");
		}
		
		/// <summary>
		/// Business identification runs only when the data has no true
		/// "introscope.agent.bizDefIdentified" flag. Otherwise bizTrx stays null, and nothing is
		/// added to the cache.
		/// </summary>
		private void LoadBusinessTxnDetails(HashMapGlue cache, InvocationData data) 
		{
			BooleanGlue identifiedAlready = (BooleanGlue) data.get_Renamed("introscope.agent.bizDefIdentified");
			bool debugEnabled = logger.isDebugEnabled();
			IBizTrx bizTrx = null;
			if(identifiedAlready == null || ( identifiedAlready != null && identifiedAlready.Equals(BooleanGlue.kFalse))) {
				// The HttpContext is read from the invoked object's property, falling back to the
				// current request context when that yields null.
				Object obj = com.melsabex.util.ReflectionUtil.GetProperty(data.getInvocationObject(), new String[]{"HttpContext"});
				if (obj == null) {
					obj = System.Web.HttpContext.Current;
				}
				IHttpContextWrapper httpContextWrapper = new HttpContextWrapper(data.getAgent(), obj);
				bizTrx = this.fBizDefSupport.getBusinessTransactionComponent(data, httpContextWrapper, true);
				if(bizTrx == null) {
					if(debugEnabled) {
						getModuleFeedback().debug(kModule, "LoadBusinessTxnDetails : getBusinessTransactionComponent, bizTrx is NULL");
					}
				}	else {
					// The identified transaction is also kept on the invocation data under
					// "BusinessTrxData".
					data.put("BusinessTrxData", bizTrx);
					if(debugEnabled) {
						String message = String.Format("LoadBusinessTxnDetails: key {0}", "BusinessTrxData");
						getModuleFeedback().debug(kModule, message);
					}
				}
			}

			if(bizTrx == null) 
				return;
			
			// Holds the business definition, the transaction name, a force-trace flag for
			// non-identifying transactions, and every invocation parameter whose key starts with
			// "x-apm-bt.".
			HashMapGlue bizparams = new HashMapGlue(3);
			String bizdef = bizTrx.getBizFullName();
			bizparams.put("Business Definition", bizdef);
			bizparams.put("CEM Business Transaction", bizTrx.getBizTrxName());

			if(!bizTrx.isIdentifying())
			bizparams.put("CEM Force Trace", "true");
			MapGlue attributeListing = data.getParameters();
			if(attributeListing != null) {
				Object[] keys = (Object[])attributeListing.keySet().toArray();

				for(int i = 0; i < keys.Length; i++) {
					String key = (String)keys[i];
					if(key.StartsWith("x-apm-bt.")) {
						bizparams.put(key, data.get_Renamed(key));
					}
				}
			}
			
			cache.put(AsyncBTParams, bizparams); // This is for Async BT Params
			// The full business definition name is also stored under the blame-point tracer's
			// placeholder key, so that tracer can substitute it.
			cache.put(AsyncStateMachineBlamePointTracer.BIZDEF_PLACEHOLDER, bizdef);
		}

		/// <summary>
		/// Returns a new map built from the current flow's cache, so later changes to the cache do
		/// not alter the returned map.
		/// </summary>
		public static HashMapGlue getFormatterCacheCopy() {
            return new HashMapGlue(formatterCache.Value);
        }

		/// <summary>
		/// Adds the state machine class name to the async state machine instrumentation enabled thread local collection.
		/// This class name will be used by the state machine instrumentation to determine whether this async method should be instrumented or not.
		/// </summary>
		/// <param name="className"></param>
		public static void EnableAsyncStateMachine(String className) {
			// Writes to the calling thread's set only; other threads keep their own sets.
			HashSetGlue hashSet = stateMachineInstrumentationSetThreadLocal.getValue() as HashSetGlue;
			hashSet.add(className);
		}

        /// <summary>
        /// Checks if the state machine is enabled for instrumentation by comparing the className against the enabled set of state machine class names.
        /// </summary>
        /// <param name="className"></param>
        /// <returns></returns>
		public static bool isStateMachineEnabled(String className, bool status) {
			// When status is true, className came from the attribute and is checked by exact
			// membership. Otherwise it is a glob pattern tested against every enabled name.
			HashSetGlue hashSet = stateMachineInstrumentationSetThreadLocal.getValue() as HashSetGlue;
			// A null set is only logged here.
			if (hashSet == null) {
				logger.error(kModule, "State Machine thread local set is null.");
			}
			
			if (!status) {
				Glob glob = new Glob(className);
				IteratorGlue iterator = hashSet.iterator();
				while (iterator.hasNext()) {
					if (glob.matches(iterator.next() as String))
						return true;
				}
			} else {
				return hashSet.contains(className);
			}
			return false;
		}

		class StateMachineInstrumentationSetThreadLocal : ThreadLocalGlue {
			protected override Object initialValue() {
				return new HashSetGlue();
			}
		}
		
		private AtomicInteger loggingCounter = new AtomicInteger(0);
		
		/// <summary>
		/// Reads the wildcard, role and tracer-group parameters, then loads formatters, then tries
		/// to load business-definition support.
		/// </summary>
		public AsyncStateMachineEnablingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject) {
			shouldUseWildCard = base.calculateBooleanParameter("UseWildCard", false);
			IsBTRole = base.calculateBooleanParameter("IsBTRole", false);
			tracingFlag = base.getParameter("tracerGroup");
			if(String.IsNullOrEmpty(tracingFlag)) {
				tracingFlag = "StateMachineDefaultTracing";
			}
			logger = agent.IAgent_getModuleFeedback();
			
			// Must run before any trace starts, because loadFormatterCache iterates
			// nameformatters.
			calculateNameFormatters(agent);
			
			try {
				this.fBizDefSupport = (IBizDefSupportBean)base.getAgent().IAgent_getTracerAdministrator().loadTraceSupport("com.melsabex.introscope.agent.bizdef.BizDefAdministratorFactory", "").getTraceSupportInstance();
				
			} catch(Exception) {
				IsBTRole = false;
				logger.debug(kModule, "Failed to get the BizDef instance");
			}
		}
		
		/// <summary>
		/// Loads one formatter per comma-separated entry, in list order; that order sets their
		/// priority in loadFormatterCache.
		/// </summary>
		private void calculateNameFormatters (IAgent agent)
		{
			String namelist = this.getParameter(kNameFormattersKey);
			String[] formatters = namelist.Split(',');
			nameformatters = new INameFormatter[formatters.Length];

			for (int i = 0; i < formatters.Length; i++) {
							nameformatters[i] = agent.IAgent_getTracerAdministrator().loadNameFormatter(formatters[i]);
			}
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel() {
			return ReentrancyLevel.kNone;
		}
		
		public override bool ITracerFactory_isShutoff() {
			return false;
		}
		
		private void tearDown() {
			stateMachineInstrumentationSetThreadLocal.setValue(null);
			formatterCache.Value = null;
		}
		
		/// <summary>
		/// If the state machine is not enabled, a directive is built from its name. A directive
		/// that is not yet persisted is added dynamically, with a re-JIT when supported. The
		/// directive is then passed to persistence. For a method GetData in wildcard mode, the
		/// directive is "IdentifyMatchingClassesAs: *&lt;GetData&gt;* StateMachineDefaultTracing".
		/// </summary>
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data) {
			bool debugIsEnabled = logger.isDebugEnabled();
			Type stateMachineType;
			bool status;
			string className = getCompilerGeneratedStateMachineClassName(data, out stateMachineType, out status);
			if (!isStateMachineEnabled(className, status)) {
				String directive = getDirectiveEntry(className);
				ProbePersistenceService probePersistenceService = MelsabexTransactionStructure.getInstance().getProbePersistenceService();
				if(!probePersistenceService.isInstrumentationAdded(directive) && ReJITUtils.SupportsReJIT()) {
					IDynamicInstrumentationTransformer dynamicInstrumentationTransformer = base.getAgent().IAgent_getTransformerAdministrator().getDynamicInstrumentationTransformer();
					// MoveNext is re-JITted only when the state machine type is known; without it
					// only the directive is added.
					if(dynamicInstrumentationTransformer.addDynamicDirective(directive) && stateMachineType != null) {
						MethodInfo method = stateMachineType.GetMethod("MoveNext", BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
						// An already traced MoveNext has its tracer shims and the agent's tracer
						// lookup cleared before the re-JIT is requested.
						if(PreAgentShim.isTraced(method)) {
							PreAgentShim.clearTracerShims();
							base.getAgent().IAgent_clearTracerLookup();
						}
						ReJITUtils.RequestReJIT(method);
					}
				}
				bool hasConflicts;
				// Runs whether or not the dynamic path was taken. It reports whether a restart is
				// needed and whether conflicts exist.
				bool requiresRestart = probePersistenceService.addInstrumentation(directive, out hasConflicts);
				if (requiresRestart) {
					if (debugIsEnabled && !hasConflicts) { logger.debug(kModule, String.Format("State Machine not enabled pushed for persistence! StateMachineClassName = {0}, AsyncClass = {1}, AsyncAPI = {2}", 
						className, data.getInvocationObject().GetType().FullName, data.getProbeInformation().getProbeIdentification().getProbeMethodName())); }

					// The restart hint is logged only while the counter is below 2.
					if (hasConflicts && loggingCounter.intValue() < 2) {
						loggingCounter.getAndIncrement();
						logger.info(kModule, "Please restart application for the state machine instrumentation to load. This message will be logged only a few times!");
						return;
					}
				}
			} else { 
				if (debugIsEnabled) { logger.debug(kModule, String.Format("State Machine Already Enabled! StateMachineClassName = {0}, AsyncClass = {1}, AsyncAPI = {2}", 
					className, data.getInvocationObject().GetType().FullName, data.getProbeInformation().getProbeIdentification().getProbeMethodName())); }
			}
		}
		
		/// <summary>
		/// Starts from the glob "*&lt;Method&gt;*" with status false. If the called method carries
		/// AsyncStateMachineAttribute, its first constructor argument gives the exact state machine
		/// type, the name becomes that type's full name, and status becomes true.
		/// </summary>
		private string getCompilerGeneratedStateMachineClassName (InvocationData data, out Type stateMachineType, out bool status) {
			stateMachineType = null;
			String defaultValue = new StringBuilder("*<", 32).Append(data.getProbeInformation().getProbeIdentification().getProbeMethodName()).Append(">*").ToString();
			status = false;
			
			if (this.shouldUseWildCard) {
				return defaultValue;
			}
			
			try {
				MethodBase calledMethod = data.getCalledMethod();
				// Resolved by name. If this yields null, the comparison below never matches, and
				// the glob default is kept.
				Type type = Type.GetType("System.Runtime.CompilerServices.AsyncStateMachineAttribute");

				// Using CustomAttributeData instead of object.GetCustomAttributes, to prevent loading of the attribute types into memory by default
				IList<CustomAttributeData> asyncAttributes = CustomAttributeData.GetCustomAttributes(calledMethod);
				foreach (CustomAttributeData attributeData in asyncAttributes) {
					
					Type attributeType = attributeData.GetType().GetProperty("AttributeType").GetValue(attributeData, null) as Type;
					if (attributeType != null && attributeType == type) {
						
						IList<CustomAttributeTypedArgument> attributeValues = (IList<CustomAttributeTypedArgument>)attributeData.GetType().GetProperty("ConstructorArguments").GetValue(attributeData, null);
						if (attributeValues.Count > 0) {
							Type stateMachineTypeValue = attributeValues[0].Value as Type;
							if (stateMachineTypeValue != null) {
								stateMachineType = stateMachineTypeValue;
								defaultValue = stateMachineTypeValue.FullName;
								status = true;
								break;
							}
						}
					}
				}
			} catch (Exception e) {
				// Any failure is logged at debug level, and the glob default (with a null type) is
				// returned.
				logger.debug(kModule, String.Format("Couldn't get state machine class name. Exception Message = {0}, InnerException = {1}, StackTrace = {2} ", e.Message, e.InnerException, e.StackTrace));
			}
			
			return defaultValue;
		}
		
		/// <summary>
		/// Maps the glue wrappers and the listed primitive values to CLR primitive types; any other
		/// object gives its own type, and null gives null.
		/// </summary>
		private static Type GetNormalizedType(Object o)
		{
			if (o == null)
				return null;

			Type type = o.GetType();

			// VALUE TYPES
			if (o is IntegerGlue)
				return typeof (int);
			else if (o is LongGlue)
				return typeof (long);
			else if (o is BooleanGlue || o is bool)
				return typeof (bool);
			else if (o is short)
				return typeof (short);
			else if (o is float)
				return typeof (float);
			else if (o is sbyte)
				return typeof (sbyte);
			else if (o is double)
				return typeof (double);
			
			return type;
		}

		/// <summary>
		/// After loading formatter results, three fixed placeholders are written, replacing any
		/// formatter values stored under the same keys.
		/// </summary>
		public override void ITracer_startTrace(int tracerIndex, InvocationData data) {
			loadFormatterCache(data);
			HashMapGlue cache = formatterCache.Value;
			if (cache != null) {				
				cache.put("{namespaceandclassname}", data.getInvocationObject().GetType().FullName);
				cache.put("{classname}", data.getInvocationObject().GetType().Name);
				cache.put("{method}", data.getProbeInformation().getProbeIdentification().getProbeMethodName());
			} else {
				logger.debug(kModule, "The formatter cache is null.");
			}
		}
		
		/// <summary>
		/// For "NS.Svc+&lt;GetData&gt;d__0" with group "G", this gives "IdentifyClassAs:
		/// NS.Svc+&lt;GetData&gt;d__0 G".
		/// </summary>
		private String getDirectiveEntry(String name) {
			StringBuilder sb = null;
			
			 if(name.IndexOf("*") >= 0) { 
			 	sb = new StringBuilder(dirMatchingClassWithSpaceAndColon);
			 } else {
			 	sb = new StringBuilder(dirIdentifyClassAsWithSpaceAndColon);
			 }
			 
			 sb.Append(name);
			 sb.Append(" ");
			 sb.Append(tracingFlag);
			
			 return sb.ToString();
		}
	}
}
