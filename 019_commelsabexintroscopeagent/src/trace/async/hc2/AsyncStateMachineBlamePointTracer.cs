/*
 * Blame-point tracer for async state machines. It runs an AsyncStateMachineHelperTracer before the
 * base BlamePointTracer work on start, on end and when loading start data. When the IsBTRole
 * parameter is true, it acts only for invocations whose state-machine context holds the
 * business-definition placeholder. In that role it marks those invocations so that finishTrace
 * runs only where startTrace did, builds elements through constructTransactionElementBtc, and
 * offers no new transaction instance elements. When the invocation data carries a skip map, the
 * tracer registers itself as the parameter callback so that the map is copied into the reported
 * parameters. ShouldUpdateMetrics always returns false.
 */
using System;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.trace.hotspot;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.collections;
using com.melsabex.util.container.@delegate;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.IntroscopeAgent.trace;
using com.melsabex.introscope.agent.trace.service;
using com.melsabex.util.file;
using com.melsabex.introscope.agent.blame;
using com.melsabex.dotnetglue.java.util;

using com.melsabex.introscope.agent.trace.async.hc2;

namespace com.melsabex.introscope.agent.trace.async.hc2
{
    public class AsyncStateMachineBlamePointTracer : BlamePointTracer, IInvocationDataParameterCallback
    {
        private readonly IModuleFeedbackChannel logger;
        /// <summary>
        /// Set from the IsBTRole tracer parameter, which defaults to false. It is fixed for the
        /// tracer's lifetime.
        /// </summary>
        bool IsBTRole;
        private IAgent agent;
        /// <summary>
        /// Shares this tracer's agent, parameters, probe and module. It is called before the base
        /// class on each start and end.
        /// </summary>
        private readonly AsyncStateMachineHelperTracer helper;
        private readonly Module module = new Module("AsyncStateMachineBlamePointTracer");
        private readonly INameFormatter nameFormatter = ATracerFactory.kDefaultFormatter;

        /// <summary>
        /// Key looked up in the state-machine context's FormatterCache to decide whether a BT-role
        /// tracer handles an invocation.
        /// </summary>
        public static readonly String BIZDEF_PLACEHOLDER = "{Business Definition}";
        /// <summary>
        /// Invocation-data key built from the class name. Its presence records that a BT-role start
        /// went ahead.
        /// </summary>
        private static readonly String BT_ASYNC_KEY = typeof(AsyncStateMachineBlamePointTracer).Name + "_BTAsync";
        /// <summary>
        /// Only the presence of this object matters, not its value.
        /// </summary>
        private static readonly object SENTINEL = new object();

        public AsyncStateMachineBlamePointTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe,
            object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            logger = agent.IAgent_getModuleFeedback();
            this.agent = agent;
            helper = new AsyncStateMachineHelperTracer(agent, parameters, probe, sampleTracedObject, module);
            IsBTRole = calculateBooleanParameter("IsBTRole", false);
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {

            // Null when the helper returns no data or returns something other than a
            // StateMachineTransactionContext.
            StateMachineTransactionContext transactionContext = helper.loadStartTraceData(data) as StateMachineTransactionContext;

            // In the BT role, an invocation without a context or without the placeholder is
            // skipped entirely: no base start and no marker. The matching check in
            // ITracer_finishTrace then skips the finish as well.
            if (IsBTRole)
            {
                if ((transactionContext != null) &&
                    (transactionContext.FormatterCache.containsKey(BIZDEF_PLACEHOLDER)))
                {
                    data.put(BT_ASYNC_KEY, SENTINEL);
                }
                else
                {
                    return;
                }
            }

            base.ITracer_startTrace(tracerIndex, data);

            // After the base start, a skip map in the invocation data makes this object the
            // parameter callback, which copies the map in
            // IInvocationDataParameterCallback_addParameters.
            if (data.get(KAgentConstants_TR.KINVOCATION_DATA_SKIP_MAP) != null)
            {
                data.setParameterCallback(this);
            }
        }

        public override void doOnStartTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
            // The helper runs first, so its bookkeeping is in place before the base class handles
            // the element.
            helper.doOnStartTrace(tracerIndex, elementData, element);
            base.doOnStartTrace(tracerIndex, elementData, element);
        }

        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
            helper.doOnEndTrace(tracerIndex, elementData, element);
            base.doOnEndTrace(tracerIndex, elementData, element);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {

            // Without the marker set in startTrace, a BT-role finish is dropped. This keeps
            // finishes paired with the starts that actually ran.
            if (IsBTRole && (data.get(BT_ASYNC_KEY) == null))
            {
                return;
            }
            
            base.ITracer_finishTrace(tracerIndex, data);
        }

        protected override MelsabexTransactionElement constructTransactionElement(object key, string metricName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation probeInformation)
        {
            // In the BT role, elements are built by constructTransactionElementBtc, which can be
            // overridden. Otherwise the base builder is used.
            if (IsBTRole)
            {
                return constructTransactionElementBtc(key, metricName, blameStatus, isStartTrace, parent, previous, start,
                                                     probeInformation);
            }
            return base.constructTransactionElement(key, metricName, blameStatus, isStartTrace, parent, previous, start, probeInformation);
        }

