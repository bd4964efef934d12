/*
 * Blame-point tracer for Web API controller calls that carries the transaction trace id into the
 * trace's parameters. At start it copies TxnTraceId from the component tracer's cross-process
 * cache into the invocation data and registers itself as the parameter callback. When parameters
 * are later collected, the callback writes that id and any SkipMap found in the transaction cache.
 * Metrics are created when the action-metrics property is on or the base tracer asks for them.
 */
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.properties;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
 
namespace com.melsabex.introscope.agent.WebAPI
{
    public sealed class WebAPIControllerBlamePointTracer : BlamePointTracer, IInvocationDataParameterCallback
    {
        // only used in this class
        private const string StoredTxnTraceId = "StoredTxnTraceId";
        private readonly com.melsabex.util.feedback.IModuleFeedbackChannel logger;
        private readonly bool ShouldCreateActionMetrics;
        private static readonly com.melsabex.util.feedback.Module module = new com.melsabex.util.feedback.Module("WebAPIControllerBlamePointTracer");

        public WebAPIControllerBlamePointTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe,  object sampleTracedObject) 
            : base( agent, parameters, probe, sampleTracedObject )
        {
            this.logger = agent.IAgent_getModuleFeedback();
            // Read once per tracer instance, with false as the default passed in.
            ShouldCreateActionMetrics = agent.IAgent_getIndexedProperties().safeGetBooleanProperty( com.melsabex.introscope.agent.common.util.Helper.KActionEnabledPropertyKey, false, logger, agent.IAgent_getStringLocalizer() );
        }

        protected override bool ShouldCreateMetrics()
        {
            return ShouldCreateActionMetrics || base.ShouldCreateMetrics();
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            base.ITracer_startTrace(tracerIndex, data);

            var crossCorrelationCache = getAgent().IAgent_getComponentTracer().getCrossProcessDataCache();
            if (crossCorrelationCache != null)
            { 
                var txnTarceId = crossCorrelationCache.getStringParamOut("TxnTraceId");
                // The callback is registered only when an id was found, so SkipMap below is also
                // copied only in that case.
                if (txnTarceId != null)
                {
                    data.put(StoredTxnTraceId, txnTarceId);
                    data.setParameterCallback(this);
                }
            }
        }

        public void IInvocationDataParameterCallback_addParameters(InvocationData data, com.melsabex.dotnetglue.java.util.MapGlue parameters)
        {
            string txnTraceId = data.get(StoredTxnTraceId) as string;
            if (txnTraceId != null)
            {
                parameters.put( "TxnTraceId", txnTraceId);
            }
           
            string skipMap = data.getFromTransactionCache( "SkipMap" ) as string;
            if( skipMap != null )
            {
                parameters.put( "SkipMap", skipMap );
            }     
        }
    }
}
