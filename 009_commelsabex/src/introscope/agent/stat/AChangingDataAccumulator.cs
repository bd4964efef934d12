/*
 * Accumulator whose gatherer is a BlameHandlingGatherer built from the metric's attribute type and
 * the metric, so subclasses can fetch the separate gatherer kept for each blame stack snapshot.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;

namespace com.melsabex.introscope.agent.stat
{
    abstract class AChangingDataAccumulator : ADataAccumulator
    {

        public AChangingDataAccumulator(AgentMetric metric) : base(metric, new BlameHandlingGatherer(metric.getAttributeType(), metric))
        {
        }

        private BlameHandlingGatherer getBlameHandlingGatherer()
        {
            // The cast holds because the base class keeps the gatherer given in the constructor
            // and offers no way to replace it.
            return (BlameHandlingGatherer)getGatherer();
        }

        protected internal IGatherer getUnderlyingGatherer(BlameStackSnapshot blameStack)
        {
            return getBlameHandlingGatherer().getGathererForBlameStackSnapshot(blameStack);
        }
    }
}
