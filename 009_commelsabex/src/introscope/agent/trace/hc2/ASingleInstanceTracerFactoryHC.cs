/*
 * A tracer factory that serves as its own single tracer and feeds invocations into the shared
 * transaction structure. On start, it pushes onto the virtual stack, then either begins a
 * transaction, adds a child under the parent element's cursor, or does nothing for a null or
 * aborted stack element. On end, it submits the end element, always pops the virtual stack, and
 * tears the per-thread stacks down when the status is 2. Parameters read once in the constructor
 * choose where the blame key comes from. The instance-list callbacks pair each start record with
 * its end record through a stored list position.
 */
namespace com.melsabex.introscope.agent.trace.hc2
{

	using System;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using Module = com.melsabex.util.feedback.Module;
	using AttributeListing = com.melsabex.util.properties.AttributeListing;
	using ITransactionElement = com.melsabex.introscope.agent.trace.cas.ITransactionElement;
	using ITransactionElementProvider = com.melsabex.introscope.agent.trace.cas.ITransactionElementProvider;
	using ITransactionInstanceProvider = com.melsabex.introscope.agent.trace.cas.ITransactionInstanceProvider;
	using IMetricUpdater = com.melsabex.introscope.agent.trace.cas.IMetricUpdater;
	using IBlameComponent = com.melsabex.introscope.agent.trace.cas.IBlameComponent;
	using AbstractTransactionElement = com.melsabex.introscope.agent.trace.cas.AbstractTransactionElement;
	using SharedCrossProcessData = com.melsabex.introscope.agent.transactiontrace.SharedCrossProcessData;
	using CrossProcessCorrelationAdmin = com.melsabex.introscope.agent.correlation.CrossProcessCorrelationAdmin;
	using GUIDGenerator = com.melsabex.introscope.spec.server.transactiontrace.GUIDGenerator;
	using ComponentIdCallback = com.melsabex.introscope.agent.transactiontrace.ComponentIdCallback;
	using VirtualStack = com.melsabex.introscope.agent.blame.VirtualStack;

	
	public abstract class ASingleInstanceTracerFactoryHC : ABundledTracerFactory, ITracer, IMetricUpdater, ITransactionInstanceProvider
	{
		private const string kShouldUseProbeInfoKey = "useprobeinfo";
		private const string kShouldUseComputedBlameKey = "usecomputedblame";
		private const string kShouldUseSharedMetricsKey = "usesharedmetrics";

		protected internal new static readonly com.melsabex.util.feedback.Module kModule;
		/// <summary>
		/// Filled on first use on the probe-info and caching paths, then returned for every later
		/// call.
		/// </summary>
		private volatile ABlameComponent cachedBlameComponent;
		private bool fShouldUseProbeInfo;
		protected internal bool fShouldUseComputedBlameKey;
		protected internal bool fShouldUseSharedMetrics;
		/// <summary>
		/// Set before the first fallback trace message, so later fallbacks skip that message.
		/// </summary>
		private volatile bool fAlreadyLogged;

		private com.melsabex.introscope.agent.trace.hc2.MelsabexTransactionStructure kInstance;

		/// <summary>
		/// Read in the static constructor; it stays false if no agent is available at that time.
		/// </summary>
		private static bool fIntelligentInstrumentationEnabled;

		public ASingleInstanceTracerFactoryHC(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			// Both flags default to false when the parameter is absent; the shared-metrics default
			// comes from the structure's static setting.
			fShouldUseProbeInfo = calculateBooleanParameter(kShouldUseProbeInfoKey, false);
			fShouldUseComputedBlameKey = calculateBooleanParameter(kShouldUseComputedBlameKey, false);
			fShouldUseSharedMetrics = calculateBooleanParameter(kShouldUseSharedMetricsKey, MelsabexTransactionStructure.fShouldUseSharedAccumulatorsForSameMetric);
			kInstance = MelsabexTransactionStructure.getInstance();
		}

		/// <summary>
		/// Every allocation returns this factory itself, so release has nothing to free.
		/// </summary>
		public override ITracer ITracerFactory_allocateTracer(int tracerIndex, InvocationData data)
		{
			return this;
		}

		public override void ITracerFactory_releaseTracer(int tracerIndex, ITracer tracer)
		{
			// no op
		}

