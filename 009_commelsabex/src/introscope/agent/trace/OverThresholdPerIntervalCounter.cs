/*
 * Counts, per interval, the calls of a traced method whose wall-clock time exceeds a configured
 * threshold, using a long interval counter. Start stores the start time and adds the call to the
 * blame stack. Finish removes the call, compares the elapsed time with the threshold, and adds one
 * incident with the snapshot when the threshold is exceeded.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.properties;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.trace
{
    public sealed class OverThresholdPerIntervalCounter : ASingleMetricTracerFactory
    {
        /// <summary>
        /// Threshold compared with the elapsed time; -1 is the value used when the threshold
        /// parameter is missing.
        /// </summary>
        private int fThresholdInMillis;

        public OverThresholdPerIntervalCounter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            // With the fallback of -1, every call counts, because even an elapsed time of 0 is
            // greater than -1.
            fThresholdInMillis = getIntegerParameter(ITracerFactory_Fields.kThresholdKey, -1);
            Assertion.melsabexAssert(fThresholdInMillis >= -1);
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            data.storeWallClockStartTime();
            addToBlameStackIfEnabled(data);
        }

        protected internal override IDataAccumulator createDataAccumulator(string formattedMetricName)
        {
            IDataAccumulator accumulator = getDataAccumulatorFactory().safeGetLongIntervalCounterDataAccumulator(formattedMetricName);
            return accumulator;
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            BlameStackSnapshot blameStackSnapshot = removeFromBlameStackIfEnabledAndReturnSnapshot(data);
            // The comparison is strictly greater than: with a threshold of 500, a 500 elapsed time
            // is not counted but 501 is.
            if (data.getWallClockElapsedTimeAsInt() > fThresholdInMillis)
            {
                ILongIntervalCounterDataAccumulator longIntervalCounterDataAccumulator = (ILongIntervalCounterDataAccumulator)
                    getDataAccumulator(data);
                if (!longIntervalCounterDataAccumulator.IDataAccumulator_isShutOff())
                {
                    longIntervalCounterDataAccumulator.ILongIntervalCounterDataAccumulator_addSingleIncident(blameStackSnapshot);
                }
            }
        }
    }
}
