/*
 * When a probed method starts, copies correlation data kept in async-local storage into the
 * current call's correlation state. ITracer_startTrace takes the invocation's
 * SharedCrossProcessData, or the process-wide cache from CrossProcessCorrelationAdmin when the
 * invocation has none. It acts only if the async-local correlation value is set. In that case it
 * builds a ThreadCorrelationId from that value unless the cross-process data already carries the
 * same correlation ID. It then copies the frontend trace ID, caller trace ID and caller timestamp
 * from the shared async-local value into the VirtualStack transaction cache and, where missing,
 * into the cross-process parameters. Finishing a trace does nothing, and the shut-off decision is
 * fixed at construction.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.blame;
using com.melsabex.dotnetglue;

namespace com.melsabex.introscope.agent.trace.async.hc2
{
    public class AsyncCorrelationTracer : ASingleInstanceTracerFactory
    {
        private readonly Module kModule = new Module("AsyncCorrelationTracer");
        private IAgent fAgent;
        private IModuleFeedbackChannel fLogger;

        private bool bIsSettingCorrelationIdInAsyncLocal = false;
        /// <summary>
        /// Computed once in the constructor and returned unchanged by ITracerFactory_isShutoff, so
        /// the factory's shut-off state cannot change after creation.
        /// </summary>
        private bool shouldShutOff = false;

        public AsyncCorrelationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
        {
            this.fAgent = agent;
            fLogger = new ModuleFeedbackChannelWrapper(agent.IAgent_getModuleFeedback(), kModule);

            // The fully qualified name selects the AsyncLocalHelper of the agent util namespace,
            // not the one in this namespace. It receives the probe and the tracer parameter under
            // TR_classNamesOnlyForNet5_key and decides whether this tracer is switched off.
            shouldShutOff = com.melsabex.introscope.agent.util.AsyncLocalHelper.shouldSkipTracerForNet5(getParameter(KAgentConstants.TR_classNamesOnlyForNet5_key), probe, agent, kModule);
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            ProbeIdentification probeId = data.getProbeInformation().getProbeIdentification();
            
            if (fLogger.isDebugEnabled())
            {
                fLogger.debug($"In AsyncCorrelationTracer::ITracer_startTrace, probe code: {probeId.getProbeClassName()}::{probeId.getProbeMethodName()}");
            }
            SharedCrossProcessData crossProcessData = data.getSharedCrossProcessData();
            // An invocation without its own cross-process data falls back to the shared cache, so
            // any parameters added below are written into that cache.
            if (crossProcessData == null)
            {
                crossProcessData = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
            }
            if (fLogger.isDebugEnabled())
            {
                fLogger.debug(kModule, "Cache.paramIn.before Callertxntraceid:" + crossProcessData.getStringParamIn("TxnTraceId")
                       + " CallerTimestamp: " + crossProcessData.getStringParamIn("CallerTimestamp")
                       + " CallerComponentId: " + crossProcessData.getStringParamIn("Caller Component ID"));
            }
            // All propagation below, up to the final debug log, runs only when an async flow has
            // stored correlation data. With none, the call leaves both caches untouched.
            if (com.melsabex.introscope.agent.util.AsyncLocalHelper.corIDAsyncLocal.Value != null)
            {
                SharedCrossProcessData corIdData = com.melsabex.introscope.agent.util.AsyncLocalHelper.corIDAsyncLocal.Value;

                // A matching ID means the cross-process data already carries this flow's
                // correlation, so no ThreadCorrelationId is built. A null ID on the cross-process
                // side, or an ID that differs, takes the else branch.
                if (crossProcessData != null && crossProcessData.getCorrelationID() != null && crossProcessData.getCorrelationID().Equals(corIdData.getCorrelationID()))
                {
                    if (fLogger.isDebugEnabled())
                    {
                        fLogger.debug(kModule, "Read corIDAsyncLocal and skip setting to ThreadCorrelationId, same corid: " + corIdData.ToString() + " in method [" + probeId.getProbeMethodName() + "], thread.ManagedThreadId: " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());
                    }
                }
                else
                {
                    // The object is not kept in a variable that is used later. Any effect comes
                    // from the ThreadCorrelationId constructor, which is fed the async-local data.
                    ThreadCorrelationId txnCorrId = new ThreadCorrelationId(corIdData);
                    if (fLogger.isDebugEnabled())
                    {
                        fLogger.debug(kModule, "Read corIDAsyncLocal and set to ThreadCorrelationId: " + corIdData.ToString() + " in method [" + probeId.getProbeMethodName() + "], thread.ManagedThreadId: " + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString());
                    }
                }

                VirtualStack.TransactionCache transCache = VirtualStack.getTransactionCache();
                
                if (fLogger.isDebugEnabled())
                {
                    fLogger.debug(kModule, "TransactionCache:before FrontendTxnTraceId: " + transCache.GetFrontendTxnTraceId() + ", CallerTxnTraceId: " + transCache.GetCallerTxnTraceId() + ", CallerTimestamp: " + transCache.GetCallerTimestamp());
                }

                string frontendTxnTraceId = com.melsabex.introscope.agent.util.AsyncLocalHelper.sharedAsyncLocal.Value.GetFrontendTxnTraceId();
                // Each of the three values follows the same rule. A non-null async-local value
                // always overwrites the transaction cache, but it is written to the cross-process
                // parameters only when that key is still unset there.
                if (frontendTxnTraceId != null)
                {
                    transCache.SetFrontendTxnTraceId(frontendTxnTraceId);
                    if (crossProcessData != null && crossProcessData.getStringParamIn("FrontendTxnTraceId") == null)
                    {
                        crossProcessData.addParamIn("FrontendTxnTraceId", frontendTxnTraceId);
                        if (fLogger.isDebugEnabled())
                        {
                            fLogger.debug(kModule, "Put to cache frontendTxnTraceId: " + frontendTxnTraceId);
                        }
                    }
                }
                string callerTxnTraceId = com.melsabex.introscope.agent.util.AsyncLocalHelper.sharedAsyncLocal.Value.GetCallerTxnTraceId();
                if (callerTxnTraceId != null)
                {
                    transCache.SetCallerTxnTraceId(callerTxnTraceId);
                    // The caller trace ID goes under the parameter key TxnTraceId. Example: if
                    // that parameter already holds A and the async-local caller ID is B, the
                    // transaction cache becomes B while the parameter stays A.
                    if (crossProcessData != null && crossProcessData.getStringParamIn("TxnTraceId") == null)
                    {
                        crossProcessData.addParamIn("TxnTraceId", callerTxnTraceId);
                        if (fLogger.isDebugEnabled())
                        {
                            fLogger.debug(kModule, "Put to cache callerTxnTraceId: " + callerTxnTraceId);
                        }
                    }
                }
                string callerTimestamp = com.melsabex.introscope.agent.util.AsyncLocalHelper.sharedAsyncLocal.Value.GetCallerTimestamp();
                if (callerTimestamp != null)
                {
                    transCache.SetCallerTimestamp(callerTimestamp);
                    // Null timestamps are skipped entirely, so an earlier value in the transaction
                    // cache survives.
                    if (crossProcessData != null && crossProcessData.getStringParamIn("CallerTimestamp") == null)
                    {
                        crossProcessData.addParamIn("CallerTimestamp", callerTimestamp);
                        if (fLogger.isDebugEnabled())
                        {
                            fLogger.debug(kModule, "Put to cache callerTimestamp: " + callerTimestamp);
                        }
                    }
                }
                
                if (fLogger.isDebugEnabled())
                {
                    fLogger.debug(kModule, "TransactionCache:after FrontendTxnTraceId: " + transCache.GetFrontendTxnTraceId() + ", CallerTxnTraceId: " + transCache.GetCallerTxnTraceId() + ", CallerTimestamp: " + transCache.GetCallerTimestamp());
                }
            }
            if (fLogger.isDebugEnabled())
            {
                fLogger.debug(kModule, "Cache.paramIn.after Callertxntraceid:" + crossProcessData.getStringParamIn("TxnTraceId")
                       + " CallerTimestamp: " + crossProcessData.getStringParamIn("CallerTimestamp")
                       + " CallerComponentId: " + crossProcessData.getStringParamIn("Caller Component ID"));
            }
        }

        /// <summary>
        /// Nothing is restored or cleared on exit, so values set at start remain in the caches
        /// after the traced method returns.
        /// </summary>
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
        }

        public override bool ITracerFactory_isShutoff()
        {
            return this.shouldShutOff;
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kInstance;
        }
    }
}
