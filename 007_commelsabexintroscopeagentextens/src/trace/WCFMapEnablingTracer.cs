/*
 * Forwards trace start and finish to the inherited map-enabling tracer only when the invocation
 * data holds true under the SHOULD_TRACE key. A missing key or false skips the base call.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.extensions.trace
{
	public class WCFMapEnablingTracer : MapEnablingTracer
	{
        private String kShouldTrace = "SHOULD_TRACE";

		public WCFMapEnablingTracer(IAgent agent, AttributeListing attributeListing, ProbeIdentification probeIdentification, Object sample) : base(agent, attributeListing, probeIdentification, sample) {}
		
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // This runs on every start, before the flag is read, so it also runs for invocations
            // whose tracing is then skipped.
            formatParameterizedName(data);
            if(data.get_Renamed(kShouldTrace) != null && (bool)data.get_Renamed(kShouldTrace)) {
				base.ITracer_startTrace(tracerIndex, data);
			}            
		}

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data) {
            // Finish has no matching formatParameterizedName call and only checks the flag.
            if(data.get_Renamed(kShouldTrace) != null && (bool)data.get_Renamed(kShouldTrace)) {
			    base.ITracer_finishTrace(tracerIndex, data);
             }
		}
	}
}
