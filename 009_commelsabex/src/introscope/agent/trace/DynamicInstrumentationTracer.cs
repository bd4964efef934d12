/*
 * Makes BlamePointTracer build every transaction element with fixed settings instead of the ones
 * the caller passes in.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.properties;
using System;
using System.Runtime.CompilerServices;
namespace com.melsabex.introscope.agent.trace
{
    
    /// <summary> A BlamePointTracer that always constructs its transaction elements as start-of-trace elements.
    /// </summary>
    public class DynamicInstrumentationTracer:com.melsabex.introscope.agent.trace.hc2.BlamePointTracer
    {
		public DynamicInstrumentationTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
		}
		
		protected override MelsabexTransactionElement constructTransactionElement(System.Object key, System.String metricName, int blameStatus, bool isStartTrace, ITransactionElement parent, IBlameTransactionElement previous, IBlameTransactionElement start, ProbeInformation probeInformation)
		{
			// The blameStatus, isStartTrace and start arguments are ignored. Blame status comes
			// from getBlameStatus(), the flag passed is true, the start element is null, and each
			// element gets its own new HashMapGlue. All five repositories are null and the two
			// trailing flags are false, so only the key, metric name, parent, previous and probe
			// information come from the caller.
			return new MelsabexTransactionElement(key, metricName, getBlameStatus(), true, parent, previous, (IBlameTransactionElement) null, new HashMapGlue(), (IRepository) null, (IRepository) null, (IRepository) null, (IRepository) null, (IRepository) null, probeInformation, false, false);
		}
    }
}
