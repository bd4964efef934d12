/*
 * Identifies the business transaction for Web API calls and runs the base blame tracer's start and
 * finish only when one is found. A per-thread call depth lets only the outermost traced call on a
 * thread do any work. startTrace records in the invocation data whether the base start ran, and
 * finishTrace reads that record to decide whether to call the base finish. A found transaction
 * goes into the invocation data and the transaction cache. This tracer then registers as the
 * parameter callback that adds the transaction's names to trace parameters.
 * constructTransactionElement builds the metric gatherers for each element.
 */
namespace com.melsabex.introscope.agent.MVC {
	using com.melsabex.introscope.agent.blame;
	using com.melsabex.introscope.agent.common.util;
	using com.melsabex.introscope.agent.trace;
	using com.melsabex.introscope.agent.trace.asp;
	using com.melsabex.introscope.agent.trace.asp.hc2;
	using com.melsabex.introscope.agent.trace.cas;
	using com.melsabex.introscope.agent.trace.hc2;
	using com.melsabex.introscope.spec.agent.beans.bizdef;
	using com.melsabex.introscope.spec.agent.bizdef;
	using com.melsabex.introscope.spec.metric;
	using com.melsabex.util;
	using com.melsabex.util.feedback;
	using com.melsabex.util.properties;
	using com.melsabex.dotnetglue.java.util;
	using com.melsabex.dotnetglue.java.lang;
	using System.Web;
	using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
	using Helper = com.melsabex.introscope.agent.common.util.Helper;

	/// <summary>
	/// This class extends BlamePointTracer to produce metrics to identify resource consumption during methods related to Web API support.
	/// </summary>
	public class BizIdentificationWebAPITracer : BlamePointTracer, IInvocationDataParameterCallback {

		/// <summary>
		/// Set when the business-definition support could not be loaded; both trace methods then
		/// return without doing work, after keeping the call depth balanced.
		/// </summary>
		internal bool fShutoff;
		/// <summary>
		/// Loaded once in the constructor and asked, on each outermost call, for the business
		/// transaction matching the request context.
		/// </summary>
		internal IBizDefSupportBean fBizDefSupport;
		/// <summary>
		/// Static, so all instances share it; each thread gets its own MutableInteger counting how
		/// deeply traced calls are nested on that thread.
		/// </summary>
		private static readonly ThreadLocalGlue sStackDepthLocal = new AnonymousClassThreadLocal();
		private static readonly Module
		module = new Module("BizIdentificationWebAPITracer");

		/// <summary>
		/// Invocation-data key whose boolean value tells finishTrace whether startTrace reached the
		/// base start for this call.
		/// </summary>
		private const string BIZ_IDENTIFICATION_WEBAPI_TRACER = "BASE_CLASS_CALLED";

		/// <summary>
		/// Counter kept in the thread-local and changed in place, so the thread-local never needs a
		/// new value set after its first read.
		/// </summary>
		private sealed class MutableInteger {
			private int i;

			public MutableInteger(int initVal) {
				this.i = initVal;
			}

			public void inc() {
				i++;
			}

			public void dec() {
				i--;
			}

			public int getValue() {
				return i;
			}

			public void clear() {
				i = 0;
			}
		}

		/// <summary>
		/// Loads the business-definition support by factory name; any failure logs a warning
		/// (details only at verbose level) and leaves the tracer shut off instead of failing
		/// construction.
		/// </summary>
		public BizIdentificationWebAPITracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject) {
			try {
				fBizDefSupport = (IBizDefSupportBean)getAgent().IAgent_getTracerAdministrator().loadTraceSupport("com.melsabex.introscope.agent.bizdef.BizDefAdministratorFactory", "").getTraceSupportInstance();
				fShutoff = false;
			} catch (System.Exception t) {
				getAgent().IAgent_getModuleFeedback().warn(module, "Tracer failed initialization");
				getAgent().IAgent_getModuleFeedback().verbose(module, "Tracer failed initialization", t);
				fShutoff = true;
			}
		}

