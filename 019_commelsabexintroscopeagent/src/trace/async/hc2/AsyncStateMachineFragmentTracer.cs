/*
 * Subclasses the frontend tracer to trace async state machine fragments, and does nothing unless
 * the IsFragmentsEnabled parameter is true. When enabled, start and finish trace delegate to the
 * base tracer, and start trace also marks SkipMap in the invocation data and the transaction
 * cache. Element construction registers timer, per-interval, concurrency and optional stall and
 * error metrics with contextual metrics reported on and a fixed blame status. The metric factories
 * overridden here pick their types from the same flag. Static helpers build a prefix from a
 * frontend's blame name, the resource separator and "Called " for metrics about a preceding
 * frontend or business transaction.
 */
using System;
using System.Web;

using com.melsabex.dotnetglue.java.@lang;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.spec.agent.beans.bizdef;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace.async.hc2
{
    using FrontendTracer = com.melsabex.introscope.agent.trace.hc2.FrontendTracer;
    public class AsyncStateMachineFragmentTracer : FrontendTracer
    {
        /// <summary>
        /// Last part of every prefix built by getCalledPrefix.
        /// </summary>
        private const string kCalledBackendsMetricPrefix = "Called ";
        private readonly Module module = new Module("AsyncStateMachineFragmentTracer");
        private readonly IModuleFeedbackChannel logger;
        private readonly INameFormatter nameFormatter = ATracerFactory.kDefaultFormatter;
        /// <summary>
        /// Read once in the constructor from the IsFragmentsEnabled tracer parameter, false when
        /// absent. It gates start and finish trace and chooses between plain and frontend metric
        /// types.
        /// </summary>
        private bool bIsFragmentsEnabled = false;
        private IAgent agent = null;

        public AsyncStateMachineFragmentTracer(com.melsabex.introscope.agent.IAgent agent, AttributeListing parameters,
            ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
        {
            logger = agent.IAgent_getModuleFeedback();
            this.agent = agent;
            bIsFragmentsEnabled = calculateBooleanParameter("IsFragmentsEnabled", false);
        }

        /// <summary>
        /// With fragments off, the call returns without tracing, and finish trace makes the same
        /// check on the same field, so base start and finish run in pairs.
        /// </summary>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            if (bIsFragmentsEnabled)
            {
                base.ITracer_startTrace(tracerIndex, data);
                // SkipMap is written only after base start trace, both on this call's data and in
                // the transaction cache.
                data.put("SkipMap", "True");
                data.putInTransactionCache("SkipMap", "True");
            }
        }

        public override void doOnStartTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
            base.doOnStartTrace(tracerIndex, elementData, element);
        }

        public override void doOnEndTrace(int tracerIndex, IStackElement elementData, ITransactionElement element)
        {
            base.doOnEndTrace(tracerIndex, elementData, element);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            if (bIsFragmentsEnabled)
            {
                base.ITracer_finishTrace(tracerIndex, data);
            }
        }

        /// <summary>
        /// Reports this tracer as never shut off, whatever the base would decide.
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
        /// Replaces every occurrence of Frontends with Fragments, so Frontends|Orders becomes
        /// Fragments|Orders; a name without Frontends comes back as is.
        /// </summary>
        public override string getComponentName(InvocationData data)
        {
            string userDefinedName = base.getComponentName(data);
            if (userDefinedName.Contains("Frontends"))
            {
                userDefinedName = userDefinedName.Replace("Frontends", "Fragments");
            }
            return userDefinedName;
        }

        /// <summary>
        /// Builds the concurrency, timer, per interval, stall and error metrics for one element.
        /// With contextual metrics on, every repository except concurrency is kept in the metricsWithContextualMetrics
        /// map rather than put into the global gatherer. Because hasContextualMetrics() below
        /// always returns true, that is the normal path, unless computeHasContextualMetrics decides
        /// otherwise.
        /// </summary>
        protected override MelsabexTransactionElement constructTransactionElement(Object key, string metricName, int blameStatus, bool isStartTrace,
            ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation probeInformation)
        {
            MelsabexTransactionStructure structureInstance = getMelsabexTransactionStructureInstance();
            bool hasContextualMetrics = computeHasContextualMetrics();
            MapGlue metricsWithContextualMetrics = null;
            if (hasContextualMetrics)
            {
                metricsWithContextualMetrics = new HashMapGlue(4);
            }
            ListGlue metricGroup = new ArrayListGlue(4);

            IRepository globalConcurrentInvocationDataStructureShareRepository = null;
            IRepository globalTimerMetricDataStructureShareRepository = null;
            IRepository globalErrorsMetricDataStructureShareRepository = null;
            IRepository globalPerIntervalMetricDataStructureShareRepository = null;
            IRepository globalStallsMetricDataStructureShareRepository = null;

            if (ShouldCreateMetrics())
            {
                AgentMetric[] concurrentInvocationMetric = createConcurrentInvocationMetric(getConcurrentInvocationMetricName(metricName));
                globalConcurrentInvocationDataStructureShareRepository = getSharedRepositoryNoSharedStructure(false);
                globalConcurrentInvocationDataStructureShareRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(concurrentInvocationMetric), globalConcurrentInvocationDataStructureShareRepository);
                metricGroup.add(concurrentInvocationMetric[0]);

                AgentMetric[] timerMetric = createTimerMetric(getTimerMetricName(metricName));
                globalTimerMetricDataStructureShareRepository = getSharedRepository(AverageMetricGathererWrapper.getFactory(true), fNumberOfStripes);
                if (hasContextualMetrics)
                {
                    metricsWithContextualMetrics.put(globalTimerMetricDataStructureShareRepository, timerMetric);
                }
                else
                {
                    globalTimerMetricDataStructureShareRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(timerMetric), globalTimerMetricDataStructureShareRepository);
                }
                metricGroup.add(timerMetric[0]);

                AgentMetric[] perIntervalMetric = createPerIntervalMetric(getPerIntervalMetricName(metricName));
                globalPerIntervalMetricDataStructureShareRepository = getSharedRepository(true, fNumberOfStripes);
                if (hasContextualMetrics)
                {
                    metricsWithContextualMetrics.put(globalPerIntervalMetricDataStructureShareRepository, perIntervalMetric);
                }
                else
                {
                    globalPerIntervalMetricDataStructureShareRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(perIntervalMetric), globalPerIntervalMetricDataStructureShareRepository);
                }
                metricGroup.add(perIntervalMetric[0]);

                if (shouldForceStandardBlameMetrics())
                {
                    AgentMetric[] stallsMetric = createStallsMetric(getStallsMetricName(metricName));
                    globalStallsMetricDataStructureShareRepository = getSharedRepositoryNoSharedStructure(false);
                    if (hasContextualMetrics)
                    {
                        metricsWithContextualMetrics.put(globalStallsMetricDataStructureShareRepository, stallsMetric);
                    }
                    else
                    {
                        globalStallsMetricDataStructureShareRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(stallsMetric), globalStallsMetricDataStructureShareRepository);
                    }
                    metricGroup.add(stallsMetric[0]);

                    AgentMetric[] errorsMetric = createErrorsMetric(getErrorsMetricName(metricName));
                    globalErrorsMetricDataStructureShareRepository = getSharedRepository(true, fNumberOfStripes);
                    if (hasContextualMetrics)
                    {
                        metricsWithContextualMetrics.put(globalErrorsMetricDataStructureShareRepository, errorsMetric);
                    }
                    else
                    {
                        globalErrorsMetricDataStructureShareRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(errorsMetric), globalErrorsMetricDataStructureShareRepository);
                    }
                    metricGroup.add(errorsMetric[0]);
                }
                else
                {
                    globalStallsMetricDataStructureShareRepository = null;
                    globalErrorsMetricDataStructureShareRepository = null;
                }
            }

            // The group is registered under metricName even when ShouldCreateMetrics is false and
            // the group is empty.
            getAgent().IAgent_getMetricRecordingAdministrator().addMetricGroup(metricName, metricGroup);

            // Uses getBlameStatus in place of the blameStatus argument. It also relies on the
            // non-Btc metric factories overridden below.
            MelsabexTransactionElement result = new MelsabexTransactionElement(key, metricName, getBlameStatus(), isStartTrace, parent, previous, start,
                metricsWithContextualMetrics, globalTimerMetricDataStructureShareRepository, globalPerIntervalMetricDataStructureShareRepository,
                globalConcurrentInvocationDataStructureShareRepository, globalErrorsMetricDataStructureShareRepository,
                globalStallsMetricDataStructureShareRepository, probeInformation, subscribeToDownstreamErrors(), subscribeToDownstreamStalls(),
                getFilterEnablerBit());

            return result;
        }

        /// <summary>
        /// Fixed blame status for every element this tracer builds.
        /// </summary>
        protected override int getBlameStatus()
        {
            return 3;
        }

        /// <summary>
        /// Empty overrides, so no new transaction instance element is offered on end or start
        /// trace.
        /// </summary>
        public override void offerNewTransactionInstanceElementOnEndTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
        { }

        public override void offerNewTransactionInstanceElementOnStartTrace(int tracerIndex, IStackElement data, ITransactionElement newElement)
        { }

        public override bool hasContextualMetrics()
        {
            return true;
        }

        /// <summary>
        /// Walks back along previous blame points from result, checking result itself first, and
        /// returns the start-trace blame point of the first frontend. It returns null when the
        /// chain ends without one, or at once for a null result. Example: for a result A that is
        /// not a frontend and whose previous point B is one, the loop moves to B, sees a frontend
        /// and returns B's start-trace blame point.
        /// </summary>
        public static IBlameTransactionElement getFrontendElementForCalledFragmentMetrics(IBlameTransactionElement result)
        {
            IBlameTransactionElement backendCandidate = result;
            while (backendCandidate != null)
            {
                if (backendCandidate.isFrontend())
                {
                    return backendCandidate.getStartTraceBlamePoint();
                }
                backendCandidate = backendCandidate.getPreviousBlamePoint();
                if (backendCandidate != null && backendCandidate.isFrontend())
                {
                    return backendCandidate.getStartTraceBlamePoint();
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the base end-trace element, then looks at the element that started this call. If
        /// that element has a previous blame point and standard blame metrics are forced, one more
        /// stalls metric is added to the element's stalls structure. Example: previous blame name X
        /// and component C give X, the resource separator, "Called " and then the stalls name for
        /// C.
        /// </summary>
        public override ITransactionElement getElementOnEndTrace(Object key, int tracerIndex, IStackElement dataElement, ITransactionElement parent)
        {
            //does not need transaction cache optimization when done, since the expectation is that it is one call per transaction at most
            InvocationData invData = (InvocationData)dataElement;
            MelsabexTransactionElement result = (MelsabexTransactionElement)base.getElementOnEndTrace(key, tracerIndex, invData, parent);

            // The cast requires the start cursor stored for this tracer index to be a blame
            // element.
            IBlameTransactionElement startElement = (IBlameTransactionElement)invData.getStartCursorAt(tracerIndex);
            IBlameTransactionElement frontend = startElement.getPreviousBlamePoint();
            if (frontend != null)
            {
                string componentName = invData.getComponentNameAt(tracerIndex);

                string calledPrefix = getCalledPrefix(frontend);

                if (shouldForceStandardBlameMetrics())
                {
                    AgentMetric[] stallsMetric = createStallsMetric(calledPrefix + getStallsMetricName(componentName));
                    result.addMetric(stallsMetric, result.fStallsDataStructure);
                }
            }

            return result;
        }

        /// <summary>
        /// The cast requires the element passed to be the concrete transaction element type.
        /// </summary>
        public static string getCalledPrefix(IBlameTransactionElement frontend)
        {
            String frontendKey = ((MelsabexTransactionElement)frontend).getBlameName();
            return getCalledPrefix(frontendKey);
        }

        /// <summary>
        /// A null key gives null; otherwise key K yields K followed by the resource separator and
        /// "Called ".
        /// </summary>
        public static string getCalledPrefix(string frontendKey)
        {
            if (frontendKey == null)
            {
                return null;
            }
            return frontendKey + KESESpecifierConstants.kResourceSeparatorString + kCalledBackendsMetricPrefix;
        }

        /// <summary>
        /// Same result as the base, cast to the concrete element type, so the base must return that
        /// type.
        /// </summary>
        public override ITransactionElement getElementOnStartTrace(Object key, int tracerIndex, IStackElement dataElement, ITransactionElement parent)
        {
            //does not need transaction cache optimization when done, since the expectation is that it is one call per transaction at most
            InvocationData invData = (InvocationData)dataElement;
            return (MelsabexTransactionElement)base.getElementOnStartTrace(key, tracerIndex, invData, parent);
        }

        /// <summary>
        /// Adds timer, per-interval and, when forced, stalls and errors metrics made by the Btc
        /// factories onto the existing repositories of result. Each name is prefixed with the
        /// business transaction's full name, and unlike createCalledMetrics this method registers
        /// no metric group.
        /// </summary>
        protected internal virtual void createCalledBusinessMetrics(int tracerIndex, InvocationData data, MelsabexTransactionElement result, IBizTrx businessTransaction)
        {
            string componentName = data.getComponentNameAt(tracerIndex);
            string fragmentName = businessTransaction.getBizFullName();

            string calledPrefix = getCalledPrefix(fragmentName);
            AgentMetric[] timerMetric = createTimerMetricBtc(calledPrefix + getTimerMetricName(componentName));
            result.addMetric(timerMetric, result.getTimerRepository());

            AgentMetric[] perIntervalMetric = createPerIntervalMetricBtc(calledPrefix + getPerIntervalMetricName(componentName));
            result.addMetric(perIntervalMetric, result.getPerIntervalRepository());

            if (shouldForceStandardBlameMetrics())
            {
                AgentMetric[] stallsMetric = createStallsMetricBtc(calledPrefix + getStallsMetricName(componentName));
                result.addMetric(stallsMetric, result.getStallsRepository());
                AgentMetric[] errorsMetric = createErrorsMetricBtc(calledPrefix + getErrorsMetricName(componentName));
                result.addMetric(errorsMetric, result.getErrorsRepository());
            }
        }

        /// <summary>
        /// The prefix comes from the previous point's blame name. A null name gives a null prefix,
        /// which C# concatenation treats as empty, so the metric names then carry no prefix.
        /// </summary>
        protected internal virtual void createCalledMetrics(int tracerIndex, InvocationData data, MelsabexTransactionElement result, IBlameTransactionElement previous)
        {
            string calledPrefix = AsyncStateMachineFragmentTracer.getCalledPrefix(previous);
            createCalledMetrics(tracerIndex, data, result, calledPrefix);
        }

        /// <summary>
        /// Adds the called metrics onto result's own repositories, and registers them as one group
        /// keyed by the prefix rather than by a metric name.
        /// </summary>
        private void createCalledMetrics(int tracerIndex, InvocationData data, MelsabexTransactionElement result, string calledPrefix)
        {
            string componentName = data.getComponentNameAt(tracerIndex);
            ListGlue metricGroup = new ArrayListGlue();
            AgentMetric[] timerMetric = createTimerMetric(calledPrefix + getTimerMetricName(componentName));
            result.addMetric(timerMetric, result.getTimerRepository());
            metricGroup.add(timerMetric[0]);

            AgentMetric[] perIntervalMetric = createPerIntervalMetric(calledPrefix + getPerIntervalMetricName(componentName));
            result.addMetric(perIntervalMetric, result.getPerIntervalRepository());
            metricGroup.add(perIntervalMetric[0]);

            if (shouldForceStandardBlameMetrics())
            {
                AgentMetric[] stallsMetric = createStallsMetric(calledPrefix + getStallsMetricName(componentName));
                result.addMetric(stallsMetric, result.getStallsRepository());
                metricGroup.add(stallsMetric[0]);
                AgentMetric[] errorsMetric = createErrorsMetric(calledPrefix + getErrorsMetricName(componentName));
                result.addMetric(errorsMetric, result.getErrorsRepository());
                metricGroup.add(errorsMetric[0]);
            }

            getAgent().IAgent_getMetricRecordingAdministrator().addMetricGroup(calledPrefix, metricGroup);
        }

        /// <summary>
        /// Each factory returns a one-element array. With fragments enabled it uses the plain
        /// metric type, otherwise the frontend variant, each with the placeholder name that matches
        /// the kind.
        /// </summary>
        protected override AgentMetric[] createTimerMetric(String formattedMetricName)
        {
            int metricType = bIsFragmentsEnabled ? MetricTypes.kIntegerDuration : MetricTypes.kFrontendIntegerDuration;
            AgentMetric metric = RepositoryFactory.unSafeGetMetricOfType(getAgent(), formattedMetricName, metricType,
                KMetricNameConstants.kPlaceHolderIntegerAverageName);
            return new AgentMetric[] { metric };
        }

        protected override AgentMetric[] createPerIntervalMetric(String formattedMetricName)
        {
            int metricType = bIsFragmentsEnabled ? MetricTypes.kLongIntervalCounter : MetricTypes.kFrontendLongIntervalCounter;
            AgentMetric metric = RepositoryFactory.unSafeGetMetricOfType(getAgent(), formattedMetricName, metricType,
                KMetricNameConstants.kPlaceHolderLongIntervalCounterName);
            return new AgentMetric[] { metric };
        }

        protected override AgentMetric[] createConcurrentInvocationMetric(String formattedMetricName)
        {
            int metricType = bIsFragmentsEnabled ? MetricTypes.kIntegerFluctuatingCounter : MetricTypes.kFrontendIntegerFluctuatingCounter;
            AgentMetric metric = RepositoryFactory.unSafeGetMetricOfType(getAgent(), formattedMetricName, metricType,
                KMetricNameConstants.kPlaceHolderIntegerFluctuatingCounterName);
            return new AgentMetric[] { metric };
        }

        /// <summary>
        /// Errors use the same interval-counter types and placeholder as per-interval metrics.
        /// </summary>
        protected override AgentMetric[] createErrorsMetric(String formattedMetricName)
        {
            int metricType = bIsFragmentsEnabled ? MetricTypes.kLongIntervalCounter : MetricTypes.kFrontendLongIntervalCounter;
            AgentMetric metric = RepositoryFactory.unSafeGetMetricOfType(getAgent(), formattedMetricName, metricType,
                KMetricNameConstants.kPlaceHolderLongIntervalCounterName);
            return new AgentMetric[] { metric };
        }

        /// <summary>
        /// Stalls use the aggregating fluctuating counter types.
        /// </summary>
        protected override AgentMetric[] createStallsMetric(String formattedMetricName)
        {
            int metricType = bIsFragmentsEnabled ? MetricTypes.kIntegerAggregatingFluctuatingCounter : MetricTypes.kFrontendIntegerAggregatingFluctuatingCounter;
            AgentMetric metric = RepositoryFactory.unSafeGetMetricOfType(getAgent(), formattedMetricName, metricType,
                KMetricNameConstants.kPlaceHolderIntegerAggregatingFluctuatingCounterName);
            return new AgentMetric[] { metric };
        }
    }
}
