/*
 * Measures the wall-clock duration of each call of a traced method and feeds it to an integer
 * average accumulator. The start hook stores the start time and adds the call to the blame stack.
 * The finish hook removes the call, reads the elapsed time from the same invocation data, and
 * records it with the snapshot.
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
    public sealed class MethodTimer : ASingleMetricTracerFactory
    {
        public MethodTimer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // The start time must be stored in the invocation data before finish reads the elapsed
            // time from that data.
            data.storeWallClockStartTime();
            addToBlameStackIfEnabled(data);
        }

        protected internal override IDataAccumulator createDataAccumulator(string formattedMetricName)
        {
            IDataAccumulator accumulator = getDataAccumulatorFactory().safeGetIntegerAverageDataAccumulator(formattedMetricName);
            return accumulator;
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            BlameStackSnapshot blameStackSnapshot = removeFromBlameStackIfEnabledAndReturnSnapshot(data);
            IIntegerAverageDataAccumulator integerAverageDataAccumulator = (IIntegerAverageDataAccumulator)
                getDataAccumulator(data);
            // When the accumulator is shut off, the elapsed time is dropped, but the blame entry
            // has still been removed.
            if (!integerAverageDataAccumulator.IDataAccumulator_isShutOff())
            {
                // The elapsed time is taken as an int, so for example calls of 10 and 30 units
                // average to 20.
                integerAverageDataAccumulator.IIntegerAggregatingDataAccumulator_recordDataPoint(data.getWallClockElapsedTimeAsInt(), blameStackSnapshot);
            }
        }
    }
}
