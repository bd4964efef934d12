/*
 * Blame-point tracer for MVC actions that identifies a request's business transaction and records
 * its metrics only at the outermost traced call on a thread. startTrace and finishTrace share a
 * per-thread depth counter: each start increments it and each finish decrements it, so nested
 * invocations on the same thread do nothing. At the outer start, unless the invocation data
 * already marks the business definition as identified, the tracer resolves the business
 * transaction from the HTTP context, stores it in the invocation data and the transaction cache,
 * registers itself as the parameter callback and runs the base start. A flag in the invocation
 * data tells finishTrace whether that base start ran, so the base finish runs only after it;
 * asynchronous actions are skipped at both ends.
 */
using System;
using System.Web;
using System.Reflection;

using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.agent.beans.bizdef;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace.asp;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.introscope.agent.blame;
using com.melsabex.util;
using com.melsabex.introscope.spec.agent.bizdef;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using Module = com.melsabex.util.feedback.Module;
using Helper = com.melsabex.introscope.agent.common.util.Helper;

namespace com.melsabex.introscope.agent.MVC
{
    public class BizIdentificationMVCTracer : BlamePointTracer, IInvocationDataParameterCallback
    {
        /// <summary>
        /// Key in the invocation data under which startTrace records whether the base start ran.
        /// </summary>
        private const string BIZ_IDENTIFICATION_MVC_TRACER = "BASE_CLASS_CALLED";
        /// <summary>
        /// Per-thread call depth, shared by every instance of this tracer because it is static.
        /// </summary>
        private static readonly ThreadLocalGlue sStackDepthLocal;
        private static readonly Module module;
        /// <summary>
        /// Static, so each construction overwrites it with that agent's feedback channel.
        /// </summary>
        private static IModuleFeedbackChannel logger;

        static BizIdentificationMVCTracer()
        {
            module = new Module("BizIdentificationMVCTracer");
            sStackDepthLocal = new AnonymousClassThreadLocal();
        }

        /// <summary>
        /// Counter object stored in the thread-local so the depth changes in place without setting
        /// the thread-local again.
        /// </summary>
        private sealed class MutableInteger
        {
            private int i;

            public MutableInteger(int initVal)
            {
                this.i = initVal;
            }

            public void inc()
            {
                i += 1;
            }

            public void dec()
            {
                i -= 1;
            }

            public int getValue()
            {
                return i;
            }

            public void clear()
            {
                i = 0;
            }
        }

        private class AnonymousClassThreadLocal : ThreadLocalGlue
        {
            /// <summary>
            /// Each thread gets its own counter starting at zero on first access.
            /// </summary>
            protected override Object initialValue()
            {
                return new MutableInteger(0);
            }
        }

        /// <summary>
        /// Set when construction fails; start and finish then return early, but only after
        /// adjusting the depth counter.
        /// </summary>
        internal bool fShutoff;
        internal IBizDefSupportBean fBizDefSupport;

