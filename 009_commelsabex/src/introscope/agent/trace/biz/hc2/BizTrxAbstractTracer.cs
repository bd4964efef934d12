/*
 * Business-transaction base for the hc2 tracers: it keeps the frontend tracer behavior and only
 * changes how the component name is produced.
 */
using System;
using com.melsabex.util;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.introscope.spec.agent.bizdef;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.stat.cache;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.trace.biz.trx;
using com.melsabex.introscope.agent.errors;
using com.melsabex.dotnetglue.java;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.biz.hc2
{
	/// <summary>Provides a base class for BizTrxTracers to help eliminate duplicate code among all of the BizTrxTracers</summary>
	public abstract class BizTrxAbstractTracer : FrontendTracer, IBizTrxTracer
    {
		/// <summary>
		/// Passes all arguments to FrontendTracer unchanged and adds no state.
		/// </summary>
		public BizTrxAbstractTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}

        /// <summary>
        /// Always the parameterized name built from the invocation, in place of the frontend
        /// tracer's naming.
        /// </summary>
        internal protected override string getComponentName(InvocationData data)
		{
			// Business transactions don't want to sample
			return formatParameterizedName(data);
		}
    }
}
