using System;
using System.Collections.Generic;
using System.Reflection;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util;
using com.melsabex.introscope.agent;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using System.Text;
using System.Threading;
using System.Web;

using com.melsabex.introscope.agent.trace.@async.hc2;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;


namespace com.melsabex.introscope.agent.trace.@async.hc2
{


    /// <summary>
    /// This Tracer enables instrumentation for a given state machine type
    /// </summary>
    public class AsyncStateMachineEnablingTracer : ASingleInstanceTracerFactory
    {
		/// <summary>
		/// this is the key for the list of name formatters.
		/// </summary>
		public static readonly String kNameFormattersKey = "nameformatters";
		private sealed class StateMachineInstrumentationSetThreadLocal : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return new HashSetGlue();
			}
		}

		/// <summary>
		/// Holds the value of state machine class names which are enabled/ready for instrumentation, we would always enable the specific class
		/// name in case ReJIT directive is added for it.
		/// </summary>
		internal static readonly ThreadLocalGlue stateMachineInstrumentationSetThreadLocal = new StateMachineInstrumentationSetThreadLocal();
		private static AsyncLocal<HashMapGlue> formatterCache = new AsyncLocal<HashMapGlue>();
		private static readonly com.melsabex.util.feedback.Module kModule = new com.melsabex.util.feedback.Module("AsyncStateMachineEnablingTracer");
		private const string dirIdentifyClassAsWithSpaceAndColon = "IdentifyClassAs: ";
		// this directive appears this format when name contain * in it
		private const string dirMatchingClassWithSpaceAndColon = "IdentifyMatchingClassesAs: ";
		public const string AsyncBTParams = "Async.BT.Params";
		private AtomicInteger loggingCounter = new AtomicInteger(0);
		private string tracingFlag;
		private static IModuleFeedbackChannel logger;
		private bool shouldUseWildCard;
		// set of name formatters to use.
		private INameFormatter[] nameformatters;
		internal com.melsabex.introscope.spec.agent.beans.bizdef.IBizDefSupportBean fBizDefSupport;
		private bool IsBTRole;


        /// <summary>
        /// Initializes a new instance of thie class. The provided IAgent instance provides
        /// services to the tracer. For example, IAgent provides access to host name, application
        /// name, and tracer administration services.
        /// </summary>
        /// <param name="agent">The <see cref="com.melsabex.introscope.agent.IAgent"/> instance provides access to agent services, including host name, application name, and tracer administration.</param>
        /// <param name="parameters">Parameters associated with the tracer. Parameters are associated through directives, and represent user-defined values.</param>
        /// <param name="probe">Information about the probe that the tracer is associated with. This probe identification is suitable
        /// for writing feedback, or identifying the probe associated with the tracer at runtime.</param>
        /// <param name="sampleTracedObject">A sample object that is instrumented by the tracer. Generally speaking, the means by which a tracer is
        /// associated with instrumented code ensures an instance of the type affiliated with the instrumented code. Currently this parameter is often the instrumented method name however.</param>
        public AsyncStateMachineEnablingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
			: base(agent, parameters, probe, sampleTracedObject)
		{
			this.shouldUseWildCard = base.calculateBooleanParameter("UseWildCard", false);
			this.IsBTRole = base.calculateBooleanParameter("IsBTRole", false);

			//This check is added if the name formatter is not specified, backend naming policy has to be specified
			this.tracingFlag = base.getParameter("tracerGroup");

			
			// Without a tracerGroup parameter the generated directives fall back to this group
			// name.
			if (string.IsNullOrEmpty(this.tracingFlag)) 
			{
				this.tracingFlag = "StateMachineDefaultTracing";
			}

			// The feedback channel is static and is overwritten by each new instance; the static
			// checks below rely on it having been set.
			logger = agent.IAgent_getModuleFeedback();
			calculateNameFormatters(agent);
			try
			{
				// A failure here leaves fBizDefSupport null, and business transaction details are
				// then not loaded.
				this.fBizDefSupport = (com.melsabex.introscope.spec.agent.beans.bizdef.IBizDefSupportBean)getAgent().IAgent_getTracerAdministrator()
						.loadTraceSupport("com.melsabex.introscope.agent.bizdef.BizDefAdministratorFactory", "").getTraceSupportInstance();
			}
			catch (Exception)
			{
				logger.debug(kModule, "Failed to get the BizDef instance");
			}
		}


		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}


		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}

		private void calculateNameFormatters(IAgent agent)
		{
			String toformat = getParameter(kNameFormattersKey);
			// A missing nameformatters parameter would fail on Split; each comma separated entry
			// loads one formatter, tried in this order.
			String[] formats = toformat.Split(',');
			nameformatters = new INameFormatter[formats.Length];
			for (int i = 0;i < formats.Length; i++)
			{
				nameformatters[i] = agent.IAgent_getTracerAdministrator().loadNameFormatter(formats[i]);
			}
		}


        /// <summary>
        /// Called to indicate that the traced method corresponding to the provided tracer index
        /// has begun execution. Generally speaking, it is inappropriate to store data within a tracer
        /// instance. Storing all information in the InvocationData instance is recommended.
        /// </summary>
        /// <param name="tracerIndex">Reidentifies the tracer being finished to a tracer that gets the IStackElemnent.</param>
        /// <param name="data">Gives access to the invocation data and all past invocation data within the thread (as registered by other tracers).</param>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// The formatter cache is filled first so the class and method placeholders below are
			// added to the same per-context map.
			loadFormatterCache(data);
			HashMapGlue cache = formatterCache.Value;
			if (cache != null)
			{
				cache.put("{namespaceandclassname}", data.getInvocationObject().GetType().FullName);
				cache.put("{classname}", data.getInvocationObject().GetType().Name);
				cache.put("{method}", data.getProbeInformation().getProbeIdentification().getProbeMethodName());
			}
			else
			{
				logger.debug(kModule, "The formatter cache is null.");
			}
        }


        /// <summary>
        /// Called to indicate that the traced method corresponding to the provided tracer index
        /// has traced method has completed execution. Generally speaking, it is inappropriate to
        /// store data within a tracer instance.
        /// </summary>
        /// <param name="tracerIndex">Reidentifies the tracer being finished to a tracer that gets the IStackElemnent.</param>
        /// <param name="data">Provides access to the traced method and its return value.</param>
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			bool isFinerTracing = logger.isDebugEnabled();
			bool status;
			Type type;
			var name = this.getCompilerGeneratedStateMachineClassName(data, out type, out status);
			if (!isStateMachineEnabled(name, status))
			{
				var directiveEntry = getDirectiveEntry(name);
				var probePersistenceService = MelsabexTransactionStructure.getInstance().getProbePersistenceService();

                // Live instrumentation is attempted only when the directive was never persisted
                // and the runtime supports ReJIT; otherwise the directive is only persisted and
                // takes effect after a restart.
                if (!probePersistenceService.isInstrumentationAdded(directiveEntry) &&
                    ReJITUtils.SupportsReJIT())
                {
                    var ditf = getAgent().IAgent_getTransformerAdministrator().getDynamicInstrumentationTransformer();
                    bool result = ditf.addDynamicDirective(directiveEntry);
                    // MoveNext is re-JITted only when the state machine type was resolved; in
                    // wildcard or fallback mode the type is null and only the directive is added.
                    if (result && type != null)
                    {
                        MethodInfo moveNextMethod = type.GetMethod("MoveNext", BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        // If MoveNext already has tracer shims, they and the agent's tracer lookup
                        // are cleared so the ReJIT below rebuilds them with the newly added
                        // directive instead of reusing stale ones.
                        if (com.melsabex.introscope.autoprobe.dotnet.PreAgentShim.isTraced(moveNextMethod))
                        {
                            com.melsabex.introscope.autoprobe.dotnet.PreAgentShim.clearTracerShims();
                            getAgent().IAgent_clearTracerLookup();
                        }
                        ReJITUtils.RequestReJIT(moveNextMethod);
                    }
                }

				bool loggedBefore;
				// Persistence runs even after a successful live ReJIT, so the directive survives
				// the next restart; loggedBefore reports whether this entry was already logged.
				bool added = probePersistenceService.addInstrumentation(directiveEntry, out loggedBefore);
				if (added)
				{
					if(isFinerTracing && !loggedBefore)
					{
						logger.debug(kModule, String.Format("State Machine not enabled pushed for persistence! StateMachineClassName = {0}, AsyncClass = {1}, AsyncAPI = {2}", name, data.getInvocationObject().GetType().FullName, data.getProbeInformation().getProbeIdentification().getProbeMethodName()));
					}

					// Log that app is need to restart for the instrumentation to take effect
					// only if the state machine wasn't already instrumented, since otherwise the
					// message is not valid.
					if (loggedBefore && loggingCounter.intValue() < 2)
					{
						loggingCounter.getAndIncrement();
						logger.info(kModule, "Please restart application for the state machine instrumentation to load. This message will be logged only a few times!");
					}
				}

            }
			else if (isFinerTracing)
			{
				logger.debug(kModule, String.Format("State Machine Already Enabled! StateMachineClassName = {0}, AsyncClass = {1}, AsyncAPI = {2}", name, data.getInvocationObject().GetType().FullName, data.getProbeInformation().getProbeIdentification().getProbeMethodName()));
			}
        }


        private string getCompilerGeneratedStateMachineClassName(InvocationData data, out Type stateMachineType, out bool status)
		{
            stateMachineType = null;
            // Fallback name is a glob such as "*<GetData>*" for method GetData, matching the
            // generated state machine type whose name embeds the method name in angle brackets.
            string stateMachineProperty = new StringBuilder("*<", 32).Append(data.getProbeInformation().getProbeIdentification().getProbeMethodName()).Append(">*").ToString();

			status = false;
			// In wildcard mode status stays false, so callers treat the name as a pattern and the
			// directive becomes an IdentifyMatchingClassesAs entry.
			if (this.shouldUseWildCard)
			{
				return stateMachineProperty;
			} 

			try
			{
				MethodBase methodBase = data.getCalledMethod();
				// The attribute type is resolved by name and its properties read through
				// reflection, so a missing attribute type or property ends in the catch block and
				// the wildcard name is returned.
				Type asyncAttrType = Type.GetType("System.Runtime.CompilerServices.AsyncStateMachineAttribute");

				const string typeContent = "AttributeType";
				const string constructorArgsContent = "ConstructorArguments";

				foreach (var attribData in CustomAttributeData.GetCustomAttributes(methodBase))
				{
					var type = attribData.GetType().GetProperty(typeContent).GetValue(attribData, null) as Type;
					if (type != null && type == asyncAttrType)
					{
						var ctorArgs = attribData.GetType().GetProperty(constructorArgsContent).GetValue(attribData, null) as System.Collections.Generic.IList<System.Reflection.CustomAttributeTypedArgument>;
						// The first constructor argument of AsyncStateMachineAttribute is the
						// state machine type; status becomes true only when that type is found,
						// and the loop stops at the first match.
						if (ctorArgs.Count > 0)
						{
							var stateType = ctorArgs[0].Value as Type;
							if(stateType != null)
							{
								stateMachineType = stateType;
								stateMachineProperty = stateType.FullName;
								status = true;
								break;
							}
						}					
					}
				}  
            }
            catch (Exception e)
            {
				logger.debug(kModule, string.Format("Couldn't get state machine class name. Exception Message = {0}, InnerException = {1}, StackTrace = {2} ", e.Message, e.InnerException, e.StackTrace));
            }

			return stateMachineProperty;
        }


		/// <summary>
		/// Maps agent glue wrappers and boxed primitives to their CLR primitive type; any other
		/// object keeps its own runtime type and null yields null.
		/// </summary>
		private static Type GetNormalizedType(object o)
		{
			if (o == null)
			{
				return null;
			}

			Type argType = o.GetType();

			if (o is IntegerGlue)
			{
				return typeof(int);
			}
			else if (o is LongGlue)
			{
				return typeof(long);
			}
			else if (o is BooleanGlue || o is bool)
			{
				return typeof(bool);
			}
			else if (o is short)
			{
				return typeof(short);
			}
			else if (o is float)
			{
				return typeof(float);
			}
			else if (o is sbyte)
			{
				return typeof(sbyte);
			}
			else if (o is double)
			{
				return typeof(double);
			}
			return argType;
		}

		/// <summary>
		/// Looks at the configured name formatter for an appropriate name.
		/// IF the name contains {} the next name format possibility will be queried.
		/// This continues until a name is found, or it will leave the last name format be the cached name.
		/// </summary>
		/// <param name="data"> data struct pertaining to the tracer.</param>
		private void loadFormatterCache(InvocationData data) 
		{
			// Each formatting key is resolved by trying the formatters in order and taking the
			// first result with no remaining "{"; a key for which every formatter leaves a
			// placeholder is not cached at all.
			String stringParam = getParameter("formattingKeys");
			String[] parameters = stringParam.Split(',');
			// The cache lives in an AsyncLocal, so values put here flow with the async execution
			// context into continuations rather than staying on one thread.
			HashMapGlue cache = formatterCache.Value;
			if (cache == null) 
			{
				cache = new HashMapGlue();
				formatterCache.Value = cache;
			}
			if (cache != null) 
			{
				foreach (String param in parameters) 
				{
					for (int i = 0;i < nameformatters.Length; i++)
					{
						INameFormatter form = nameformatters[i];
						String name = form.INameFormatter_format(param,data);
						if (name.IndexOf("{") < 0)
						{
							cache.put(param, name);
							break;
						}
					}
				}
				// Business transaction details are loaded only for tracers configured with
				// IsBTRole.
				if(IsBTRole && this.fBizDefSupport != null)
				{
					LoadBusinessTxnDetails(cache, data);
				}
			} 
			else 
			{
				logger.error(kModule, "The thread local formatter cache is null.");
			}
		}

		private void LoadBusinessTxnDetails(HashMapGlue cache, InvocationData data)
		{
			BooleanGlue identifiedAlready = (BooleanGlue)data.get_Renamed("introscope.agent.bizDefIdentified");
			bool isDebug = logger.isDebugEnabled();
			com.melsabex.introscope.spec.agent.bizdef.IBizTrx bizTrxData = null;
			// A business transaction is looked up only if none was identified yet for this
			// invocation; when one was already identified, bizTrxData stays null and nothing is
			// added to the cache.
			if (identifiedAlready == null || (identifiedAlready != null && identifiedAlready.Equals(BooleanGlue.kFalse)))
			{
				var httpContext = HttpContext.Current;
				// HttpContext.Current may be null off the request thread; it is passed through as
				// is.
				bizTrxData = this.fBizDefSupport.getBusinessTransactionComponent(data, new com.melsabex.introscope.agent.MVC.HttpContextWrapper(data.getAgent(), httpContext), true);
				if(bizTrxData == null)
				{
					if (isDebug) {
						getModuleFeedback().debug(kModule, "LoadBusinessTxnDetails : getBusinessTransactionComponent, bizTrx is NULL");
					}
				}
				else
				{
					data.put("BusinessTrxData", bizTrxData);
					if (isDebug) {
						string strTrace = string.Format("LoadBusinessTxnDetails: key {0}", "BusinessTrxData");
						getModuleFeedback().debug(kModule, strTrace);
					}
				}
			}
			if (bizTrxData == null)
			{
				return;
			}

			HashMapGlue bizparams = new HashMapGlue(3);
			string bizDefName = bizTrxData.getBizFullName();
			bizparams.put("Business Definition", bizDefName);
			bizparams.put("CEM Business Transaction", bizTrxData.getBizTrxName());

			if (!bizTrxData.isIdentifying()) 
			{
				// Transactions that are not identifying are flagged to force a trace.
				bizparams.put("CEM Force Trace", "true");
			}

			cache.put(AsyncStateMachineEnablingTracer.AsyncBTParams, bizparams);
			cache.put(AsyncStateMachineBlamePointTracer.BIZDEF_PLACEHOLDER, bizDefName);
		}
		/// <summary>
		/// Returns a snapshot so later writes to the flowing cache do not change what the caller
		/// holds.
		/// </summary>
		public static HashMapGlue getFormatterCacheCopy() 
		{
			return new HashMapGlue(formatterCache.Value);
		}

		/// <summary>
		/// Enable instrumentation(only at the current thread involved) for the specific state machine class. This utility method is invoked from the
		/// BlamePointSupport.
		/// </summary>
		public static void EnableAsyncStateMachine(string className)
		{
			// The set is per thread, so enabling a class here is seen only by checks made on the
			// same thread.
			var stateMachineLocalStore = stateMachineInstrumentationSetThreadLocal.getValue() as HashSetGlue;
			stateMachineLocalStore.add(className);
		}

		/// <summary>
		/// The function would check if the state machine is enabled or not.
		/// In case,classNameKey is wildCard i.e Is used as <>. The nature of partial enabling would be that, Class Type is not known in the enabling call.
		/// </summary>
		public static bool isStateMachineEnabled(string className, bool status)
		{
			var stateMachineLocalStore = stateMachineInstrumentationSetThreadLocal.getValue() as HashSetGlue;

			if (stateMachineLocalStore == null) 
			{
				logger.error(kModule, "State Machine thread local set is null.");
			}

			// When the name is a wildcard pattern, any enabled class matching it counts as
			// enabled; an exact type name needs an exact entry.
			if (!status)
			{
				var wildCardPattern = new Glob(className);

				var iter = stateMachineLocalStore.iterator();
				while (iter.hasNext())
				{
					String existingClassName = (String) iter.next();

					if (wildCardPattern.matches(existingClassName))
					{
						return true;
					}
				}
				return false;
			}

			return stateMachineLocalStore.contains(className);
		}

		private void tearDown()
		{
			stateMachineInstrumentationSetThreadLocal.setValue(null);
			formatterCache.Value = null;
		}

		private string getDirectiveEntry(string name)
		{
			StringBuilder directiveEntry = null;
			// A name containing "*" yields e.g. "IdentifyMatchingClassesAs: *<GetData>*
			// StateMachineDefaultTracing"; otherwise an IdentifyClassAs entry with the full type
			// name.
			if (name.IndexOf("*") >= 0)
			{
				directiveEntry = new StringBuilder(dirMatchingClassWithSpaceAndColon);
			}
			else
			{
				directiveEntry = new StringBuilder(dirIdentifyClassAsWithSpaceAndColon);
			}
			// <name> <tracerGroup>
			directiveEntry.Append(name);
			directiveEntry.Append(" ");
			directiveEntry.Append(this.tracingFlag);
			return directiveEntry.ToString();
		}
    }

    /// <summary>
    /// This tracer is responsible for the following operations:
    /// a> Offer AsyncStateMachine BCI tracers.
    /// b> StartTrace used for name resolution.
    /// </summary>
    public class AsyncStateMachineFrontendTracer : com.melsabex.introscope.agent.trace.hc2.FrontendTracer, IInvocationDataParameterCallback
	{
		sealed class MutableInteger
		{
			private int i;
			public MutableInteger(int initVal) { i = initVal; }
			public void inc() { ++i; }
			public void dec() { --i; }
			public int getValue() { return i; }
			public void clear() { i = 0;}
		}



		private readonly IModuleFeedbackChannel logger;
		private readonly com.melsabex.util.feedback.Module module = new com.melsabex.util.feedback.Module("AsyncStateMachineFrontendTracer");
		private readonly INameFormatter nameFormatter = ATracerFactory.kDefaultFormatter;
		private IAgent agent;
		private readonly AsyncStateMachineHelperTracer helper;
		/// <summary>
		/// Counts nested frontend traces on the current thread so that only the outermost finish is
		/// handed to the base frontend tracer.
		/// </summary>
		private static readonly ThreadLocalGlue frontendCountLocal;

		private bool bIsFragmentsEnabled;

		private string frontendComponentName;
		private string fragmentComponentName;


		static AsyncStateMachineFrontendTracer()
		{
			frontendCountLocal = new AnonymousClassThreadLocal();
		}
		private sealed class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return new MutableInteger(0);
			}
		}

		public AsyncStateMachineFrontendTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
			: base(agent, parameters, probe, sampleTracedObject)
		{
			this.logger = agent.IAgent_getModuleFeedback();
			this.agent = agent;

			this.bIsFragmentsEnabled = base.calculateBooleanParameter("IsFragmentsEnabled", false);

			helper = new AsyncStateMachineHelperTracer(agent, parameters, probe, sampleTracedObject, this.module);
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// Paired with the decrement in ITracer_finishTrace; every start must be matched by a
			// finish or the depth drifts and inner finishes take the wrong branch.
			MutableInteger counter = (MutableInteger) frontendCountLocal.getValue();
			counter.inc();

			object storeObject = helper.loadStartTraceData(data); // Check TaskID check, update the start trace details

			// Load Backend Naming data in teh HashMap
            base.ITracer_startTrace(tracerIndex, data);

			// Runs after the base start trace so main-trace setup sees the naming data the base
			// tracer loaded.
			helper.InitMainTraceRelated(data);

			var context = storeObject as StateMachineTransactionContext;
			if (context != null)
			{
				// The application name is stored on the invocation and reported through the
				// parameter callback only when the context's formatter cache has one.
				object appName = context.FormatterCache.getValue(AsyncStateMachineHelperTracer.ApplicationPlaceHolder);
				if (appName != null)
				{
					data.setParameterCallback(this);
					data.put("Application Name", appName);
				}

				com.melsabex.introscope.agent.util.AsyncLocalHelper.ConsumeCallerInfoFromHeaderAsyncLocal(context.mainCache, this.logger, this.module);
			}
		}

		public override void doOnStartTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
		{
			BlameTransactionElement frontendTransactionElement = element as BlameTransactionElement;

			// Mark the frontend as fragment
			frontendTransactionElement.SetFrontendFragment(true);

			helper.doOnStartTrace(tracerIndex, elementData, element);
			base.doOnStartTrace (tracerIndex, elementData, element);
        }

		public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
		{
			helper.doOnEndTrace(tracerIndex, elementData, element);
			base.doOnEndTrace (tracerIndex, elementData, element);

			// Main-trace processing and context release follow the base end trace, so the element
			// is complete before the context is dropped.
			helper.ProcessMainTraceRelated(elementData);
			helper.ReleaseContext(elementData);
		}

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			MutableInteger counter = (MutableInteger) frontendCountLocal.getValue();
			counter.dec();

			// A positive count means this finish belongs to a nested frontend; the helper does the
			// end work itself and the base finish, which would close the frontend, is skipped.
			if(counter.getValue() > 0)
			{
				helper.doOnEndTrace(tracerIndex, data, data.getCursor());
				helper.ProcessMainTraceRelated(data);
				helper.ReleaseContext(data);
			}
			else
			{
				base.ITracer_finishTrace(tracerIndex, data);
			}
		}


        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kInstance;
        }

		public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
		{
			string appName = data.get_Renamed("Application Name") as string;
			if (!string.IsNullOrEmpty(appName))
			{
				parameters.put("Application Name", appName);
			}
		}

		protected override bool ShouldUpdateMetrics()
		{
			return false;
		}

		/// <summary>
		/// Overrides base class impl to add a Fragment equivalent Agent component as well
		/// </summary>
		public override string getComponentName(InvocationData data)
		{
			// Fields keep the last computed names, so the getters below reflect the most recent
			// call on this instance.
			frontendComponentName = base.getComponentName(data);

			fragmentComponentName = frontendComponentName;
			if (bIsFragmentsEnabled)
			{
				if (frontendComponentName.Contains("Frontends"))
				{
					fragmentComponentName = frontendComponentName.Replace("Frontends", "Fragments");
				}
			}

			return frontendComponentName;
		}

		public string getFrontendComponentName()
		{
			return frontendComponentName;
		}

		public string getFragmentComponentName()
		{
			return fragmentComponentName;
		}

		public override void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
		{
			ListGlue resultList = data.getTransactionInstanceList();
			int startPosition = data.getStartInstancePositionAt(tracerIndex);
			// A start position past the end of the list means no start instance was recorded for
			// this tracer, so no end instance is added.
			if (startPosition < resultList.size())
			{
				MelsabexStartTransactionInstance startInstance = (MelsabexStartTransactionInstance) resultList.getValue(startPosition);
				if (startInstance != null)
				{
					MelsabexEndTransactionInstance endInstance = null;

					BlameTransactionElement currentTrasactionElement = newElement as BlameTransactionElement;
					if (currentTrasactionElement != null)
					{
						string fragmentComponentName = currentTrasactionElement.getComponentName();
						if(fragmentComponentName.Contains("Frontends"))
						{
							fragmentComponentName = fragmentComponentName.Replace("Frontends", "Fragments");
						}
						currentTrasactionElement.setUpdatedComponentName(fragmentComponentName);

						BlameTransactionElement startFrontendTransactionElement = (startInstance.getTransactionElement()) as BlameTransactionElement;
						// The fragment is marked as having a backend if its start element already
						// had one or the invocation carries an async fragment tracer.
						if(startFrontendTransactionElement.isFrontendFragmentHasBeackend() || AsyncTaskUtil.IsTracersContainingAsyncFragmentTracer((InvocationData) data))
						{
							currentTrasactionElement.SetFrontendFragmentHasBackend(true);
						}

						endInstance = new MelsabexEndTransactionInstance(data.getWallClockElapsedTime(), currentTrasactionElement, startInstance);
					}
					else
					{
						endInstance = new MelsabexEndTransactionInstance(data.getWallClockElapsedTime(), newElement, startInstance);
					}

					resultList.add(endInstance);
				}
			}
		}

		public override void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
		{
			ListGlue resultList = data.getTransactionInstanceList();
			// The start instance's position is recorded before it is appended, so the end trace
			// can find its matching start by index.
			int position = resultList.size();
			data.setStartInstancePositionAt(position, tracerIndex);
			MelsabexStartTransactionInstance startResult = null;

			BlameTransactionElement currentTrasactionElement = newElement as BlameTransactionElement;
			if (currentTrasactionElement != null)
			{
				string fragmentComponentName = currentTrasactionElement.getComponentName();
				if(fragmentComponentName.Contains("Frontends"))
				{
					fragmentComponentName = fragmentComponentName.Replace("Frontends", "Fragments");
				}
				currentTrasactionElement.setUpdatedComponentName(fragmentComponentName);
				startResult = new MelsabexStartTransactionInstance(data, currentTrasactionElement);
			}
			else
			{
				startResult = new MelsabexStartTransactionInstance(data, newElement);
			}
			resultList.add(startResult);
		}
	}
}
