/*
 * Extends the async-task blame point tracer so that the extra parameters given to its transaction
 * trace command come from the invocation data's "additionParams" entry. All other tracing is
 * inherited.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.transactiontrace;

namespace com.melsabex.introscope.agent.trace.@async.hc2
{
    public class AsyncSqlTaskBlamePointTracer : AsyncTaskBlamePointTracer
    {
        private com.melsabex.introscope.agent.IAgent fAgent;
        private readonly IModuleFeedbackChannel logger;
        private Module kAsyncModule = new com.melsabex.util.feedback.Module("AsyncSqlTaskBlamePointTracer");

        public AsyncSqlTaskBlamePointTracer(com.melsabex.introscope.agent.IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
        {
            fAgent = agent;
            logger = agent.IAgent_getModuleFeedback();
        }

        /// <summary>
        /// The base tracer's end-of-trace path calls this when it builds a transaction trace
        /// command. It returns null when there is no "additionParams" entry. A non-null entry of
        /// any other type makes the MapGlue cast throw InvalidCastException.
        /// </summary>
        public override MapGlue GetAdditionParameters(InvocationData data)
        {
            MapGlue addidtionalParams = null;
            if (data.get_Renamed("additionParams") != null)
            {
                addidtionalParams = (MapGlue)data.get_Renamed("additionParams");             
            }
            return addidtionalParams;
        }
      }
}
