/*
 * Identifies the business transaction of a request on the outermost traced call on each thread,
 * and only then switches on ordinary blame-point tracing for that call. A thread-local depth
 * counter lets nested traced calls return at once. Start and finish change that counter in
 * matching order, so the outermost finish sees zero. Start trace stores the found transaction in
 * the invocation data and the transaction cache, and records under one key whether base start
 * trace ran. Finish trace calls base finish only when that key says it did, and the stored
 * transaction also feeds the parameters added through the parameter callback.
 */
using System;
using System.Web;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.bizdef;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.trace.spi;
using com.melsabex.introscope.spec.agent.beans.bizdef;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.MVC
{
    public class BizIdentificationMVCTracer : BlamePointTracer, IInvocationDataParameterCallback
    {
        /// <summary>
        /// Supplies, through initialValue, a fresh counter at zero for each thread, so nesting
        /// depth is never shared between threads.
        /// </summary>
        private class AnonymousClassThreadLocal : ThreadLocalGlue
        {

            protected override System.Object initialValue()
            {
                return new BizIdentificationMVCTracer.MutableInteger(0);
            }

            public AnonymousClassThreadLocal()
            {
            }
        }

        /// <summary>
        /// Invocation-data key holding a bool that says whether base start trace ran for this call.
        /// Start trace writes false first and true only once a transaction is found, and finish
        /// trace unboxes it.
        /// </summary>
        private const string BIZ_IDENTIFICATION_MVC_TRACER = "BASE_CLASS_CALLED";

        /// <summary>
        /// Set when the constructor fails; start and finish then still move the depth counter but
        /// do no other work.
        /// </summary>
        internal bool fShutoff;

        /// <summary>
        /// Business definition support loaded in the constructor; it stays unset when loading
        /// throws, and its only use sits behind the fShutoff check.
        /// </summary>
        internal IBizDefSupportBean fBizDefSupport;

        /// <summary>
        /// Per-thread nesting depth of traced calls; only the call that takes it from 0 to 1 goes
        /// on to identify the transaction.
        /// </summary>
        private static readonly ThreadLocalGlue sStackDepthLocal;

        private static readonly Module module;

        /// <summary>
        /// Static, so every constructed tracer overwrites it with its own agent's feedback channel;
        /// the async check in start and finish trace uses it.
        /// </summary>
        private static IModuleFeedbackChannel logger;

        static BizIdentificationMVCTracer()
        {
            module = new Module("BizIdentificationMVCTracer");
            sStackDepthLocal = new BizIdentificationMVCTracer.AnonymousClassThreadLocal();
        }

        /// <summary>
        /// Loads business definition support by factory class name. Any exception, including a
        /// failed cast, is logged and sets fShutoff instead of escaping the constructor.
        /// </summary>
        public BizIdentificationMVCTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            try
            {
                logger = agent.IAgent_getModuleFeedback();
                fBizDefSupport = (IBizDefSupportBean)base.getAgent().IAgent_getTracerAdministrator()
                                    .loadTraceSupport("com.melsabex.introscope.agent.bizdef.BizDefAdministratorFactory", "")
                                    .getTraceSupportInstance();
                fShutoff = false;  // Until proven otherwise...
            }
            catch(Exception ex)
            {
                base.getAgent().IAgent_getModuleFeedback().warn(module, "Tracer failed initialization");
                base.getAgent().IAgent_getModuleFeedback().verbose(module, "Tracer failed initialization", ex);
                fShutoff = true;
            }
        }

        /// <summary>
        /// Called when a method we're tracing is invoked.
        /// </summary>
        /// <param name="tracerIndex">the tracer index</param>
        /// <param name="data">the invocation data. </param>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            bool isDebugEnabled = base.getModuleFeedback().isDebugEnabled();
            // Calls the helper reports as async return before touching the depth counter, and
            // finish trace checks the same condition first, so increments and decrements stay
            // paired.
            if (Helper.IsActionAsync(data, logger, module, isDebugEnabled))
            {
                return;
            }

            // The increment comes before the shutoff and identification steps, because finish
            // decrements unconditionally. Example: the outer call goes 0 to 1 and proceeds, and a
            // nested call goes 1 to 2 and returns. The nested finish goes back to 1 and returns,
            // and the outer finish reaches 0 and runs.
            MutableInteger stackDepthMutable = (MutableInteger)sStackDepthLocal.getValue();
            stackDepthMutable.inc();
            if (stackDepthMutable.getValue() > 1)
            {
                return;
            }

            try
            {
                if (fShutoff)
                    return;
                
                // We cannot call base.ITracer_startTrace here since the structure hasn't been setup.
                // The purpose of this tracer is to determine the business transaction, after that it
                // would act as a regular blame point tracer.

                data.put(BIZ_IDENTIFICATION_MVC_TRACER, false);  // Assume the base class start trace isn't called

                // A true value here means the transaction was identified earlier, so the flag
                // stays false and finish trace skips base finish; a missing value counts as not
                // identified.
                BooleanGlue bizDefAlreadyIdentified = (BooleanGlue)data.get_Renamed("introscope.agent.bizDefIdentified");
                if (bizDefAlreadyIdentified == null || bizDefAlreadyIdentified.Equals(BooleanGlue.kFalse))
                {
                    // Perform the business transaction identification.
                    HttpContext context = HttpContext.Current;
                    IBizTrx bizTrx = fBizDefSupport.getBusinessTransactionComponent(data, context, true);

                    // A null result leaves the flag false, so neither base start nor base finish
                    // runs for this call.
                    if (bizTrx == null)
                    {
                        if (isDebugEnabled)
                        {
                            base.getModuleFeedback().debug(module, "ITracer_startTrace After calling getBusinessTransactionComponent, bizTrx is NULL");
                        }
                    }
                    else
                    {
                        // Stored under the key addBizDefParameters reads, and also set on the
                        // transaction cache.
                        data.put("BusinessTrxData", bizTrx);
                        VirtualStack.getTransactionCache().setBizTrx(bizTrx);
                        if (isDebugEnabled)
                        {
                            String dataKey = String.Format("ITracer_startTrace Added a bizTrx under key {0}", "BusinessTrxData");
                            base.getModuleFeedback().debug(module, dataKey);
                        }

                        // Registers this tracer so IInvocationDataParameterCallback_addParameters
                        // can add the business fields. The flag turns true before base start
                        // trace, so finish trace will pair it with base finish.
                        data.setParameterCallback(this);
                        //mark the fact that the startTrace of BaseClass is triggered
                        data.put(BIZ_IDENTIFICATION_MVC_TRACER, true);

                        base.ITracer_startTrace(tracerIndex, data);
                    }
                }
            }
            catch(Exception ex)
            {
                // Make sure not to break the real method that we are tracing.
                base.getModuleFeedback().error(module, ex.Message);
                // If base start trace throws, the flag is already true, so finish trace still
                // calls base finish.
                if (isDebugEnabled)
                    base.getModuleFeedback().debug(module, ex.Message, ex);
            }
        }

        /// <summary>
        /// Builds the element for one blame point with the Btc variants of the metric factories.
        /// The concurrency metric always goes into the global gatherer. Timer, per-interval and,
        /// when standard blame metrics are forced, stalls and errors go into the contextual map
        /// keyed by repository when contextual metrics are on, and into the global gatherer
        /// otherwise. The first metric of each kind joins a group that is registered under
        /// metricName even when it stays empty.
        /// </summary>
        protected override MelsabexTransactionElement constructTransactionElement(Object key, string metricName, int blameStatus, bool isStartTrace, ITransactionElement parent,
            IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation probeInformation)
        {
            MelsabexTransactionStructure structureInstance = base.getMelsabexTransactionStructureInstance();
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
                AgentMetric[] concurrentInvocationMetric = createConcurrentInvocationMetricBtc(getConcurrentInvocationMetricName(metricName));
                globalConcurrentInvocationDataStructureShareRepository = getSharedRepositoryNoSharedStructure(false);
                // The repository returned by the gatherer replaces the one just made, and the
                // returned one is what the element keeps.
                globalConcurrentInvocationDataStructureShareRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(concurrentInvocationMetric), globalConcurrentInvocationDataStructureShareRepository);
                metricGroup.add(concurrentInvocationMetric[0]);

                AgentMetric[] timerMetric = createTimerMetricBtc(getTimerMetricName(metricName));
                globalTimerMetricDataStructureShareRepository = getSharedRepository(AverageMetricGathererWrapper.getFactory(true), fNumberOfStripes);
                if (hasContextualMetrics)
                {
                    // In contextual mode the repository is kept only as a map key with its metrics
                    // and is not put into the global gatherer.
                    metricsWithContextualMetrics.put(globalTimerMetricDataStructureShareRepository, timerMetric);
                }
                else
                {
                    globalTimerMetricDataStructureShareRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(new AAgentMetricArray(timerMetric), globalTimerMetricDataStructureShareRepository);
                }
                metricGroup.add(timerMetric[0]);

                AgentMetric[] perIntervalMetric = createPerIntervalMetricBtc(getPerIntervalMetricName(metricName));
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
                    AgentMetric[] stallsMetric = createStallsMetricBtc(getStallsMetricName(metricName));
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

                    AgentMetric[] errorsMetric = createErrorsMetricBtc(getErrorsMetricName(metricName));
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

            getAgent().IAgent_getMetricRecordingAdministrator().addMetricGroup(metricName, metricGroup);

            return new MelsabexTransactionElement(key, metricName, blameStatus, isStartTrace, parent, previous, start,
                metricsWithContextualMetrics, globalTimerMetricDataStructureShareRepository, globalPerIntervalMetricDataStructureShareRepository,
                globalConcurrentInvocationDataStructureShareRepository, globalErrorsMetricDataStructureShareRepository,
                globalStallsMetricDataStructureShareRepository, probeInformation, subscribeToDownstreamErrors(), subscribeToDownstreamStalls(),
                getFilterEnablerBit());
        }

        
        /// <summary>
        /// ITracer_finishTrace
        /// </summary>
        /// <param name="tracerIndex">the tracer index</param>
        /// <param name="data">the invocation data. </param>
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            bool isDebugEnabled = base.getModuleFeedback().isDebugEnabled();
            if (Helper.IsActionAsync(data, logger, module, isDebugEnabled))
            {
                return;
            }

            try
            {
                MutableInteger stackDepthMutable = (MutableInteger)sStackDepthLocal.getValue();
                stackDepthMutable.dec();
                // Any value above zero means an outer traced call is still open, so only the
                // outermost finish continues.
                if (stackDepthMutable.getValue() > 0)
                {
                    return;
                }

                if (fShutoff)
                    return;

                // The unboxing relies on start trace having written this key. Start trace does so
                // whenever it gets past the same async, depth and shutoff checks that guard this
                // read.
                bool baseClassStartTraceCalled = (bool)data.get_Renamed(BIZ_IDENTIFICATION_MVC_TRACER);

                if (!baseClassStartTraceCalled)
                {
                    if (isDebugEnabled)
                    {
                        String msg = String.Format("ITracer_finishTrace base class startTrace was not called");
                        base.getModuleFeedback().debug(module, msg);
                    }
                    return;
                }
                
                //Start the melsabex completion structure...
                base.ITracer_finishTrace(tracerIndex, data);
            }
            catch(Exception ex)
            {
                // Make sure not to break the real method that we are tracing.
                base.getModuleFeedback().error(module, ex.Message);
                if (isDebugEnabled)
                    base.getModuleFeedback().debug(module, ex.Message, ex);
            }
        }

        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            addBizDefParameters(data, parameters);
        }

        /// <summary>
        /// Reads the transaction stored by start trace and leaves the map unchanged when there is
        /// none. Otherwise it adds the full definition name and the transaction name, plus a
        /// forced-trace value of "true" only when isIdentifying is false.
        /// </summary>
        private static void addBizDefParameters(InvocationData data, MapGlue parameters)
        {
            IBizTrx bizTransaction = (IBizTrx)data.get_Renamed("BusinessTrxData");
            if (bizTransaction== null)
            {
                return;
            }
            parameters.put("Business Definition", bizTransaction.getBizFullName());
            parameters.put("CEM Business Transaction", bizTransaction.getBizTrxName());
            if (!bizTransaction.isIdentifying())
            {
                //Parameter is added only if it is not a valid business definition, as otherwise the default parameterization should be for "true"
                parameters.put("CEM Force Trace", "true");
            }
        }

        /// <summary>
        /// Tries a property named HttpContext on the invoked object, then a field named _context on
        /// that property's value. Returns the first one that is an HttpContext, or null when
        /// neither is.
        /// </summary>
        private HttpContext GetHttpContext(InvocationData data)
        {
            bool isDebugEnabled = base.getModuleFeedback().isDebugEnabled(module); 
            if (isDebugEnabled)
            {
                base.getModuleFeedback().debug(module, "Trying to get HttpContext from " + data.getInvocationObject().GetType());
            }
            Object this_httpContext = Helper.GetProperty(data.getInvocationObject(), "HttpContext");
            if (this_httpContext is HttpContext)
            {
                return (HttpContext)this_httpContext;
            }

            Object underlyingObject = Helper.GetField(this_httpContext, "_context");
            if (underlyingObject is HttpContext)
            {
                return (HttpContext)underlyingObject;
            }

            if (isDebugEnabled)
            {
                String msg = "Trying to get HttpContext from underlying object " + underlyingObject.GetType();
                base.getModuleFeedback().debug(module, msg);
            }
            return null;
        }

        /// <summary>
        /// Unsynchronized counter; each instance is reached only through its own thread's slot in
        /// sStackDepthLocal.
        /// </summary>
        private sealed class MutableInteger
        {
            private int i;

            /// <summary>
            /// Create mutable with specified value </summary>
            /// <param name="initVal"> </param>
            public MutableInteger(int initVal)
            {
                i = initVal;
            }

            public void inc()
            {
                i++;
            }

            public void dec()
            {
                i--;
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
    }
}
