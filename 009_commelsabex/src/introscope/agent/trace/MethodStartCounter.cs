/*
 * Counts starts of a traced method in a fluctuating integer counter, adding the configured delta
 * at every start. The call is added to the blame stack at start, and the snapshot taken there goes
 * with the count. The finish hook only removes the call from the blame stack again.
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
    public sealed class MethodStartCounter : ASingleMetricTracerFactory
    {
        /// <summary>
        /// Amount added per start, read once from the delta parameter.
        /// </summary>
        private int fDelta;

        public MethodStartCounter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            // 0 is the fallback for the delta parameter. With a delta of 4, three starts add 12 to
            // the counter.
            fDelta = getIntegerParameter(ITracerFactory_Fields.kDeltaKey, 0);
            Assertion.melsabexAssert(getDelta() == fDelta);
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
            // The count is recorded at start, so calls that never finish or that throw are still
            // counted.
            BlameStackSnapshot blameStackSnapshot = addToBlameStackIfEnabledAndReturnSnapshot(data);
            IIntegerFluctuatingCounterDataAccumulator integerFluctuatingCounterDataAccumulator = (IIntegerFluctuatingCounterDataAccumulator
                    )getDataAccumulator(data);
            integerFluctuatingCounterDataAccumulator.IIntegerFluctuatingCounterDataAccumulator_add(getDelta(), blameStackSnapshot);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // Pairs with the add made at start, so the blame stack stays balanced even though
            // nothing is recorded here.
            removeFromBlameStackIfEnabled(data);
        }
    }
}