        public BizIdentificationMVCTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) :
            base(agent, parameters, probe, sampleTracedObject)
        {
            try
            {
                logger = agent.IAgent_getModuleFeedback();
                // Loads the business definition support by class name; any exception here, a
                // failed cast included, shuts the tracer off instead of propagating.
                fBizDefSupport = (IBizDefSupportBean)getAgent().IAgent_getTracerAdministrator().loadTraceSupport("com.wily.introscope.agent.bizdef.BizDefAdministratorFactory", "").getTraceSupportInstance();
                fShutoff = false;
            }
            catch (Exception e)
            {
                getAgent().IAgent_getModuleFeedback().warn(module, "Tracer failed initialization");
                getAgent().IAgent_getModuleFeedback().verbose(module, "Tracer failed initialization", e);
                fShutoff = true;
            }

        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            bool isDebugEnabled = getModuleFeedback().isDebugEnabled();
            // Asynchronous actions return before the depth counter changes; finishTrace makes the
            // same check first, so the counter stays balanced.
            if (Helper.IsActionAsync(data, logger, module, isDebugEnabled))
                return;

            MutableInteger smStackDepth = (MutableInteger)sStackDepthLocal.getValue();
            smStackDepth.inc();
            // Example: an action traced inside another traced action on the same thread sees depth
            // 2 here and returns, leaving identification to the outer call.
            if (smStackDepth.getValue() > 1)
            {
                return;
            }
            try
            {
                // Checked after the increment so finishTrace's decrement still has a matching
                // increment.
                if (fShutoff)
                {
                    return;
                }
                //MVC 3 beta workaround: ITracer_finishTrace is called even if ITracer_startTrace exited early from this exception
                //If false, then finishTrace will exit early as the startTrace has aborted
                data.put(BIZ_IDENTIFICATION_MVC_TRACER, false);
                BooleanGlue bizDefAlreadyIdentified = (BooleanGlue)data.get_Renamed("introscope.agent.bizDefIdentified");
                // Identification runs only when no earlier step marked the business definition as
                // identified, that is when the flag is absent or false.
                if (bizDefAlreadyIdentified == null ||
                    (bizDefAlreadyIdentified != null && bizDefAlreadyIdentified.Equals(BooleanGlue.kFalse)))
                {
                    // The invoked object's HttpContext property is preferred; HttpContext.Current
                    // is the fallback when it yields null.
                    object httpContext = ReflectionUtil.GetProperty(data.getInvocationObject(), "HttpContext");
                    if (httpContext == null)
                        httpContext = HttpContext.Current;
                    HttpContextWrapper httpContextWrapper = new HttpContextWrapper(data.getAgent(), httpContext);

                    // The true argument asks the support bean to set properties while resolving. A
                    // null result leaves the flag false, so finishTrace skips the base finish.
                    IBizTrx bizTrx = fBizDefSupport.getBusinessTransactionComponent(data, (IHttpContextWrapper)httpContextWrapper, true /*setProperties*/);

                    if (bizTrx == null)
                    {
                        if (isDebugEnabled)
                            getModuleFeedback().debug(module, string.Format("ITracer_startTrace After calling getBusinessTransactionComponent, bizTrx is NULL"));
                        return;
                    }

                    // Stored under the key that addBizDefParameters reads back when the trace
                    // parameters are collected.
                    data.put("BusinessTrxData", bizTrx);

                    //Assumption: Once BizDef is created for a trx, it never changes. So, strictly not required to get
                    //            TransactionCache object to get the biz trx. Just use data.get_Renamed("BusinessTrxData)
                    VirtualStack.getTransactionCache().setBizTrx(bizTrx);
                    if (isDebugEnabled)
                    {
                        String msg = String.Format("ITracer_startTrace Added a bizTrx under key {0}", "BusinessTrxData");
                        getModuleFeedback().debug(module, msg);
                    }
                    // Registers this tracer so IInvocationDataParameterCallback_addParameters adds
                    // the business definition fields to this invocation's parameters.
                    data.setParameterCallback(this);
                    // Set just before the base start; any early return or exception before this
                    // point leaves it false.
                    data.put(BIZ_IDENTIFICATION_MVC_TRACER, true);

                    base.ITracer_startTrace(tracerIndex, data);
                }

            }
            catch (Exception e)
            {
                // Exceptions are logged and swallowed so the traced action continues; the depth
                // increment stays for finishTrace to undo.
                getModuleFeedback().error(module, e.Message);
                if (isDebugEnabled)
                    getModuleFeedback().debug(module, e.Message, e);
            }
        }

