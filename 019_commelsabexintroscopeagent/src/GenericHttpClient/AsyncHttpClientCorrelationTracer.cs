/*
 * Adds a correlation header to an outgoing HTTP request message that the traced call receives as
 * its first argument. It reaches the message's Headers collection and its two-string Add method by
 * reflection. Before asking CorrelationId for the outgoing id, it writes the async transaction
 * trace id into the shared cross-process data as TxnTraceId and removes FrontendTxnTraceId.
 * Afterwards it puts the earlier values back for the rest of the instrumentation on the thread.
 * finishTrace decrements the correlation count. Whether the factory is shut off is decided once,
 * in the constructor.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.common.util;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.trace;
using System.Reflection;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.util;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.GenericHttpClient
{
    public class AsyncHttpClientCorrelationTracer : ASingleInstanceTracerFactory
    {
        private static readonly com.melsabex.util.feedback.Module module = new com.melsabex.util.feedback.Module("AsyncHttpClientCorrelationTracer");
        private readonly IModuleFeedbackChannel logger;
        /// <summary>
        /// Reflection lookups are filled lazily by the first startTrace and reused by every later
        /// call. They are resolved from the first request's runtime types, so later requests are
        /// assumed to have the same Headers property and Add method.
        /// </summary>
        private volatile MethodBase AddMethod;
        private volatile PropertyInfo RequestHeadersProperty;
        private bool shouldShutOff;
        
        //----------------------------------------------------------------------------

        public AsyncHttpClientCorrelationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) :            
            base(agent, parameters, probe, sampleTracedObject)
        {
            logger = agent.IAgent_getModuleFeedback();
            // Computed once from the TR_classNamesOnlyForNet5_key parameter and returned unchanged
            // by ITracerFactory_isShutoff.
            shouldShutOff = AsyncLocalHelper.shouldSkipTracerForNet5(getParameter(KAgentConstants.TR_classNamesOnlyForNet5_key), probe, agent, module);
        }

        //----------------------------------------------------------------------------

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {            
            // The first invocation parameter is taken as the request message without a type check.
            var httpRequestMessageObject = data.getInvocationParameterAsObject(0);
            if (RequestHeadersProperty == null)
            {
                // Non-public instance properties are included in the search, not only public ones.
                RequestHeadersProperty = httpRequestMessageObject.GetType().GetProperty("Headers", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            }
            var httpRequestHeadersObject = RequestHeadersProperty.GetValue(httpRequestMessageObject, null);
            if (AddMethod == null)
            {
                // Only an Add overload whose signature is exactly (string, string) matches.
                AddMethod = httpRequestHeadersObject.GetType().GetMethod("Add", new Type[2] {typeof(string), typeof(string)});
            }

            SharedCrossProcessData crossProcessData = data.getSharedCrossProcessData();
            // Falls back to the thread's correlation cache when the invocation carries no shared
            // cross-process data.
            if(crossProcessData == null)
            {
                crossProcessData = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
            }
            string asynTxnId = crossProcessData.getStringParamOut("AsyncTxnTraceId");
            // Creates the async trace id on first use and reads it back, so asynTxnId holds a
            // value from here on.
            if(asynTxnId == null)
            {
                crossProcessData.SetAsyncTxnTraceId();
                
                asynTxnId = crossProcessData.getStringParamOut("AsyncTxnTraceId");
            }

            // Saved so the value can be restored once the correlation id has been built.
            string txnTraceId = crossProcessData.getStringParamOut("TxnTraceId");
            //overwrite TraceCache value of TxnTraceId from AsyncTxnTraceId
            crossProcessData.addParamOut("TxnTraceId", asynTxnId);
            // Saved and then removed, so the correlation id below is built without a frontend
            // trace id.
            string frontEndTxnTraceId = crossProcessData.getStringParamOut("FrontendTxnTraceId");
            crossProcessData.removeParamOut("FrontendTxnTraceId");
            // Must run after the overwrite and removal above and before the restore below; the id
            // is built from the temporary state.
            String correlationId = new CorrelationId().getOutgoingCorrelationIdStrippedForHeader();
            
            //Restore TraceCache TxnTraceId and FrontendTxnTraceId written back for usage by the rest of the instrumentation on this thread
            if (txnTraceId != null)
            {
                crossProcessData.addParamOut("TxnTraceId", txnTraceId);                    
            }
            else
            {
                // When there was no TxnTraceId before, the async id written above is removed
                // instead of being left behind.
                crossProcessData.removeParamOut("TxnTraceId");
            }
            if (frontEndTxnTraceId != null)
            {
                // Put back only if one existed; otherwise it stays removed, as it was before.
                crossProcessData.addParamOut("FrontendTxnTraceId", frontEndTxnTraceId);
            }

            // The header is added after the restore, using the id captured while the temporary
            // state was in place.
            AddMethod.Invoke(httpRequestHeadersObject, new object[] {SharedResources.CorrelationHeaderName, correlationId});
        }
        
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            new CorrelationId().decrementCorrelationCount();
        }

        public override bool ITracerFactory_isShutoff()
        {
            return shouldShutOff;
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kInstance;
        }
    }
}
