/*
 * An error-reporting tracer that acts only on invocations whose InvocationData holds SHOULD_TRACE
 * set to true. For any other invocation, both start and finish are skipped.
 */
using System;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent;
using com.melsabex.powerpack.webservices.extension.agent.trace.nameformatter.dotnet;
using com.melsabex.powerpack.webservices.dotnet;

namespace com.melsabex.powerpack.webservices.extension.agent.trace.fault.dotnet.hc2
{
    public class WCFErrorReportingTracer : ErrorReportingTracer
    {

        /// <summary>
        /// A missing value counts as false. A non-Boolean value makes the unboxing cast throw
        /// InvalidCastException.
        /// </summary>
        private String kShouldTrace = "SHOULD_TRACE";
        public WCFErrorReportingTracer(com.melsabex.introscope.agent.IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }

        override public void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // The name is formatted on every invocation, including those that are then skipped.
            formatParameterizedName(data);
            if (data.get_Renamed(kShouldTrace) != null && (Boolean)data.get_Renamed(kShouldTrace))
            {
                base.ITracer_startTrace(tracerIndex, data);
            }
        }
        /**
        * {@inheritDoc}
        */
        protected override IDataAccumulator createDataAccumulator(string formattedMetricName)
        {
            return base.createDataAccumulator(formattedMetricName);
        }
        /**
        * {@inheritDoc}
        */
        override public void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // Finish reads the flag again on its own rather than remembering it from start, so a
            // finish is skipped whenever the flag is false at that moment.
            if (data.get_Renamed(kShouldTrace) != null && (Boolean)data.get_Renamed(kShouldTrace))
            {
                base.ITracer_finishTrace(tracerIndex, data);
            }

        }
    }
}
