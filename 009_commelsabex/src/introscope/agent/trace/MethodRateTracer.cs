/*
 * Reports how often a traced method finishes, using an integer rate accumulator. The start hook
 * adds the call to the blame stack, and the finish hook removes it and records one incident with
 * the resulting snapshot.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.transformer.@dynamic;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.properties;
using com.melsabex.util.thread;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.trace
{
    public sealed class MethodRateTracer : ASingleMetricTracerFactory
    {
        public MethodRateTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            addToBlameStackIfEnabled(data);
        }

        protected internal override IDataAccumulator createDataAccumulator(string formattedMetricName)
        {
            IDataAccumulator accumulator = getDataAccumulatorFactory().safeGetIntegerRateDataAccumulator(formattedMetricName);
            return accumulator;
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // The blame stack entry is removed before the shut-off check, so it is cleared even
            // when nothing is recorded.
            BlameStackSnapshot blameStackSnapshot = removeFromBlameStackIfEnabledAndReturnSnapshot(data);
            IIntegerRateDataAccumulator integerRateDataAccumulator = (IIntegerRateDataAccumulator)
                getDataAccumulator(data);
            // A shut-off accumulator records nothing, but the call has still been taken off the
            // blame stack.
            if (!integerRateDataAccumulator.IDataAccumulator_isShutOff())
            {
                integerRateDataAccumulator.IIntegerRateDataAccumulator_addSingleIncident(blameStackSnapshot);
            }
        }
    }
}
