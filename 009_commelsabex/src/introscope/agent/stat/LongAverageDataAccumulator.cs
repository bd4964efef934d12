/*
 * Records long data points into a LongAverageGatherer that the base class's getUnderlyingGatherer
 * picks for each blame stack. The overload without a blame stack forwards with
 * kEmptyBlameStackSnapshot, so both overloads share one path to the gatherer.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.stat
{
	internal sealed class LongAverageDataAccumulator : AChangingDataAccumulator, ILongAverageDataAccumulator
	{
		// construction ---------------------------------
		//
		public LongAverageDataAccumulator(AgentMetric metric)
			: base(metric)
		{
			Assertion.melsabexAssert(false);
		}

		/// <summary>
		/// The lookup is repeated on every call. If the base returns any type other than
		/// LongAverageGatherer, the cast throws InvalidCastException.
		/// </summary>
		LongAverageGatherer getLongAverageGatherer(BlameStackSnapshot blameStack)
		{
			return (LongAverageGatherer) this.getUnderlyingGatherer(blameStack);
		}

		public void ILongAggregatingDataAccumulator_recordDataPoint(long dataPoint)
		{
			ILongAggregatingDataAccumulator_recordDataPoint(dataPoint, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void ILongAggregatingDataAccumulator_recordDataPoint(long dataPoint, BlameStackSnapshot blameStack)
		{
			this.getLongAverageGatherer(blameStack).recordOneDataPoint(dataPoint);
		}
	}
}