		protected internal abstract void doOnAbortedTransactionEndTrace(int tracerIndex, IStackElement data);
		public abstract void ITracer_finishTrace(int paramInt, InvocationData paramInvocationData);

		public abstract void ITracer_startTrace(int paramInt, InvocationData paramInvocationData);

		public abstract void doOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement);

		public abstract void doOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement newElement);

		/// <summary>
		/// The flags are checked in order: usecomputedblame, then useprobeinfo, then caching. For
		/// example, with usecomputedblame set and a formatter that yields no key, getBlameKey(data)
		/// is used directly when it is already an IBlameComponent; otherwise it is wrapped in a
		/// one-element key.
		/// </summary>
		protected virtual IBlameComponent getBlameComponent(int tracerIndex, InvocationData data)
		{
			IBlameComponent result;
			if (fShouldUseComputedBlameKey)
			{
				IBlameComponent key = getBlameKey(tracerIndex, data, getModuleFeedback(), getCustomNameFormatter());
				if (key == null)
				{
					// The default getBlameKey(data) returns the component name, a string, so
					// unless it is overridden this branch wraps the name and logs the trace
					// message.
					object obj = getBlameKey(data);
					if (obj != null && obj is IBlameComponent)
					{
						result = (IBlameComponent) obj;
					}
					else
					{
						if (!fAlreadyLogged)
						{
							fAlreadyLogged = true;
							if (getAgent().IAgent_getModuleFeedback().isTraceEnabled())
							{
								getAgent().IAgent_getModuleFeedback().trace(kModule, "The Tracer" + getParameter(ITracerFactory_Fields.kNameKey) + " on method " + data.getProbeInformation().getProbeIdentification().getRuntimeFullClassName() + "." + data.getProbeInformation().getProbeIdentification().getProbeMethodName() + " is set to use computed key but failed and will use the component name. This could impact the performance of the system.");
							}
						}
						result = ABlameComponent.getInstance(obj);
					}
				}
				else
				{
					result = key;
				}
			}
			else if (fShouldUseProbeInfo)
			{
				// The key is built from the probe identification of the first call and reused
				// afterwards, whatever data later calls pass.
				if (cachedBlameComponent == null)
				{
					cachedBlameComponent = AImmutableBlameComponent.getImmutableInstance(data.getProbeInformation().getProbeIdentification());
				}
				result = cachedBlameComponent;
			}
			else if (canUseCaching())
			{
				if (cachedBlameComponent == null)
				{
					string componentName = getComponentName(data);
					cachedBlameComponent = AImmutableBlameComponent.getImmutableInstance(componentName);
					data.setComponentNameAt(componentName, tracerIndex);
				}
				result = cachedBlameComponent;
			}
			else
			{
				string componentName = getComponentName(data);
				result = ABlameComponent.getInstance(componentName);
				data.setComponentNameAt(componentName, tracerIndex);
			}
			if (result == null)
			{
				result = fallback(tracerIndex, data);
			}
			return result;
		}

		public virtual string getComponentName(InvocationData data)
		{
			return formatParameterizedName(data);
		}

		protected internal virtual object getBlameKey(InvocationData data)
		{
			return getComponentName(data);
		}

		/// <summary>
		/// A cacheable formatter supplies an object key; a hit in the structure's key cache map
		/// skips building the key, and a miss builds it and caches any non-null result. A null
		/// object key means the key is built on every call. A plain IBlameKeyNameFormatter always
		/// builds the key, and any other formatter yields null.
		/// </summary>
		protected internal IBlameComponent getBlameKey(int tracerIndex, InvocationData data, IModuleFeedbackChannel feedback, com.melsabex.introscope.agent.trace.INameFormatter input)
		{
			ICacheableBlameKeyNameFormatter nameFormatter = input as ICacheableBlameKeyNameFormatter;
			if (nameFormatter != null)
			{
				object key = nameFormatter.getObjectKey(feedback, tracerIndex, data);
				if (key == null)
				{
					//not cacheable
					return nameFormatter.getKey(feedback, getFormattedName(), data);
				}
				else
				{
					IBlameComponent result = (IBlameComponent) getMelsabexTransactionStructureInstance().getFromKeyCacheMap(key);
					if (result != null)
					{
						return result;
					}
					else
					{
						result = nameFormatter.getKey(feedback, getFormattedName(), data);
						if (result != null)
						{
							getMelsabexTransactionStructureInstance().putInKeyCacheMap(key, result);
						}
						return result;
					}
				}
			}
			else
			{
				IBlameKeyNameFormatter formatter = input as IBlameKeyNameFormatter;
				if (formatter != null)
				{
					return formatter.getKey(feedback, getFormattedName(), data);
				}
			}
			return null;
		}

		private ABlameComponent fallback(int tracerIndex, InvocationData data)
		{
			string componentName = getComponentName(data);
			data.setComponentNameAt(componentName, tracerIndex);
			ABlameComponent key = ABlameComponent.getInstance(componentName);
			return key;
		}

		protected internal void submitToTransactionStructureOnEndTrace(int tracerIndex, InvocationData data, ITransactionElementProvider provider)
		{
			bool abortedTransaction = data.isTransactionAborted();
			int transactionStatus = data.getTransactionStatus(tracerIndex);
			try
			{
				if (!abortedTransaction)
				{
					ITransactionElement cursor = data.getCursor();
					// With status 2 the end element is submitted with the last argument true, and
					// the cursor is not stored back; with any other status, a null cursor is
					// handled like an aborted transaction.
					if (transactionStatus == 2)
					{
						cursor = getMelsabexTransactionStructureInstance().submitNextEndTransaction(AbstractTransactionElement.kEndKey, cursor, tracerIndex, data, provider, this, this, true);
					}
					else
					{
						if (cursor == null)
						{
							doOnAbortedTransactionEndTrace(tracerIndex, data);
						}
						else
						{
							cursor = getMelsabexTransactionStructureInstance().submitNextEndTransaction(AbstractTransactionElement.kEndKey, cursor, tracerIndex, data, provider, this, this, false);
							data.setCursor(cursor);
						}
					}
				}
				else
				{
					doOnAbortedTransactionEndTrace(tracerIndex, data);
				}
			}
			finally
			{
				// The pop runs on every path, including aborts and exceptions, to match the push
				// made in submitToTransactionStructureOnStartTrace.
				VirtualStack.pop(data);
				FrontendTracer fe = provider as FrontendTracer;
				if (fe != null)
				{
					Type feClass = provider.GetType();
					string feClassname = feClass.FullName;
					// The match is on the exact runtime type name, so a subclass of that tracer
					// does not clear the async frontend.
					if (feClassname.Equals("com.melsabex.introscope.agent.trace.async.hc2.AsyncStateMachineFrontendTracer"))
					{
						VirtualStack.clearAsyncFrontend();
					}
				}
				if (transactionStatus == 2)
				{
					// After status 2 the virtual stack is torn down, and the intelligent stack as
					// well when that feature is enabled and tracing is on.
					VirtualStack.tearDown();
					if (fIntelligentInstrumentationEnabled && com.melsabex.introscope.agent.trace.intelligent.HighPerformanceIntelligenceStackElement.HighPerformanceIntelligenceStackElementVirtualStack.isTracingOn())
					{
						com.melsabex.introscope.agent.trace.intelligent.HighPerformanceIntelligenceStackElement.HighPerformanceIntelligenceStackElementVirtualStack.getThreadLocal().prepareOnStartHarvestTransaction();
						com.melsabex.introscope.agent.trace.intelligent.HighPerformanceIntelligenceStackElement.HighPerformanceIntelligenceStackElementVirtualStack.tearDown();
					}
				}
			}
		}

		protected internal void submitToTransactionStructureOnStartTrace(int tracerIndex, InvocationData data, ITransactionElementProvider provider)
		{
			// The push comes before the try, so if it throws, setStartedBlame is never called.
			IStackElement progress = VirtualStack.push(data);
			FrontendTracer fe = provider as FrontendTracer;
			if (fe != null)
			{
				Type feClass = provider.GetType();
				string feClassname = feClass.FullName;
				if (feClassname.Equals("com.melsabex.introscope.agent.trace.async.hc2.AsyncStateMachineFrontendTracer"))
				{
					string fullyParsableComponentName = fe.getComponentName(data);
					VirtualStack.setAsyncFrontend(fullyParsableComponentName);
				}
			}
			try
			{
				// This sentinel marks the start of a new transaction; its new element becomes the
				// cursor on the data.
				if (progress  == StartTransactionStackElement.kInstance)
				{
					object key = getBlameComponent(tracerIndex, data);
					data.setCursor(getMelsabexTransactionStructureInstance().submitStartTransaction(key, tracerIndex, data, provider, this, this));
					SharedCrossProcessData crossProcessCache = getAgent().IAgent_getComponentTracer().getCrossProcessDataCache();
					if (crossProcessCache != null)
					{
						string cid = crossProcessCache.getCorrelationID();
						// An id is generated only when none is set or it is empty, so an id that
						// is already present is kept.
						if (string.IsNullOrEmpty(cid))
						{
							crossProcessCache.setCorrelationID(GUIDGenerator.getInstance().generateKey(), true);
						}
					}
				}
				else if (progress == null)
				{
				}
				else if (progress  == AbortedStackElement.kInstance)
				{
				}
				else
				{
					ITransactionElement parent = progress.getCursor();
					if (parent == null)
					{
						// The finally block still runs on this early return, so the blame start is
						// recorded even though no element was submitted.
						return;
					}
					object key = getBlameComponent(tracerIndex, data);
					data.setCursor(getMelsabexTransactionStructureInstance().submitNextStartTransaction(key, parent, tracerIndex, data, provider, this, this));
				}
			}
			finally
			{
				data.setStartedBlame(tracerIndex);
			}
		}

		public virtual void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
		{
			com.melsabex.dotnetglue.java.util.ListGlue  list = data.getTransactionInstanceList();
			int prevSize = list.size();
			// Example: if the list already holds 3 records, 3 is stored for this tracer index and
			// the start record lands at index 3, where the end callback looks for it.
			data.setStartInstancePositionAt(prevSize, tracerIndex);
			MelsabexStartTransactionInstance wsi = new MelsabexStartTransactionInstance(data, newElement);
			list.add(wsi);
		}

		public virtual void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
		{
			com.melsabex.dotnetglue.java.util.ListGlue  list = data.getTransactionInstanceList();
			int startElementPosition = data.getStartInstancePositionAt(tracerIndex);
			// If the stored position is no longer inside the list, no end record is added.
			if (startElementPosition < list.size())
			{
				MelsabexStartTransactionInstance wsi = (MelsabexStartTransactionInstance) list.getValue(startElementPosition);
				if (wsi != null)
				{
					MelsabexEndTransactionInstance wei = new MelsabexEndTransactionInstance(data.getWallClockElapsedTime(), newElement, wsi);
					list.add(wei);
				}
			}
		}

		public virtual void suggestEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
		{
			// The instance records are harvested only when the structure decides this stack
			// element's transaction should be traced.
			if (getMelsabexTransactionStructureInstance().shouldTraceTransactionInstances(data))
			{
				TransactionHarvestHelper.doHarvest(getMelsabexTransactionStructureInstance(), data);
			}
		}

		public virtual bool isActive()
		{
			return true;
		}

		protected internal MelsabexTransactionStructure getMelsabexTransactionStructureInstance()
		{
			return kInstance;
		}

		/// <summary>
		/// Moves the caller component ID from the cross-process out-parameters into the invocation
		/// data. The out-parameter is removed afterwards, so a second call finds nothing to move.
		/// </summary>
		protected void consumeComponentId(InvocationData data)
		{
			SharedCrossProcessData crossProcessCache = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
			if (crossProcessCache != null)
			{
				string componentId = crossProcessCache.getStringParamOut("Caller Component ID");
				if (componentId != null)
				{
					crossProcessCache.allowedIncreaseComponentId();
					data.put("Component ID", componentId);
					IInvocationDataParameterCallback callback = new ComponentIdCallback();
					data.setParameterCallback(callback);
					crossProcessCache.removeParamOut("Caller Component ID");
				}
			}
		}

		static ASingleInstanceTracerFactoryHC()
		{
			kModule = new com.melsabex.util.feedback.Module("ASingleInstanceTracerFactoryHC");
			try
			{
				// If the agent is not available yet, AgentNotAvailableException is caught and the
				// intelligent-instrumentation flag keeps its default of false.
				IAgent agent = AgentShim.getAgent();
				fIntelligentInstrumentationEnabled = (agent.IAgent_getIndexedProperties().getBooleanProperty("introscope.agent.deep.instrumentation.enabled"));
			}
			catch (AgentNotAvailableException)
			{
			}
		}
	}

}
