/*
 * Blame-point tracer for async state machine methods that forwards start-trace loading and element
 * start/end hooks to an AsyncStateMachineHelperTracer before the base BlamePointTracer runs. The
 * IsBTRole parameter switches it into a second mode. In that mode a trace starts only when the
 * context loaded by the helper has a formatter entry for the business-definition placeholder, and
 * a sentinel stored in the invocation data lets finishTrace match exactly those starts. Elements
 * are then built with their own metric repositories and registered as a metric group, and
 * transaction instances are never offered. When invocation data holds "SkipMap", the tracer
 * registers itself to copy that value into the reported parameters.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using com.melsabex.introscope.agent;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.server;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.util;
using Entry = System.Collections.Generic.KeyValuePair<System.Object, System.Object>;

namespace com.melsabex.introscope.agent.trace.async.hc2
{
    using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
    /// <summary>
    /// <para> Tracer id: com.melsabex.introscope.agent.trace.async.hc2.AsyncStateMachineBlamePointTracer. </para>
    /// <para> Class name: com.melsabex.introscope.agent.trace.async.hc2.AsyncStateMachineBlamePointTracer.cs </para>
    /// </summary>
    public class AsyncStateMachineBlamePointTracer : BlamePointTracer, IInvocationDataParameterCallback
    {
        /// <summary>
        /// Read once from the "IsBTRole" parameter, default false. It switches trace start and
        /// finish, element construction and transaction-instance offering.
        /// </summary>
        private readonly bool IsBTRole;
        private readonly IAgent agent;
        /// <summary>
        /// Invocation-data key whose presence proves that a BT-role start went through.
        /// ITracer_finishTrace checks it so that finish runs only for invocations that actually
        /// started.
        /// </summary>
        private static readonly string BT_ASYNC_KEY = "AsyncStateMachineBlamePointTracer_BTAsync";

        private readonly IModuleFeedbackChannel logger = null;
		private readonly Module module = new Module("AsyncStateMachineBlamePointTracer");
		private readonly INameFormatter nameFormatter = ATracerFactory.kDefaultFormatter;

        /// <summary>
        /// Built with the same arguments plus this tracer's module. It supplies the start-trace
        /// context and handles every element start and end before the base tracer does.
        /// </summary>
        private readonly AsyncStateMachineHelperTracer helper;
        // A special marker that is unlikely to be an actual object that is kept inserted in
        // the invocation data map.
        private static readonly Object SENTINEL = new object();
        
        /// <summary>
        /// Formatter-cache key that a BT-role start requires. Public so that other code can use the
        /// same placeholder text.
        /// </summary>
        public static readonly string BIZDEF_PLACEHOLDER = "{Business Definition}";
        
        public AsyncStateMachineBlamePointTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            logger = agent.IAgent_getModuleFeedback();
            this.agent = agent;
            this.helper = new AsyncStateMachineHelperTracer(agent, parameters, probe, sampleTracedObject, module);
            IsBTRole = calculateBooleanParameter("IsBTRole", false);
        }

        #region startTrace - BTC ----------------------------
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // The "as" cast yields null when the helper returns nothing or a different type. In BT
            // role that skips the trace; outside BT role the context is not used.
            StateMachineTransactionContext context = helper.loadStartTraceData(data) as StateMachineTransactionContext;
            if (IsBTRole) {
                if (context != null && context.FormatterCache.containsKey(BIZDEF_PLACEHOLDER))
                {
                    // Only the presence of the key matters; the SENTINEL object itself is never
                    // inspected.
                    data.put(BT_ASYNC_KEY, SENTINEL);
                }
                else
                {
                    // Returning here skips the base start and the SkipMap callback and leaves no
                    // marker, so the matching ITracer_finishTrace also returns early.
                    return;
                }
            }
            base.ITracer_startTrace(tracerIndex, data);
            // Checked after the base start, so the callback is registered only for invocations
            // that this tracer actually started.
            if (data.get_Renamed("SkipMap")!=null) 
            {
                data.setParameterCallback(this);
            }
        }

        public override void doOnStartTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
            // Helper first, then base: the helper sees each element before the base blame-point
            // logic does, and the same order is kept in doOnEndTrace.
            this.helper.doOnStartTrace(tracerIndex, elementData, element);
            base.doOnStartTrace(tracerIndex, elementData, element);
        }

        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
            this.helper.doOnEndTrace(tracerIndex, elementData, element);
            base.doOnEndTrace(tracerIndex, elementData, element);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // Outside BT role finish always reaches the base. In BT role it does so only when
            // ITracer_startTrace stored the marker.
            if (IsBTRole && data.get_Renamed(BT_ASYNC_KEY) == null) 
            {
                return;
            }
            base.ITracer_finishTrace(tracerIndex, data);
        }

        protected override MelsabexTransactionElement constructTransactionElement(Object key, String metricName, int blameStatus, Boolean isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation probeInformation)
        {
            if (IsBTRole) 
            {
                return constructTransactionElementBtc(key, metricName, blameStatus, isStartTrace, parent, previous, start, probeInformation);
            } 
            else 
            {
                return base.constructTransactionElement(key, metricName, blameStatus, isStartTrace, parent, previous, start, probeInformation);   
            }
        }

        /// <summary>
        /// Creates the metric repositories for one BT-role element. When contextual metrics are on,
        /// the timer, per-interval, stall and error metrics go into a per-element repository map.
        /// Otherwise putIntoGlobalGathererIfAbsent registers them globally and returns the
        /// repository to use. The concurrent-invocation metric always goes to the global gatherer.
        /// The first metric of each array is collected into a group under metricName: 5 entries
        /// when standard blame metrics are forced, 3 otherwise, 0 when ShouldCreateMetrics is
        /// false.
        /// </summary>
        protected virtual MelsabexTransactionElement constructTransactionElementBtc(Object key, String metricName, int blameStatus, Boolean isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation probeInformation)
        {
            MelsabexTransactionStructure structure = getMelsabexTransactionStructureInstance();

            Boolean hasContextualMetrics = computeHasContextualMetrics();
            MapGlue fMelsabexMetricCache = null;
            if (hasContextualMetrics)
            {
                // Capacity 4 matches the most entries this map can receive: timer, per-interval,
                // stall and error. The concurrent-invocation metric never goes here.
                fMelsabexMetricCache = new com.melsabex.dotnetglue.java.util.HashMapGlue(4);
            }
            ListGlue cacheValues = new com.melsabex.dotnetglue.java.util.ArrayListGlue(4);

            // Metrics
            IRepository fConcurrentInvocationRepository = null;
            IRepository fAverageTimerRepository = null;
            IRepository fPerIntervalRepository = null;
            IRepository fAverageStallRateRepository = null;
            IRepository fErrorsPerIntervalRepository = null;
            
            if (ShouldCreateMetrics())
            {
                // Create concurrent invocation metric
                AgentMetric[] concurrentInvocationMetric = createConcurrentInvocationMetricBtc(getConcurrentInvocationMetricName(metricName));
                fConcurrentInvocationRepository = getSharedRepositoryNoSharedStructure(false);
                // The returned repository replaces the local one, so an entry already registered
                // for this metric array is reused rather than duplicated.
                fConcurrentInvocationRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(concurrentInvocationMetric), fConcurrentInvocationRepository);
                cacheValues.add(concurrentInvocationMetric[0]);

                // Create timer metric
                AgentMetric[] timerMetric = createTimerMetricBtc(getTimerMetricName(metricName));
                fAverageTimerRepository = getSharedRepository(AverageMetricGathererWrapper.getFactory(true), fNumberOfStripes);
                if (hasContextualMetrics)
                {
                    fMelsabexMetricCache.put(fAverageTimerRepository, timerMetric);
                } 
                else 
                {
                    fAverageTimerRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(timerMetric), fAverageTimerRepository);
                }           
                cacheValues.add(timerMetric[0]);


                // Create per interval metric
                AgentMetric[] perIntervalMetric = createPerIntervalMetricBtc(getPerIntervalMetricName(metricName));
                fPerIntervalRepository = getSharedRepository(true, fNumberOfStripes);
                if (hasContextualMetrics)
                {
                    fMelsabexMetricCache.put(fPerIntervalRepository, perIntervalMetric);
                }
                else
                {
                    fPerIntervalRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(perIntervalMetric), fPerIntervalRepository);
                }
                cacheValues.add(perIntervalMetric[0]);

                if (shouldForceStandardBlameMetrics())
                {
                    // Create stalls metric
                    AgentMetric[] averageStallRateMetric = createStallsMetricBtc(getStallsMetricName(metricName));
                    fAverageStallRateRepository = getSharedRepositoryNoSharedStructure(false);
                    if (hasContextualMetrics)
                    {
                        fMelsabexMetricCache.put(fAverageStallRateRepository, averageStallRateMetric);
                    }
                    else
                    {
                        fAverageStallRateRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(averageStallRateMetric), fAverageStallRateRepository);
                    }
                    cacheValues.add(averageStallRateMetric[0]);
                    // Create errors metric
                    AgentMetric[] errorMetric = createErrorsMetricBtc(getErrorsMetricName(metricName));
                    fErrorsPerIntervalRepository = getSharedRepository(true, fNumberOfStripes);
                    if (hasContextualMetrics)
                    {
                        fMelsabexMetricCache.put(fErrorsPerIntervalRepository, errorMetric);
                    }
                    else
                    {
                        fErrorsPerIntervalRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(errorMetric), fErrorsPerIntervalRepository);
                    }

                    cacheValues.add(errorMetric[0]);
                }
                else
                {

                    // Without forced standard metrics the element gets null stall and error
                    // repositories.
                    fAverageStallRateRepository = null;
                    fErrorsPerIntervalRepository = null;
                }
            }

            // Put Created metrics into Metric Record Administrator
            getAgent().IAgent_getMetricRecordingAdministrator().addMetricGroup(metricName, cacheValues);

            // Any repository that was not created is passed as null. The status comes from
            // getBlameStatus(), not from the blameStatus argument.
            MelsabexTransactionElement ret = new MelsabexTransactionElement(key, metricName, getBlameStatus(), isStartTrace, parent,
                    previous, start, fMelsabexMetricCache, fAverageTimerRepository, fPerIntervalRepository,
                    fConcurrentInvocationRepository,
                    fErrorsPerIntervalRepository, fAverageStallRateRepository, probeInformation,
                    subscribeToDownstreamErrors(), subscribeToDownstreamStalls(), getFilterEnablerBit());

            return ret;
        }

        public override void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
        {
            // We want to make sure we don't offer this transaction instance. 
            if (IsBTRole)
            {
                return;
            }

            base.offerNewTransactionInstanceElementOnEndTrace(tracerIndex, data, newElement);
        }
        /// <summary>
        /// Mirrors the end-trace override: in BT role no transaction instance element is offered at
        /// either start or end.
        /// </summary>
        public override void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
        {
            if (IsBTRole)
            {
                return;
            }
            base.offerNewTransactionInstanceElementOnStartTrace(tracerIndex, data, newElement);
        }

        /// <summary>
        /// Returns false in both roles, so the base tracer never takes its metric-update path for
        /// this tracer.
        /// </summary>
        protected override Boolean ShouldUpdateMetrics()
        {
            return false;
        }

        #endregion

        #region Properties  ------------------------------
        /// <summary>
        /// Unlike AsyncCorrelationTracer, this factory is never shut off.
        /// </summary>
        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }
        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kInstance;
        }
        /// <summary>
        /// Called back only when ITracer_startTrace saw "SkipMap" in the invocation data. A value
        /// that is not a String is dropped by the "as" cast.
        /// </summary>
        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            String skipMap = data.get_Renamed("SkipMap") as String;
            if (skipMap != null)
            {
                parameters.put("SkipMap", skipMap);
            }
        }


        #endregion
    }
}