		/// <summary>
		/// The depth is incremented before anything else, so each call must be matched by the
		/// decrement in finishTrace even when it returns early. Example: an outer call raises the
		/// depth to 1 and proceeds; a nested call on the same thread raises it to 2 and returns at
		/// once.
		/// </summary>
		public override void ITracer_startTrace(int tracerIndex, InvocationData data) {
			MutableInteger callDepth = (MutableInteger)sStackDepthLocal.getValue();
			callDepth.inc();
			if (callDepth.getValue() > 1) {
				// Mitigates recursion
				return;
			}
			bool isDebugEnabled = getModuleFeedback().isDebugEnabled();

			try {
				if (fShutoff) {
					return;
				}
				// Written false before identification, so finishTrace finds the key and skips the
				// base finish when no transaction is identified here.
				data.put(BIZ_IDENTIFICATION_WEBAPI_TRACER, false);

				// If business transaction is identified by other classes (i.e. System.Web, OWIN etc.), don't try to identify
				BooleanGlue bizDefIdentified = (BooleanGlue)data.get_Renamed("introscope.agent.bizDefIdentified");
				// Proceeds when the flag is absent or false; a true flag means another layer
				// already identified the transaction.
				if (bizDefIdentified == null || (bizDefIdentified != null && bizDefIdentified.Equals(BooleanGlue.kFalse))) {

					// Prefers the invocation object's HttpContext property and falls back to the
					// context of the current request.
					object httpContext = ReflectionUtil.GetProperty(data.getInvocationObject(), new string[] { "HttpContext" });
					if (httpContext == null) {
						httpContext = HttpContext.Current;
					}
					IHttpContextWrapper contextW = new HttpContextWrapper(data.getAgent(), httpContext);
					IBizTrx bizTrx = fBizDefSupport.getBusinessTransactionComponent(data, contextW, true);
					if (bizTrx == null) {
						if (isDebugEnabled) {
							getModuleFeedback().debug(module, "ITracer_startTrace After calling getBusinessTransactionComponent, bizTrx is NULL");
						}
					}
					else {
						data.put("BusinessTrxData", bizTrx);
						// Also placed in the transaction cache, so later tracing on this thread
						// can see the same transaction.
						VirtualStack.getTransactionCache().setBizTrx(bizTrx);

						if (isDebugEnabled) {
							string msg = string.Format("ITracer_startTrace Added a bizTrx under key {0}", "BusinessTrxData");
							getModuleFeedback().debug(module, msg);
						}

						// In the ITracer_finishTrace callback below we check whether startTrace was called or not. This flag will tell us that.
						// We are tracking this based on data params (instead of fInvocationIndexInstanceHasEntered and fInvocationData
						// in the base class) because we want to call finishTrace base implementation only if the startTrace was called.
						data.setParameterCallback(this);
						data.put(BIZ_IDENTIFICATION_WEBAPI_TRACER, true);
						base.ITracer_startTrace(tracerIndex, data);
					}
				}
			} catch (System.Exception t) {
				getModuleFeedback().error(module, t.Message);
				if (isDebugEnabled) {
					getModuleFeedback().debug(module, t.Message, t);
				}
			}
		}

