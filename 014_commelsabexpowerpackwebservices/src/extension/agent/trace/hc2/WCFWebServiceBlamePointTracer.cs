/*
 * A WCF web-service blame-point tracer. It formats the name on every start, then starts or
 * finishes the trace only when InvocationData holds SHOULD_TRACE set to true.
 */
using System;

using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace;
using System.Runtime.CompilerServices;


namespace com.melsabex.powerpack.webservices.extension.agent.trace.hc2
{
	public class WCFWebServiceBlamePointTracer : WebServiceBlamePointTracer
    {
        /// <summary>
        /// A missing value counts as false; a non-bool value makes the unboxing cast throw.
        /// </summary>
        private String kShouldTrace = "SHOULD_TRACE";
        public WCFWebServiceBlamePointTracer(com.melsabex.introscope.agent.IAgent agent, AttributeListing attributeListing, ProbeIdentification probeIdentification, Object sample)
            : base( agent,  attributeListing,  probeIdentification,  sample) {
        }
        public override void ITracer_startTrace(int tracerIndex,InvocationData data) 
		{
            // Formatting runs even for invocations that are not traced.
            formatParameterizedName(data);
            if (data.get_Renamed(kShouldTrace)!=null && (bool)data.get_Renamed(kShouldTrace))
            {
                base.ITracer_startTrace(tracerIndex,data);
            }
        }

        public override void ITracer_finishTrace( int tracerIndex,  InvocationData data)
        {
            // The flag is read again here instead of being remembered from start.
            if (data.get_Renamed(kShouldTrace) != null && (bool)data.get_Renamed(kShouldTrace))
            {
                base.ITracer_finishTrace(tracerIndex,data);
            }
        }
    }
}
