/*
 * Adds a correlation header to outgoing HTTP requests made through an async HTTP client. At start
 * it takes the request from the first invocation parameter and finds its Headers object and the
 * Add(string, string) method by reflection. It then asks CorrelationId for the outgoing value
 * while the shared cross-process data briefly carries the async transaction trace id in place of
 * the normal one. At finish it decrements the correlation count that the start's CorrelationId
 * call raised, so every start needs a matching finish. Whether the tracer is shut off is decided
 * once, in the constructor.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using System.Reflection;
using com.melsabex.introscope.agent.correlation;

namespace com.melsabex.introscope.agent.GenericHttpClient

{
    public class AsyncHttpClientCorrelationTracer : ASingleInstanceTracerFactory
    {
        private static readonly com.melsabex.util.feedback.Module module = new com.melsabex.util.feedback.Module("AsyncHttpClientCorrelationTracer");
        private readonly IModuleFeedbackChannel logger;
        /// <summary>
        /// Filled lazily by the first start from the runtime types it sees, then reused for all
        /// later requests, which must therefore have the same request and headers types; volatile
        /// so other threads see the assigned value.
        /// </summary>
        private volatile MethodBase AddMethod = null;
        private volatile PropertyInfo RequestHeadersProperty = null;
        private bool shouldShutOff = false;

        public AsyncHttpClientCorrelationTracer(IAgent agent, AttributeListing parameters,
            ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            this.logger = agent.IAgent_getModuleFeedback();
            // Evaluated once here from the tracer's class-names parameter;
            // ITracerFactory_isShutoff only returns this result.
            this.shouldShutOff = AsyncLocalHelper.shouldSkipTracerForNet5(base.getParameter(KAgentConstants.TR_classNamesOnlyForNet5_key), probe, agent, module);
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            object request = data.getInvocationParameterAsObject(0); // object that represents the class HttpRequestMessage
            if (RequestHeadersProperty == null)
            {
                RequestHeadersProperty = request.GetType().GetProperty("Headers", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            }
            object headers = RequestHeadersProperty.GetValue(request, null); // this call returns an an object of a subclass of HttpRequestHeaders
            if (AddMethod == null)
            {
                AddMethod = headers.GetType().GetMethod("Add", new Type[] { typeof(string), typeof(string) });
            }

            // Data carried by the invocation is used first; the process-wide correlation cache is
            // the fallback when the invocation has none.
            SharedCrossProcessData crossProcessData = data.getSharedCrossProcessData();
            if (crossProcessData == null)
            {
                crossProcessData = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
            }

            string asyncTxnTraceId = crossProcessData.getStringParamOut("AsyncTxnTraceId");
            // An async trace id is created on demand the first time this data is used for an
            // outgoing call; later calls on the same data find and reuse it.
            if (asyncTxnTraceId == null)
            {
                crossProcessData.SetAsyncTxnTraceId();
                asyncTxnTraceId = crossProcessData.getStringParamOut("AsyncTxnTraceId");
            }

            string originalTxnTraceId = crossProcessData.getStringParamOut("TxnTraceId");
            // From here until the restore below, the data holds the async id under TxnTraceId and
            // no FrontendTxnTraceId, and the outgoing correlation id is produced only while that
            // is true.
            crossProcessData.addParamOut("TxnTraceId", asyncTxnTraceId); //replace the original TxnTraceId

            string originalFrontendTxnTraceId = crossProcessData.getStringParamOut("FrontendTxnTraceId");
            // avoid the FrontendTxnTraceId being replaced by the falsely JBoss/Websphere generated FrontendTraceIdKey later.
            crossProcessData.removeParamOut("FrontendTxnTraceId");

            string outgoingCorrelationId = (new CorrelationId()).getOutgoingCorrelationIdStrippedForHeader(); // gets the correlationId and increases the count for the next correlation	

            // When no TxnTraceId existed before, the temporary async value is removed rather than
            // left behind; FrontendTxnTraceId is put back only if it was present, since it was
            // removed in every case.
            if(originalTxnTraceId != null)
            {
                crossProcessData.addParamOut("TxnTraceId", originalTxnTraceId); //replace back the original TxnTraceId
            }
            else
            {
                crossProcessData.removeParamOut("TxnTraceId");
            }
            if(originalFrontendTxnTraceId != null)
            {
                crossProcessData.addParamOut("FrontendTxnTraceId", originalFrontendTxnTraceId); //restore removed original FrontendTraceIdKey
            }

            // Header name and value are both strings, matching the Add(string, string) overload
            // looked up on the first call.
            AddMethod.Invoke(headers, new object[] { SharedResources.CorrelationHeaderName, outgoingCorrelationId });
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            (new CorrelationId()).decrementCorrelationCount();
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