        protected virtual MelsabexTransactionElement constructTransactionElementBtc(object key, string metricName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation probeInformation)
        {
            // Builds a transaction element with its own metric repositories.
            MelsabexTransactionStructure structure = getMelsabexTransactionStructureInstance();
            // With contextual metrics, the timer, per-interval, stalls and errors metrics are kept
            // per repository in contextMap. Without them, each metric array is registered in the
            // global gatherer.
            bool hasContextualMetrics = computeHasContextualMetrics();
            MapGlue contextMap = null;
            if (hasContextualMetrics)
            {
                contextMap = new HashMapGlue(4);
            }
            ListGlue metricList = new ArrayListGlue(4);
            IRepository concurrentInvocationRepository = null;
            IRepository minMaxAvgRepository = null;
            IRepository stallsRepository = null;
            IRepository errorsRepository = null;
            IRepository intervalRepository = null;
            // When ShouldCreateMetrics is false, all repositories stay null, and an empty metric
            // group is still registered below.
            if (ShouldCreateMetrics())
            {
                // Concurrent-invocation metrics always go to the global gatherer, even with
                // contextual metrics. The repository that putIntoGlobalGathererIfAbsent returns is
                // the one passed to the element.
                com.melsabex.introscope.spec.metric.AgentMetric[] metrics = createConcurrentInvocationMetricBtc(getConcurrentInvocationMetricName(metricName));
                concurrentInvocationRepository = getSharedRepositoryNoSharedStructure(false);
                concurrentInvocationRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(metrics), concurrentInvocationRepository);
                // Only the first metric of each array is listed for the metric group.
                metricList.add(metrics[0]);

                metrics = createTimerMetricBtc(getTimerMetricName(metricName));
                minMaxAvgRepository = getSharedRepository(AverageMetricGathererWrapper.getFactory(true), fNumberOfStripes);
                if (hasContextualMetrics)
                {
                    contextMap.put(minMaxAvgRepository, metrics);
                }
                else
                {
                    minMaxAvgRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(metrics), minMaxAvgRepository);
                }
                metricList.add(metrics[0]);

                metrics = createPerIntervalMetricBtc(getPerIntervalMetricName(metricName));
                intervalRepository = getSharedRepository(true, fNumberOfStripes);
                if (hasContextualMetrics)
                {
                    contextMap.put(intervalRepository, metrics);
                }
                else
                {
                    intervalRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(metrics), intervalRepository);
                }
                metricList.add(metrics[0]);

                // Stalls and errors are added only when standard blame metrics are forced. So
                // metricList holds 3 metrics without forcing and 5 with it.
                if (shouldForceStandardBlameMetrics())
                {
                    metrics = createStallsMetricBtc(getStallsMetricName(metricName));
                    stallsRepository = getSharedRepositoryNoSharedStructure(false);
                    if (hasContextualMetrics)
                    {
                        contextMap.put(stallsRepository, metrics);
                    }
                    else
                    {
                        stallsRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(metrics), stallsRepository);
                    }
                    metricList.add(metrics[0]);

                    metrics = createErrorsMetricBtc(getErrorsMetricName(metricName));
                    errorsRepository = getSharedRepository(true, fNumberOfStripes);
                    if (hasContextualMetrics)
                    {
                        contextMap.put(errorsRepository, metrics);
                    }
                    else
                    {
                        errorsRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(metrics), errorsRepository);
                    }
                    metricList.add(metrics[0]);
                }
                else
                {
                    stallsRepository = null;
                    errorsRepository = null;
                }
            }

            // The group is registered under the element's metric name with whatever metrics were
            // collected, possibly none.
            getAgent().IAgent_getMetricRecordingAdministrator().addMetricGroup(metricName, metricList);

            var newStartElem = new MelsabexTransactionElement(key, metricName, getBlameStatus(), isStartTrace, parent, previous, start, contextMap, minMaxAvgRepository, intervalRepository, concurrentInvocationRepository, errorsRepository, stallsRepository, probeInformation, subscribeToDownstreamErrors(), subscribeToDownstreamStalls(), getFilterEnablerBit());
            return newStartElem;
        }

        public override void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
        {
            // BT-role tracers do not offer transaction instance elements on end, and they skip the
            // same step on start below.
            if (IsBTRole)
                return;
            base.offerNewTransactionInstanceElementOnEndTrace(tracerIndex, data, newElement);
        }

        public override void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
        {
            if (IsBTRole)
                return;
            base.offerNewTransactionInstanceElementOnStartTrace(tracerIndex, data, newElement);
        }
        protected override bool ShouldUpdateMetrics()
        {
            return false;
        }

        /**
        ITracerFactory mathods
        **/

        public override bool ITracerFactory_isShutoff()
        {

            //if shutoff, dont do anything
            //This is not expected as we would not be adding this transaction if it was specifically shutoff, but still doing it.
            return false;
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kInstance;
        }

        /// <summary>
        /// Called back for invocations that registered this tracer in ITracer_startTrace. The skip
        /// map string is forwarded unchanged, and nothing is added when it is absent.
        /// </summary>
        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            String skipTracingAllMetricsMap = (String)data.get(KAgentConstants_TR.KINVOCATION_DATA_SKIP_MAP);
            if (skipTracingAllMetricsMap != null)
            {
                parameters.put(KAgentConstants_TR.KINVOCATION_DATA_SKIP_MAP, skipTracingAllMetricsMap);
            }
        }
    }
}
