/*
 * Counts starts of a traced method by adding the configured delta to a fluctuating integer counter
 * at every start. The blame snapshot taken at start goes with the count, and the finish hook only
 * removes the blame stack entry. The factory always reports itself as not shut off.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.properties;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.trace
{
    public sealed class MethodStartCounterPermanent : ASingleMetricTracerFactory
    {
        /// <summary>
        /// Amount added per start, set from the delta parameter.
        /// </summary>
        private int fDelta;

        public MethodStartCounterPermanent(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            // 0 is the fallback for the delta parameter. With a delta of 1, each start adds
            // exactly one.
            fDelta = getIntegerParameter(ITracerFactory_Fields.kDeltaKey, 0);
            Assertion.melsabexAssert(true);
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

        /// <summary>
        /// Unconditionally false, so this counter stays active whatever shut-off state the base
        /// class would report.
        /// </summary>
        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            // The add is made at start, not finish, so calls that throw or never return are still
            // counted.
            BlameStackSnapshot blameStackSnapshot = addToBlameStackIfEnabledAndReturnSnapshot(data);
            IIntegerFluctuatingCounterDataAccumulator integerFluctuatingCounterDataAccumulator = (IIntegerFluctuatingCounterDataAccumulator
                    )getDataAccumulator(data);
            integerFluctuatingCounterDataAccumulator.IIntegerFluctuatingCounterDataAccumulator_add(getDelta(), blameStackSnapshot);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            removeFromBlameStackIfEnabled(data);
        }
    }
}
