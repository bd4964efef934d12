/*
 * Forwards trace start and finish to the inherited map-enabling tracer only when the invocation
 * data holds true under the SHOULD_TRACE key. A missing key or false skips the base call. Both
 * methods read the same key, so a skipped start is matched by a skipped finish if the value is
 * unchanged in between. Debug messages go to the agent's module feedback channel.
 */
using System;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.server;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.extensions.trace
{
	public class ASMXMapEnablingTracer : MapEnablingTracer
	{
        private IModuleFeedbackChannel logger;
        private String kShouldTrace = "SHOULD_TRACE";

        public ASMXMapEnablingTracer(IAgent agent, AttributeListing attributeListing, ProbeIdentification probeIdentification, Object sample) : base(agent, attributeListing, probeIdentification, sample) {
            // The channel may be null, so each debug call checks it before use.
            logger = agent.IAgent_getModuleFeedback();
        }

        /*********************************
		 * ITracer implementations
		 *********************************/
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            if(logger != null && logger.isDebugEnabled()) logger.debug("ASMXMapEnablingTracer:ITracer_startTrace");
			// The null check stops a missing key from being cast. A non-bool value stored under
			// the key would make the cast throw InvalidCastException.
			if(data.get_Renamed(kShouldTrace) != null && (bool)data.get_Renamed(kShouldTrace)) {
				base.ITracer_startTrace(tracerIndex, data);
			}            
		}

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data) {
            if(logger != null && logger.isDebugEnabled()) logger.debug("ASMXMapEnablingTracer:ITracer_finishTrace");
            if(data.get_Renamed(kShouldTrace) != null && (bool)data.get_Renamed(kShouldTrace)) {
			    base.ITracer_finishTrace(tracerIndex, data);
             }
		}
	}
}
