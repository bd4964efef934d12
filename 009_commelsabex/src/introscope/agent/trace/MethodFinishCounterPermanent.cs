/*
 * Counts finished calls of a traced method in one fluctuating integer counter, adding the
 * configured delta for each call that passes the result filter. The call is added to the blame
 * stack at start and removed at finish, and the snapshot from that removal goes with each add.
 * This factory also overrides the shut-off query so that it always reports itself as active.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.properties;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.trace
{
    public sealed class MethodFinishCounterPermanent : ASingleMetricTracerFactory
    {
        /// <summary>
        /// Amount added per counted finish, taken from the delta parameter in the constructor.
        /// </summary>
        private int fDelta;

        public MethodFinishCounterPermanent(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            // 0 is the fallback for the delta parameter. With a delta of 2, five passing finishes
            // add 10 to the counter.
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

        /// <summary>
        /// Returns false unconditionally, so this factory never reports itself as shut off whatever
        /// the base class would decide.
        /// </summary>
        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            addToBlameStackIfEnabled(data);
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            BlameStackSnapshot blameStackSnapshot = removeFromBlameStackIfEnabledAndReturnSnapshot(
                    data);
            // Filtered-out calls still had their blame stack entry removed above; they just add
            // nothing to the counter.
            if (invocationPassesResultFilter(data))
            {
                IIntegerFluctuatingCounterDataAccumulator integerFluctuatingCounterDataAccumulator = (IIntegerFluctuatingCounterDataAccumulator
                        )getDataAccumulator(data);
                integerFluctuatingCounterDataAccumulator.IIntegerFluctuatingCounterDataAccumulator_add(getDelta(), blameStackSnapshot);
            }
        }
    }
}
