/*
 * Restores correlation state on entry to a traced async method. When the AsyncLocal correlation
 * slot holds a value, it installs that value as the thread's correlation id unless the
 * cross-process cache already carries the same id. It then copies the frontend transaction trace
 * id, the caller transaction trace id and the caller timestamp from the shared AsyncLocal into the
 * blame VirtualStack transaction cache. Each of those values also goes into the cross-process
 * cache's incoming parameters when that slot is still empty. All work happens in
 * ITracer_startTrace, and finishTrace is a no-op. Whether the tracer is shut off is decided once,
 * in the constructor.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.IntroscopeAgent.trace;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.correlation;

namespace com.melsabex.introscope.agent.trace.async.hc2
{
    public class AsyncCorrelationTracer : ASingleInstanceTracerFactory {
        private IAgent fAgent;
        private IModuleFeedbackChannel fLogger;
        /// <summary>
        /// Module tag passed with each debug message written by this tracer.
        /// </summary>
        private Module kModule = new Module("AsyncCorrelationTracer");
        private bool bIsSettingCorrelationIdInAsyncLocal;
        bool shouldShutOff = false;

        public AsyncCorrelationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
        {
            fAgent = agent;
            // The wrapper binds the agent's feedback channel to kModule.
            fLogger = new ModuleFeedbackChannelWrapper(agent.IAgent_getModuleFeedback(), kModule);
            // Computed once from the tracer's TR_classNamesOnlyForNet5 parameter and the probe.
            // ITracerFactory_isShutoff returns this value unchanged.
            shouldShutOff = com.melsabex.introscope.agent.util.AsyncLocalHelper.shouldSkipTracerForNet5(getParameter(KAgentConstants.TR_classNamesOnlyForNet5_key), probe, agent, kModule);
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {

            var probeID = data.getProbeInformation().getProbeIdentification();
            if (fLogger.isDebugEnabled())
            {
                fLogger.debug(string.Format("In AsyncCorrelationTracer::ITracer_startTrace, probe code: {0}::{1}", probeID.getProbeClassName(), probeID.getProbeMethodName()));
            }

            // Prefers the cross-process data attached to this invocation. It falls back to the
            // global cache from CrossProcessCorrelationAdmin only when the invocation has none.
            SharedCrossProcessData mCrossProcessCorrelationCache = data.getSharedCrossProcessData();
            if (mCrossProcessCorrelationCache == null)
            {
                mCrossProcessCorrelationCache = com.melsabex.introscope.agent.correlation.CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
            }

            if (fLogger.isDebugEnabled())
            {
                fLogger.debug(kModule, "Cache.paramIn.before Callertxntraceid:" + mCrossProcessCorrelationCache.getStringParamIn("TxnTraceId") + " CallerTimestamp: " + mCrossProcessCorrelationCache.getStringParamIn("CallerTimestamp") + " CallerComponentId: " + mCrossProcessCorrelationCache.getStringParamIn("Caller Component ID"));
            }

            // Without an AsyncLocal correlation value nothing is restored, and the method only
            // writes its before and after debug lines.
            if (com.melsabex.introscope.agent.util.AsyncLocalHelper.corIDAsyncLocal.Value != null)
            {

                // The stored correlation id is compared with the cache's id. If they are equal,
                // the thread already carries it and only a debug line is written. If they differ,
                // or the cache has no id, a ThreadCorrelationId is constructed from the AsyncLocal
                // value.
                SharedCrossProcessData cPCache = com.melsabex.introscope.agent.util.AsyncLocalHelper.corIDAsyncLocal.Value;   //this is get the cPCache from the asynclocal

                //only read from the AsyncLocal when required               
                if (mCrossProcessCorrelationCache != null && mCrossProcessCorrelationCache.getCorrelationID() != null && mCrossProcessCorrelationCache.getCorrelationID().Equals(cPCache.getCorrelationID()))
                {
                    //this else-if condition matches with the SetCorrelationIDOnReturnTracer                     
                    if (fLogger.isDebugEnabled())
                    {
                        fLogger.debug(kModule, "Read corIDAsyncLocal and skip setting to ThreadCorrelationId, same corid: " + cPCache.ToString() + " in method [" + probeID.getProbeMethodName() + "], thread.ManagedThreadId: " + Thread.CurrentThread.ManagedThreadId);
                    }
                }
                else
                {
                    
                    //this is to set the threadCorrelationId                                      
                    new ThreadCorrelationId(cPCache);
                    if (fLogger.isDebugEnabled())
                    {
                        fLogger.debug(kModule, "Read corIDAsyncLocal and set to ThreadCorrelationId: " + cPCache.ToString() + " in method [" + probeID.getProbeMethodName() + "], thread.ManagedThreadId: " + Thread.CurrentThread.ManagedThreadId);
                    }
                }

                //setting transactioncache cpCache
                com.melsabex.introscope.agent.blame.VirtualStack.TransactionCache transactionCache = com.melsabex.introscope.agent.blame.VirtualStack.getTransactionCache();
                
                if (fLogger.isDebugEnabled())
                {
                    fLogger.debug(kModule, "TransactionCache:before FrontendTxnTraceId: " + transactionCache.GetFrontendTxnTraceId() + ", CallerTxnTraceId: " + transactionCache.GetCallerTxnTraceId() + ", CallerTimestamp: " + transactionCache.GetCallerTimestamp());
                }

                // Each of the three values below follows the same rule, and a null value is
                // skipped entirely. A non-null value always overwrites the transaction cache but
                // fills the cross-process cache only if its slot is null. For example, if an
                // incoming request already set TxnTraceId to A and the AsyncLocal holds B, the
                // transaction cache ends with B while the cross-process cache keeps A.
                String fTxnTraceId, cTxnTraceId, cTimestamp;

                fTxnTraceId = com.melsabex.introscope.agent.util.AsyncLocalHelper.sharedAsyncLocal.Value.GetFrontendTxnTraceId();
                if (fTxnTraceId != null)
                {
                    transactionCache.SetFrontendTxnTraceId(fTxnTraceId);
                    // The frontend id uses the param-in key FrontendTxnTraceId.
                    if (mCrossProcessCorrelationCache != null && mCrossProcessCorrelationCache.getStringParamIn("FrontendTxnTraceId") == null)
                    {
                        mCrossProcessCorrelationCache.addParamIn("FrontendTxnTraceId", fTxnTraceId);
                        if (fLogger.isDebugEnabled())
                        {
                            fLogger.debug(kModule, "Put to cache frontendTxnTraceId: "+ fTxnTraceId);
                        }
                    }
                }
                // The caller trace id is stored under the plain key TxnTraceId, the same key read
                // by the debug lines.
                cTxnTraceId = com.melsabex.introscope.agent.util.AsyncLocalHelper.sharedAsyncLocal.Value.GetCallerTxnTraceId();
                if (cTxnTraceId != null)
                {
                    transactionCache.SetCallerTxnTraceId(cTxnTraceId);
                    if (mCrossProcessCorrelationCache != null && mCrossProcessCorrelationCache.getStringParamIn("TxnTraceId") == null)
                    {
                        mCrossProcessCorrelationCache.addParamIn("TxnTraceId", cTxnTraceId);
                        if (fLogger.isDebugEnabled())
                        {
                            fLogger.debug(kModule, "Put to cache callerTxnTraceId: " + cTxnTraceId);
                        }
                    }
                }
                // The caller timestamp is stored under the key CallerTimestamp.
                cTimestamp = com.melsabex.introscope.agent.util.AsyncLocalHelper.sharedAsyncLocal.Value.GetCallerTimestamp();
                if (cTimestamp != null)
                {
                    transactionCache.SetCallerTimestamp(cTimestamp);
                    if (mCrossProcessCorrelationCache != null && mCrossProcessCorrelationCache.getStringParamIn("CallerTimestamp") == null)
                    {
                        mCrossProcessCorrelationCache.addParamIn("CallerTimestamp", cTimestamp);
                        if (fLogger.isDebugEnabled())
                        {
                            fLogger.debug(kModule, "Put to cache callerTimestamp: " + cTimestamp);
                        }
                    }
                }

                if (fLogger.isDebugEnabled())
                {
                    fLogger.debug(kModule, "TransactionCache:after FrontendTxnTraceId: " + transactionCache.GetFrontendTxnTraceId() + ", CallerTxnTraceId: " + transactionCache.GetCallerTxnTraceId() + ", CallerTimestamp: " + transactionCache.GetCallerTimestamp());
                }

            }

            // Shows the cache after any values were added, for comparison with the earlier before
            // line.
            if (fLogger.isDebugEnabled())
            {
                fLogger.debug(kModule, "Cache.paramIn.after Callertxntraceid:" + mCrossProcessCorrelationCache.getStringParamIn("TxnTraceId") + " CallerTimestamp: " + mCrossProcessCorrelationCache.getStringParamIn("CallerTimestamp") + " CallerComponentId: " + mCrossProcessCorrelationCache.getStringParamIn("Caller Component ID"));
            }

        }

        /// <summary>
        /// Nothing needs undoing on exit, because the restored state is left in place for the rest
        /// of the call.
        /// </summary>
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // do nothing
        }

        public override bool ITracerFactory_isShutoff()
        {
            return shouldShutOff;
        }

        /// <summary>
        /// Declares instance-level reentrancy for this tracer factory.
        /// </summary>
        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kInstance;
        }

    }
}
