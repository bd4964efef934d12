/*
 * Runs the base app map marker tracer's start and finish only when the invocation data holds
 * SHOULD_TRACE as a boolean true; otherwise both calls do nothing.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.appmap.agent.trace.hc2 {
    public class WCFAppMapEnablingTracer : AppMapMarkerTracer {

        private string kShouldTrace = "SHOULD_TRACE";

        public WCFAppMapEnablingTracer(IAgent agent, AttributeListing attributeListing, ProbeIdentification probeIdentification, object sample)
            : base(agent, attributeListing, probeIdentification, sample) {

        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data) {
            // Runs on every start, whether or not the flag is set.
            base.getFormattedResource();
            // A missing key skips tracing; a value stored under the key that is not a bool makes
            // the cast throw.
            if (data.get_Renamed(kShouldTrace) != null && (bool)data.get_Renamed(kShouldTrace)) {
                base.ITracer_startTrace(tracerIndex, data);
            }
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data) {
            if (data.get_Renamed(kShouldTrace) != null && (bool)data.get_Renamed(kShouldTrace)) {
                base.ITracer_finishTrace(tracerIndex, data);
            }
        }
    }

}
