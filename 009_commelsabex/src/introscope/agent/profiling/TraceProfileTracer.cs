/*
 * Starts a trace-profiling session when the outermost instrumented call on a thread enters a
 * transaction that is being traced, and stops it when that call returns. A per-thread nesting
 * counter lets only the outermost start and its matching finish act; inner calls just move the
 * counter. Starting depends on the transaction collection status and a global session limit, and
 * it raises the global session counters. Finishing ends sampling, lowers those counters, records
 * duration and path on the transaction data and hands that data to the thread's transaction cache.
 */
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.filter;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.profiling
{
    public class TraceProfileTracer : ASingleInstanceTracerFactory
    {
        readonly Module module = TraceProfileUtils.TraceProfilerModule;
        readonly IModuleFeedbackChannel logger;

        public TraceProfileTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            logger = agent.IAgent_getModuleFeedback();
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kNone;
        }

        /// <summary>
        /// The factory reports itself shut off whenever the global flag is cleared, which
        /// finishTrace does for the -404 handle.
        /// </summary>
        public override bool ITracerFactory_isShutoff()
        {
            return !(TraceProfileProcessService.enableTTProfile);
        }

        /// <summary>
        /// Each thread gets its own nesting depth for this tracer, starting at 0.
        /// </summary>
        private static readonly ThreadLocalGlue sessionCountLocal=new AnonymousClassThreadLocal();
        /// <summary>
        /// Mutable so the thread-local value is changed in place and never has to be stored back.
        /// </summary>
        private sealed class MutableInteger  {
            int i;
            public MutableInteger(int initVal) {
                i = initVal;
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
                i=0;
            }
        }

        private class AnonymousClassThreadLocal : ThreadLocalGlue {
            protected override object initialValue() {
                return new MutableInteger(0);
            }
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            MutableInteger sessionCount= (MutableInteger) sessionCountLocal.getValue();
            // The increment comes before every early return so that each start is balanced by the
            // decrement in finishTrace. Nested calls, at depth above 1, stop here.
            sessionCount.inc();
            if(sessionCount.getValue()>1) {
                return;
            }

             TransactionCollectStatus dataTxnCollection = data.getTransactionCollectionStatus();
             if (dataTxnCollection != null)
             {
                if (logger.isDebugEnabled(module))
                {
                    logger.debug(module, "TailFilterPresence: " + FilterController.getTailFilterPresence().ToString() + "; DA Trigger: " + dataTxnCollection.isPickedTrace().ToString() + "; Sampling getDoTraceFlag: " + dataTxnCollection.getDoTraceFlag().ToString());
                }
                // A session starts if the trace was picked, sampling asked for it, or a tail
                // filter is present.
                if (dataTxnCollection.isPickedTrace() || dataTxnCollection.getDoTraceFlag() || FilterController.getTailFilterPresence())
                {
                    // At the limit no session starts and the global counters below stay untouched.
                    if (TraceProfileProcessService.ReachSessionLimit())
                    {
                        if (logger.isDebugEnabled(module))
                        {
                            logger.debug(module, "Can't start the session, hit max sessions limit.");
                        }
                        return;
                    }
                    TraceProfileProcessService.concurrentSessionCount.incrementAndGet();
                    TraceProfileProcessService.totalSessionCountWithinFixedInterval.incrementAndGet();
                    TraceProfileUtils.sessionCountInterval++;

                    // start the session automatically regardless of manual or auto trigger
                    TraceProfileUtils.StartTraceProfileSession(data, false);
                    if (logger.isDebugEnabled(module))
                    {
                        logger.debug(module, "Start the session in method: " + data.getProbeInformation().getProbeIdentification().getProbeMethodName());
                    }
                }
             }
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {    
            MutableInteger sessionCount= (MutableInteger) sessionCountLocal.getValue();
            sessionCount.dec();
            // This mirrors the start check. Because the decrement happens first, only depth 0
            // gets past this point.
            if(sessionCount.getValue()>0) {
                return;
            }

             // Without transaction data under this key there is no session to stop, and the
             // counters are not lowered.
             object transactionData = data.get_Renamed("TraceProfileTransactionData");

             if (transactionData == null)
             {
                 return;
             }
             TraceProfileTransactionData traceprofileTransactionData = (TraceProfileTransactionData) transactionData;
             traceprofileTransactionData.Session.EndSampling();

             // Counters are lowered only while profiling is still enabled.
             if (TraceProfileProcessService.enableTTProfile)
             {
                 TraceProfileProcessService.concurrentSessionCount.decrementAndGet();
                 TraceProfileProcessService.totalSessionCountWithinFixedInterval.decrementAndGet();
             }

             traceprofileTransactionData.Duration = data.getWallClockElapsedTime();
             // The component one tracer index below this one becomes the path that
             // ProcessSingleTraceWithoutFilters uses to wrap the sampled tree.
             if(data.getComponentNameAt(tracerIndex - 1) != null)
             {
                 traceprofileTransactionData.Path = data.getComponentNameAt(tracerIndex - 1);
             }
             // A session handle of -404 turns deep instrumentation off for the whole process and
             // runs cleanup, rather than keeping this session's data.
             if (traceprofileTransactionData.Session.Handle == -404)
             {
                TraceProfileProcessService.enableTTProfile = false;
                TraceProfileProcessService.CleanUp();
                logger.info(module, "Deep instrumentation has been disabled. Stack snapshot: Not implemented.");
             }
             else
             {
                 // Otherwise the data is registered in the thread's transaction cache, keyed by
                 // the data object itself, but only when the cache and its session map exist.
                 VirtualStack.TransactionCache transactionCache = VirtualStack.getTransactionCache();
                 if (transactionCache !=null && transactionCache.getProfileSessions() != null)
                 {
                    transactionCache.getProfileSessions().put(traceprofileTransactionData, true);
                    if (logger.isDebugEnabled(module))
                    {
                        logger.debug(module, "Stop the session in method: " + data.getProbeInformation().getProbeIdentification().getProbeMethodName() + ", duration:" + traceprofileTransactionData.Duration.ToString()
                            + ", samplesCount:" + traceprofileTransactionData.Session.SampleCount.ToString()
                            + ", sampleFramesCount:" + (traceprofileTransactionData.Session.GetSamples() == null ? 0 : traceprofileTransactionData.Session.GetSamples().Count).ToString()
                            + ", corid:" + traceprofileTransactionData.CorId
                            + ", path:" + traceprofileTransactionData.Path);
                    }
                 }
             }
        }
    }
}
