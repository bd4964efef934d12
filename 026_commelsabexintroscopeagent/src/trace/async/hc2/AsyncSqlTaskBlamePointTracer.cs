/*
 * Overrides only GetAdditionParameters, so the additional parameters come from the invocation data
 * entry "additionParams". All other blame-stack behaviour is inherited from
 * AsyncTaskBlamePointTracer.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.async.hc2
{
    /// <summary>
    /// This class works together with AsyncTaskBlamePointTracer to generate a Blame stack for ADO.NET
    /// client code which returns a Task.
    /// </summary>
    public class AsyncSqlTaskBlamePointTracer : AsyncTaskBlamePointTracer
    {
        private IAgent fAgent;

        private readonly Module kAsyncModule = new Module("AsyncSqlTaskBlamePointTracer");
        private readonly IModuleFeedbackChannel logger;
        public AsyncSqlTaskBlamePointTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            this.fAgent = agent;
            // The raw module feedback channel is used here, without the module wrapper.
            this.logger = agent.IAgent_getModuleFeedback();
        }

        /// <summary>
        /// Returns null when the entry is absent. A present value that is not a MapGlue makes the
        /// cast throw InvalidCastException.
        /// </summary>
        public override MapGlue GetAdditionParameters(InvocationData data)
        {
            MapGlue additionParam = null;
            if (data.get_Renamed("additionParams") != null)
            {
                additionParam = (MapGlue)data.get_Renamed("additionParams");
            }

            return additionParam;
        }
    }
}
