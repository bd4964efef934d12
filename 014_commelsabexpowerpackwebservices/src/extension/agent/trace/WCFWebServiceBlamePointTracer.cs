/*
 * Wraps the base blame-point tracer so that it runs only when the invocation data holds true under
 * the key SHOULD_TRACE. Name formatting runs on every entry before that flag is read. Start and
 * finish test the same condition, so the base start and finish run as a pair for a given flag
 * value.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.event_Renamed;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.stat;
using com.melsabex.util.feedback;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;

namespace com.melsabex.powerpack.webservices.@extension.agent.trace
{
    public class WCFWebServiceBlamePointTracer : WebServiceBlamePointTracer
    {
        string kShouldTrace = "SHOULD_TRACE";
        
        #region Constructors
        public WCFWebServiceBlamePointTracer(IAgent agent, AttributeListing attributeListing, ProbeIdentification probeIdentification, object sample)
            : base(agent, attributeListing, probeIdentification, sample) {       
        }        
        #endregion
        
        #region ITracer functions
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // Formatting happens even when the base tracer is skipped below.
            formatParameterizedName(data);
            // A missing flag counts as false, so the invocation is not traced. A stored value that
            // is not a bool makes the cast throw.
            if (data.get_Renamed(kShouldTrace) != null && (bool) data.get_Renamed(kShouldTrace))
            {
            	base.ITracer_startTrace(tracerIndex, data);
            }
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // This is the same test as on entry, so the base finish runs only where the base start
            // did.
            if (data.get_Renamed(kShouldTrace) != null && (bool) data.get_Renamed(kShouldTrace))
            {
            	base.ITracer_finishTrace(tracerIndex, data);
            }

        }    
        #endregion
    }
}