		/// <summary>
		/// Decrements before the shutoff check so the depth stays balanced with startTrace; only
		/// the call that brings it back to 0 continues. Example: outer start 1, nested start 2,
		/// nested finish 1 returns, outer finish 0 continues.
		/// </summary>
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data) {
			bool isDebugEnabled = getModuleFeedback().isDebugEnabled();
			try {
				MutableInteger callDepth = (MutableInteger)sStackDepthLocal.getValue();
				callDepth.dec();
				if (callDepth.getValue() > 0) {
					// Mitigates recursion
					return;
				}
				if (fShutoff) {
					return;
				}

				if (!(bool)data.get_Renamed(BIZ_IDENTIFICATION_WEBAPI_TRACER)) {
					if (isDebugEnabled) {
						string msg = string.Format("ITracer_finishTrace base class startTrace was not called");
						getModuleFeedback().debug(module, msg);
					}
					return;
				}

				base.ITracer_finishTrace(tracerIndex, data);
			} catch (System.Exception t) {
				getModuleFeedback().error(module, t.Message);
				if (isDebugEnabled) {
					getModuleFeedback().debug(module, t.Message, t);
				}
			}
		}

		/// <summary>	Method to construct nested structure.
		/// 	The method first gets the structure to be used. Then the created MelsabexTransactionElement
		/// 	is constructed based on the possible current metric settings. </summary>
		/// <returns>	The constructed MelsabexTransactionElement. </returns>
		protected override MelsabexTransactionElement constructTransactionElement(object key, string metricName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation probeInformation) {
			// Builds gatherers for concurrent, timer and per-interval metrics, plus stall and
			// error metrics when standard blame metrics are forced. The list then holds 3 or 5
			// metrics, or none when ShouldCreateMetrics is false, and is registered as a group
			// under metricName in every case.
			MelsabexTransactionStructure melsabexTransactionStructure = getMelsabexTransactionStructureInstance();
			bool hasContextualMetrics = computeHasContextualMetrics();
			MapGlue map = null;
			// With contextual metrics, the timer, per-interval, stall and error gatherers go into
			// this map keyed by gatherer. Without them, each gatherer is replaced by the globally
			// shared one for its metric array.
			if (hasContextualMetrics) {
				map = new HashMapGlue(4);
			}

			ListGlue metricCollection = new ArrayListGlue(4);
			IRepository concurrentMetricGatherer = null;
			IRepository timerMetricGatherer = null;
			IRepository stallMetricGatherer = null;
			IRepository perIntervalGatherer = null;
			IRepository errorSet = null;

			// Here is where we decide whether to collect metrics: based on flag in agent profile
			if (ShouldCreateMetrics()) {
				AgentMetric[] concurrentMetric = createConcurrentInvocationMetricBtc(getConcurrentInvocationMetricName(metricName));
				concurrentMetricGatherer = getSharedRepositoryNoSharedStructure(false); // concurrent metrics are never discarded
				// The concurrent gatherer always goes through the global table, even with
				// contextual metrics, and is never put in the map.
				concurrentMetricGatherer = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(concurrentMetric), concurrentMetricGatherer);
				metricCollection.add(concurrentMetric[0]);

				AgentMetric[] timerMetric = createTimerMetricBtc(getTimerMetricName(metricName));
				timerMetricGatherer = getSharedRepository(AverageMetricGathererWrapper.getFactory(true), fNumberOfStripes);
				if (hasContextualMetrics) {
					map.put(timerMetricGatherer, timerMetric);
				}
				else {
					timerMetricGatherer = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(timerMetric), timerMetricGatherer);
				}
				metricCollection.add(timerMetric[0]);

				AgentMetric[] perIntervalMetric = createPerIntervalMetricBtc(getPerIntervalMetricName(metricName));
				perIntervalGatherer = getSharedRepository(true, fNumberOfStripes); // per interval metrics are always discarded
				if (hasContextualMetrics) {
					map.put(perIntervalGatherer, perIntervalMetric);
				}
				else {
					perIntervalGatherer = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(perIntervalMetric), perIntervalGatherer);
				}
				metricCollection.add(perIntervalMetric[0]);

				if (shouldForceStandardBlameMetrics()) {
					AgentMetric[] stallMetric = createStallsMetricBtc(getStallsMetricName(metricName));
					stallMetricGatherer = getSharedRepositoryNoSharedStructure(false);
					if (hasContextualMetrics) {
						map.put(stallMetricGatherer, stallMetric);
					}
					else {
						stallMetricGatherer = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(stallMetric), stallMetricGatherer);
					}
					metricCollection.add(stallMetric[0]);

					AgentMetric[] errorsMetric = createErrorsMetricBtc(getErrorsMetricName(metricName));
					errorSet = getSharedRepository(true, fNumberOfStripes);
					if (hasContextualMetrics) {
						map.put(errorSet, errorsMetric);
					}
					else {
						errorSet = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(errorsMetric), errorSet);
					}
					metricCollection.add(errorsMetric[0]);
				}
				else {
					stallMetricGatherer = null;
					errorSet = null;
				}
			}

			getAgent().IAgent_getMetricRecordingAdministrator().addMetricGroup(metricName, metricCollection);

			return (
				new MelsabexTransactionElement(key, metricName, blameStatus, isStartTrace, parent, previous, start, map, timerMetricGatherer, perIntervalGatherer, concurrentMetricGatherer, errorSet, stallMetricGatherer, probeInformation, subscribeToDownstreamErrors(), subscribeToDownstreamStalls(), getFilterEnablerBit()));
		}

		/// <summary>
		/// Reached through the parameter callback that startTrace registers once a transaction is
		/// found.
		/// </summary>
		public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters) {
			addBizDefParameters(data, parameters);
		}

		/// <summary>
		/// Adds nothing when no transaction was stored. Otherwise it adds the definition and
		/// transaction names, and marks a forced trace when the transaction is not an identifying
		/// one.
		/// </summary>
		private static void addBizDefParameters(InvocationData data, MapGlue parameters) {
			IBizTrx bizDefObj = (IBizTrx)data.get_Renamed("BusinessTrxData");
			if (bizDefObj == null) {
				return;
			}
			parameters.put("Business Definition", bizDefObj.getBizFullName());
			parameters.put("CEM Business Transaction", bizDefObj.getBizTrxName());
			if (!bizDefObj.isIdentifying()) {
				parameters.put("CEM Force Trace", "true");
			}
		}

		private System.Web.HttpContext GetHttpContext(InvocationData data) {
			bool isDebugEnabled = getModuleFeedback().isDebugEnabled(module);

			if (isDebugEnabled) {
				getModuleFeedback().debug(module, "Trying to get HttpContext from " + data.getInvocationObject().GetType().ToString());
			}

			// Try to get HttpContext
			object context = Helper.GetProperty(data.getInvocationObject(), "HttpContext");
			if (context is System.Web.HttpContext) {
				return (System.Web.HttpContext)context;
			}

			// For 3.1 view of the agent -> For IIS Express
			object contextFromField = Helper.GetField(context, "_context");
			if (contextFromField is System.Web.HttpContext) {
				return (System.Web.HttpContext)contextFromField;
			}

			if (isDebugEnabled) {
				string msg = "Trying to get HttpContext from underlying object " + contextFromField.GetType().ToString();
				getModuleFeedback().debug(module, msg);
			}

			return null;
		}

		/// <summary>
		/// Gives each thread its own counter, starting at 0.
		/// </summary>
		private class AnonymousClassThreadLocal : ThreadLocalGlue {
			protected override object initialValue() {
				return new MutableInteger(0);
			}
		}
	}
}
