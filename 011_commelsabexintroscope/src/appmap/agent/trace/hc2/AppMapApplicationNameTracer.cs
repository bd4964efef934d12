/*
 * Tracks which application or business-transaction component owns the current call, so AppMap data
 * can attribute cross-process calls to it. The constructor validates the ownerType parameter and
 * picks a name helper. startTrace resolves an owner name, records it at the tracer's index in the
 * invocation data, and pushes the owner and this agent's host, process and agent names into the
 * shared cross-process data. finishTrace pops that owner again when the name is present. The
 * replay_ methods resolve owners in a similar way but push and pop them through the helper's plain
 * owner stack. fTracingEnabled is instance state set by each start and read by the matching
 * finish.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.activation;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace.asp.hc2;
using com.melsabex.introscope.spec.server.appmap;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.appmap.agent.trace.hc2
{
	public class AppMapApplicationNameTracer : ASingleInstanceTracerFactory, ICacheableInvocationDataTracerFactory, IOSGiClassPlugin, IAppMapReplayerTracer, CrossCorrelationStringParameterProvider 
	{
		private static readonly Module kModule = new Module(kName);

		private const string kName = "hc2.AppMapApplicationNameTracer";

		public const string kNewAppMapNameKey = "AppMap.NewName";

		private static readonly string kCharEncodingPropKey = "introscope.agent.charEncoding";

		/// <summary>
		/// Set at the start of each trace and read by the finish; protected internal so the lazy
		/// subclass shares it.
		/// </summary>
		protected internal bool fTracingEnabled;

		private bool fIsShutoff = false;

		private string fOwnerType;

		private string fEncoding;

		private IAppMapNameHelper fNameHelper = null;

		/// <summary>
		/// True only when the configured custom formatter is an AppMapApplicationNameFormatter,
		/// which lets startTrace and replay_crossProcess call its static quickGetComponentName
		/// instead of formatParameterizedName.
		/// </summary>
		private bool canUseStaticNameFormatter = false;
			
		public AppMapApplicationNameTracer() : base()
		{
		}
			
		public AppMapApplicationNameTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			try 
			{
				fOwnerType = getParameter("ownerType");
				// Only "Application" and "BusinessTransactionComponent" are accepted; a null or
				// any other value shuts the tracer off.
				bool wrongOwnerType = (fOwnerType == null || (!"Application".Equals(fOwnerType) && !"BusinessTransactionComponent".Equals(fOwnerType)));
				fEncoding = getAgent().IAgent_getIndexedProperties().getProperty(kCharEncodingPropKey);
				fNameHelper = AppMapNameHelperFactory.getNameHelper(getAgent(), fOwnerType);
				// This assignment runs only if every step above succeeded, so a failed lookup still
				// leaves the tracer shut off through the catch block.
				fIsShutoff = wrongOwnerType;
			} 
			catch (Exception t) 
			{
				getAgent().IAgent_getModuleFeedback().warn(kModule, "Tracer failed initialization");
				getAgent().IAgent_getModuleFeedback().verbose(kModule, "Tracer failed initialization", t);
				fIsShutoff = true;
			}
			// Returning here skips the formatter check, so a shut-off tracer keeps
			// canUseStaticNameFormatter false.
			if (fIsShutoff) 
			{
				getAgent().IAgent_getModuleFeedback().warn("Tracer " + getNameParameter() + " cannot execute because of wrong owner type parameter " + fOwnerType);
				return;
			}
			INameFormatter customFormatter = getCustomNameFormatter();
			if (customFormatter != null && customFormatter is AppMapApplicationNameFormatter) 
			{
				canUseStaticNameFormatter = true;
			}
		}
			
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			if (!fTracingEnabled) {
				return;
			}
			if (!isCrossProcessSupportRequired()) {
				return;
			}
			
			// A name is stored at this index only after startTrace has passed every early return,
			// so a null here means nothing was pushed and there is nothing to pop.
			string nameAtIndex = data.getComponentNameAt(tracerIndex);
			if (nameAtIndex != null) {
				IAppMapOwner owner = getNameHelper().getOwnerFromData(nameAtIndex, data, false);
				getNameHelper().popCurrentOwnerNameForCrossProcess(data.getSharedCrossProcessData(), owner);
			}
		}

		protected internal virtual bool isCrossProcessSupportRequired()
		{
			// Business-transaction component owners use cross-process data even when the service
			// does not require it globally. fOwnerType is non-null here because a null owner type
			// shuts the tracer off before either trace method reaches this call.
			return AppMapService.isCrossProcessSupportRequired() || fOwnerType.Equals("BusinessTransactionComponent");
		}

		protected internal virtual IAppMapNameHelper getNameHelper()
		{
			return fNameHelper;
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// Re-evaluated at every start, because the shutoff check reads the AppMap service's
			// current started and enabled state each time.
			fTracingEnabled = !ITracerFactory_isShutoff();
			if (!fTracingEnabled) {
				return;
			}
			if (!isCrossProcessSupportRequired()) {
				return;
			}
			if (data.isTransactionAborted()) {
				return;
			}
			
			// When neither ASP support nor a front boundary is recorded for this invocation,
			// PageInfoTracer sets up ASP support using the configured character encoding.
			if (!data.hasASPSupport() && !data.hasFrontBoundary()) {
				PageInfoTracer.setASPSupport(fEncoding, getAgent(), data);
			}

			data.ensureCrossProcessCache();

			// Name resolution falls back in order: first the formatter result, then the
			// applicationName parameter; if neither gives a name, nothing is recorded or pushed.
			string ownerName = canUseStaticNameFormatter ? AppMapApplicationNameFormatter.quickGetComponentName(getAgent(), getModuleFeedback(), data) : formatParameterizedName(data);
			if (ownerName == null) {
				ownerName = getParameter("applicationName");
			}
			if (ownerName == null) {
				return;
			}
			
			// Storing the name here is what lets finishTrace find it at the same index and pop the
			// owner pushed next.
			data.setComponentNameAt(ownerName, tracerIndex);
			IAppMapOwner owner = getNameHelper().getOwnerFromData(ownerName, data, true);
			SharedCrossProcessData cache = data.getSharedCrossProcessData();
			getNameHelper().pushCurrentOwnerNameForCrossProcess(cache, owner);

			pushAgentTriplet(getAgent(), cache);
		}
		
		/// <summary>
		/// Writes this agent's host, process and agent names, in that array order, into the
		/// cross-process data as the calling side; a triplet of any length other than three leaves
		/// the data unchanged.
		/// </summary>
		public static void pushAgentTriplet(IAgent agent, SharedCrossProcessData cache)
		{
			string[] agentTriplet = agent.IAgent_getHostProcessAgentTriplet();
			if (agentTriplet.Length != 3) {
				return;
			}
			AppMapCrossProcessHelper.setCallingHost(cache, agentTriplet[0]);
			AppMapCrossProcessHelper.setCallingProcess(cache, agentTriplet[1]);
			AppMapCrossProcessHelper.setCallingAgent(cache, agentTriplet[2]);
		}

		/// <summary>
		/// Prefers an owner formatted from the invocation, then the applicationName parameter, and
		/// returns null when the configuration step gives null or the null owner. The lazy subclass
		/// overrides this to check the parent owner first.
		/// </summary>
		protected internal virtual IAppMapOwner getOwner(InvocationData data)
		{
			IAppMapOwner owner = getOwnerFromInvocationObject(data);
			if (!owner.isNullInstance()) 
			{
				return owner;
			}
			owner = getOwnerFromConfiguration();
			if (owner != null && !owner.isNullInstance()) 
			{
				return owner;
			}
			return null;
		}

		protected internal virtual IAppMapOwner getOwnerFromInvocationObject(InvocationData data)
		{
			string ownerName = formatParameterizedName(data);
			if (ownerName != null)
			{
				return getNameHelper().getOwnerFromData(ownerName, data, true);
			}
			return getNameHelper().getNullOwner();
		}

		protected internal virtual IAppMapOwner getOwnerFromConfiguration()
		{
			string ownerName = getParameter("applicationName");
			if (ownerName != null)
			{
				return getNameHelper().getOwnerFromData(ownerName, null, true);
			}
			return getNameHelper().getNullOwner();
		}

		protected internal virtual IAppMapOwner getOwnerFromParent()
		{
			return getNameHelper().peekCurrentOwnerName();
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}

		public override bool ITracerFactory_isShutoff()
		{
			// Shut off when construction failed or the owner type was wrong, or when the AppMap
			// service has not started or is disabled.
			return fIsShutoff || !AppMapService.hasStarted() || !AppMapService.isAppMapEnabled();
		}

		public override void ITracerFactory_addMetricNameFormatListener(IMetricNameFormatListener metricNameFormatListener)
		{
		}

		public virtual Type getPluginClass()
		{
			return typeof(AppMapApplicationNameTracer);
		}

		public virtual string getName()
		{
			return getPluginClass().FullName;
		}

		public virtual void replay_crossProcess(InvocationData data, SharedCrossProcessData cache)
		{
			if (!AppMapService.isRequiresReplayedAtCrossProcessExit())
			{
				return;
			}

			string ownerName = canUseStaticNameFormatter ? AppMapApplicationNameFormatter.quickGetComponentName(getAgent(), getModuleFeedback(), data) : formatParameterizedName(data);
			if (ownerName == null)
			{
				ownerName = getParameter("applicationName");
			}
			IAppMapOwner owner = getNameHelper().getOwnerFromData(ownerName, data, true);
			getNameHelper().pushCurrentOwnerNameForCrossProcess(data.getSharedCrossProcessData(), owner);
			// Marking the transaction as checked makes AppMapLazyNameTracer skip its own lazy push
			// for the rest of this transaction.
			VirtualStack.TransactionCache tCache = VirtualStack.getTransactionCache();
			tCache.fHasAlreadyCheckedAppMapLazyName = true;
		}
			
		public virtual bool replay_startTrace(int tracerIndex, InvocationData data, IAppMapStack stack)
		{
			fTracingEnabled = !ITracerFactory_isShutoff();
			if (!fTracingEnabled) {
				return true;
			}
			// The parent is read before anything is pushed, so it can be compared with the owner
			// resolved for this call.
			IAppMapOwner parentOwner = getNameHelper().peekCurrentOwnerName();
			IAppMapOwner owner = getOwner(data);
			if (owner == null) 
			{
				owner = getOwnerFromParent();
			}
			if (owner != null) 
			{
				// Example: parent owner A with resolved owner B, or no parent at all, marks the
				// data with AppMap.NewName; resolving A again under parent A leaves it unmarked.
				if (parentOwner == null || !parentOwner.Equals(owner)) 
				{
					data.put(kNewAppMapNameKey, BooleanGlue.kTrue);
				}
				getNameHelper().pushCurrentOwnerName(null, owner);
			}
			return true;
		}

		public virtual bool replay_finishTrace(int tracerIndex, InvocationData data, IAppMapStack stack)
		{
			if (!fTracingEnabled) {
				return true;
			}
			getNameHelper().popCurrentOwnerName(null);
			return true;
		}

		public virtual bool actsOnStack(IStackType type)
		{
			// Application owners act on every stack type; any other owner type acts only on the
			// kStackTypeClassBT and kStackTypeClassMethodBT stacks.
			if (fOwnerType.Equals("Application")) {
				return true;
			}
			return (type == AppMapService.kStackTypeClassBT || type == AppMapService.kStackTypeClassMethodBT);
		}

		public virtual bool replay_shutdown(int tracerIndex, InvocationData data, IAppMapStack stack)
		{
			return getNameHelper().reset();
		}

		public virtual bool isAppMapNameTracer()
		{
			return true;
		}

		public virtual bool canCacheInvocationData()
		{
			return true;
		}

		public virtual bool canCacheTracerInstances()
		{
			return false;
		}

		public virtual bool canCacheComponentNames()
		{
			return false;
		}

		public virtual string getParam(string key)
		{
			return null;
		}
	}
}
