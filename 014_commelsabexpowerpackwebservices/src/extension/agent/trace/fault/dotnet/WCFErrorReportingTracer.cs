/*
 * Gates ErrorReportingTracer on the SHOULD_TRACE flag in the invocation data. Names are formatted
 * on entry before the check, and both start and finish skip the base when the flag is missing or
 * false.
 */
using System;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.powerpack.webservices.@extension.agent.trace.fault.dotnet
{
    public class WCFErrorReportingTracer : ErrorReportingTracer
    {
        string kShouldTrace = "SHOULD_TRACE";
        #region Constructors
        public WCFErrorReportingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe,
            object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }
        #endregion

        #region ITracer functions
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            formatParameterizedName(data);
            // When the flag is absent or false, both the blame-stack push and exception counting
            // are skipped for this invocation.
            if (data.get_Renamed(kShouldTrace) != null && (bool)data.get_Renamed(kShouldTrace))
            {
                base.ITracer_startTrace(tracerIndex, data);
            }
        }
        protected override IDataAccumulator createDataAccumulator(String formattedMetricName)
        {
            // Delegates unchanged, so the accumulator is still the base class's long-interval
            // counter.
            return base.createDataAccumulator(formattedMetricName);
        }
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // Uses the same condition as start, so the base push and pop happen together for a
            // given flag value.
            if (data.get_Renamed(kShouldTrace) != null && (bool)data.get_Renamed(kShouldTrace))
            {
                base.ITracer_finishTrace(tracerIndex, data);
            }
        }
        #endregion 
    }
}
