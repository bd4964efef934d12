/*
 * Counts finished calls of a traced method in one fluctuating integer counter metric. The start
 * hook adds the call to the blame stack and the finish hook removes it again. The snapshot
 * returned by that removal goes to the counter together with the configured delta, but only for
 * calls that pass the result filter.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.properties;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.trace
{
    public class MethodFinishCounter : ASingleMetricTracerFactory
    {
        /// <summary>
        /// Amount added to the counter for each counted finish, read once when the factory is
        /// built.
        /// </summary>
        private int fDelta;

        public MethodFinishCounter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            // The second argument, 0, is the fallback for the delta parameter. With a delta of 3,
            // ten finishes that pass the filter raise the counter by 30.
            fDelta = getIntegerParameter(ITracerFactory_Fields.kDeltaKey, 0);
            Assertion.melsabexAssert(false);
        }

        private int getDelta()
        {
            return fDelta;
        }

        protected internal override IDataAccumulator createDataAccumulator(string formattedMetricName)
        {
            IDataAccumulator accumulator = getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(formattedMetricName);
            return accumulator;
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            addToBlameStackIfEnabled(data);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            BlameStackSnapshot blameStackSnapshot = removeFromBlameStackIfEnabledAndReturnSnapshot(
                    data);
            // A call rejected by the result filter has already had its blame stack entry removed
            // above, so it only skips the add and leaves nothing unbalanced.
            if (invocationPassesResultFilter(data))
            {
                IIntegerFluctuatingCounterDataAccumulator integerFluctuatingCounterDataAccumulator = (IIntegerFluctuatingCounterDataAccumulator
                        )getDataAccumulator(data);
                integerFluctuatingCounterDataAccumulator.IIntegerFluctuatingCounterDataAccumulator_add(getDelta(), blameStackSnapshot);
            }
        }
    }
}
