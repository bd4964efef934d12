/*
 * Base for accumulators marked constant: it reports isConstant as true, and its own no-argument
 * hasNewData always returns true, apart from the base's hasNewData(int), which still asks the
 * gatherer.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.gatherer;

namespace com.melsabex.introscope.agent.stat
{
    abstract class AConstantDataAccumulator : ADataAccumulator
    {
        public AConstantDataAccumulator(AgentMetric metric, IGatherer gatherer) : base(metric, gatherer)
        {
        }
        public override bool IDataAccumulator_isConstant()
        {
            return true;
        }

        public virtual bool IDataAccumulator_hasNewData()
        {
            return true;
        }
    }
}