        /// <summary>
        /// Builds the transaction element and its metric repositories. When metrics are created,
        /// concurrent-invocation, timer and per-interval metrics are always made, while stalls and
        /// errors metrics are made only when standard blame metrics are forced. With contextual
        /// metrics on, every kind except the concurrent-invocation metrics goes into a
        /// repository-to-metrics map instead of the global gatherer.
        /// </summary>
        protected override MelsabexTransactionElement constructTransactionElement(Object key, String metricName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation probeInformation)
        {
            MelsabexTransactionStructure wts = getMelsabexTransactionStructureInstance();
            bool hasContextualMetrics = computeHasContextualMetrics();
            MapGlue metricsWithContextualMetrics = null;
            if (hasContextualMetrics)
            {
                metricsWithContextualMetrics = new HashMapGlue(4);
            }
            ListGlue list;
            list = new ArrayListGlue(4);
            IRepository concurrentInvocationMetricsRepository = null;
            IRepository timerMetricsRepository = null;
            IRepository stallsMetricsRepository = null;
            IRepository errorsMetricsRepository = null;
            IRepository resourceMetricsRepository = null;

            // When metric creation is off, every repository stays null and an empty metric group
            // is still registered under the name.
            if (ShouldCreateMetrics())
            {
                AgentMetric[] concurrentInvocationMetrics = createConcurrentInvocationMetricBtc(getConcurrentInvocationMetricName(metricName));
                concurrentInvocationMetricsRepository = getSharedRepositoryNoSharedStructure(false);//not a GOLDEN
                // The repository returned by the global gatherer replaces the local one, and that
                // returned value is what the element receives.
                concurrentInvocationMetricsRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(concurrentInvocationMetrics), concurrentInvocationMetricsRepository);
                // Only the first metric of each array is added to the group list.
                list.add(concurrentInvocationMetrics[0]);

                AgentMetric[] timerMetrics = createTimerMetricBtc(getTimerMetricName(metricName));
                // Timer metrics use an averaging gatherer factory striped by fNumberOfStripes.
                timerMetricsRepository = getSharedRepository(AverageMetricGathererWrapper.getFactory(true), fNumberOfStripes);
                if (hasContextualMetrics)
                {
                    metricsWithContextualMetrics.put(timerMetricsRepository, timerMetrics);
                }
                else
                {
                    timerMetricsRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(timerMetrics), timerMetricsRepository);
                }
                list.add(timerMetrics[0]);

                AgentMetric[] resourceMetrics = createPerIntervalMetricBtc(getPerIntervalMetricName(metricName));
                resourceMetricsRepository = getSharedRepository(true, fNumberOfStripes);
                if (hasContextualMetrics)
                {
                    metricsWithContextualMetrics.put(resourceMetricsRepository, resourceMetrics);
                }
                else
                {
                    resourceMetricsRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(resourceMetrics), resourceMetricsRepository);
                }
                list.add(resourceMetrics[0]);

                if (shouldForceStandardBlameMetrics())
                {
                    AgentMetric[] stallsMetrics = createStallsMetricBtc(getStallsMetricName(metricName));
                    stallsMetricsRepository = getSharedRepositoryNoSharedStructure(false);//not golden

                    if (hasContextualMetrics)
                    {
                        metricsWithContextualMetrics.put(stallsMetricsRepository, stallsMetrics);
                    }
                    else
                    {
                        stallsMetricsRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(stallsMetrics), stallsMetricsRepository);
                    }
                    list.add(stallsMetrics[0]);

                    AgentMetric[] errorsMetrics = createErrorsMetricBtc(getErrorsMetricName(metricName));
                    errorsMetricsRepository = getSharedRepository(true, fNumberOfStripes); //for error percentage

                    if (hasContextualMetrics)
                    {
                        metricsWithContextualMetrics.put(errorsMetricsRepository, errorsMetrics);
                    }
                    else
                    {
                        errorsMetricsRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(errorsMetrics), errorsMetricsRepository);
                    }
                    list.add(errorsMetrics[0]);
                }
                else
                {
                    stallsMetricsRepository = null;
                    errorsMetricsRepository = null;
                }
            }
            // The group lists the metrics created above in the order concurrent invocations,
            // timer, per interval, stalls, errors.
            getAgent().IAgent_getMetricRecordingAdministrator().addMetricGroup(metricName, list);
            return new MelsabexTransactionElement(
                key,
                metricName,
                blameStatus,
                isStartTrace,
                parent,
                previous,
                start,
                metricsWithContextualMetrics,
                timerMetricsRepository,
                resourceMetricsRepository,
                concurrentInvocationMetricsRepository,
                errorsMetricsRepository,
                stallsMetricsRepository,
                probeInformation,
                subscribeToDownstreamErrors(),
                subscribeToDownstreamStalls(),
                getFilterEnablerBit()
                );
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            bool isDebugEnabled = getModuleFeedback().isDebugEnabled();
            if (Helper.IsActionAsync(data, logger, module, isDebugEnabled))
                return;

            try
            {
                // Decremented before the shut-off and flag checks so every counted start is
                // matched.
                MutableInteger smStackDepth = (MutableInteger)sStackDepthLocal.getValue();

                smStackDepth.dec();
                // Nested finishes return here; only the finish that brings the depth back to zero
                // continues.
                if (smStackDepth.getValue() > 0)
                {
                    return;
                }
                if (fShutoff)
                {
                    return;
                }
                // Written by the outermost startTrace before the identification check; false means
                // identification was skipped or failed, so the base finish must not run without
                // its start.
                bool baseClassCalled = (bool)data.get_Renamed(BIZ_IDENTIFICATION_MVC_TRACER);
                if (!baseClassCalled)
                {
                    if (isDebugEnabled)
                    {
                        string msg = string.Format("ITracer_finishTrace base class startTrace was not called");
                        getModuleFeedback().debug(module, msg);
                    }
                    return;
                }
                base.ITracer_finishTrace(tracerIndex, data);
            }
            catch (Exception e)
            {
                getModuleFeedback().error(module, e.Message);
                if (isDebugEnabled)
                    getModuleFeedback().debug(module, e.Message, e);
            }
        }

        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            addBizDefParameters(data, parameters);
        }

        /// <summary>
        /// Adds the business definition and transaction names when startTrace stored a transaction;
        /// a transaction that is not identifying is also marked for forced tracing.
        /// </summary>
        private static void addBizDefParameters(InvocationData data, MapGlue parameters)
        {
            IBizTrx bizTrx = (IBizTrx)data.get_Renamed("BusinessTrxData");
            if (bizTrx == null)
            {
                return;
            }
            parameters.put("Business Definition", bizTrx.getBizFullName());
            parameters.put("CEM Business Transaction", bizTrx.getBizTrxName());

            if (!bizTrx.isIdentifying())
            {
                parameters.put("CEM Force Trace", "true");
            }
        }

        /// <summary>
        /// Looks for an HttpContext first as the invoked object's HttpContext property, then in a
        /// _context field inside that property's value; otherwise returns null.
        /// </summary>
        private HttpContext GetHttpContext(InvocationData data)
        {
            bool isDebugEnabled = getModuleFeedback().isDebugEnabled(module);
            if (isDebugEnabled)
            {
                getModuleFeedback().debug(module, "Trying to get HttpContext from " + data.getInvocationObject().GetType());
            }
            object httpApplication = Helper.GetProperty(data.getInvocationObject(), "HttpContext");
            if (httpApplication is HttpContext)
            {
                return (HttpContext)httpApplication;
            }
            
            object context = Helper.GetField(httpApplication, "_context");
            if (context is HttpContext)
            {
                return (HttpContext)context;
            }
            else
            {
                if (isDebugEnabled)
                {
                    string msg = ("Trying to get HttpContext from underlying object " + context.GetType());
                    getModuleFeedback().debug(module, msg);
                }
            }
            return null;
        }
    }
}
