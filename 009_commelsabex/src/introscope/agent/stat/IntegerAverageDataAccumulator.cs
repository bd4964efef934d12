/*
 * Records integer data points into an IntegerAverageGatherer that the base class's
 * getUnderlyingGatherer picks for each blame stack. The overload without a blame stack forwards to
 * the two-argument overload with kEmptyBlameStackSnapshot, so both overloads take the same lookup
 * path.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;
using com.melsabex.wilyassert;


namespace com.melsabex.introscope.agent.stat
{
	internal sealed class IntegerAverageDataAccumulator : AChangingDataAccumulator, IIntegerAverageDataAccumulator
	{
		// construction ---------------------------------
		//
		public IntegerAverageDataAccumulator(AgentMetric metric)
			: base(metric)
		{
			Assertion.melsabexAssert(false);
		}

		/// <summary>
		/// The lookup runs again on every call. The cast needs the base to hand back an
		/// IntegerAverageGatherer; any other type throws InvalidCastException.
		/// </summary>
		IntegerAverageGatherer getIntegerAverageGatherer(BlameStackSnapshot blameStack)
		{
			return (IntegerAverageGatherer) this.getUnderlyingGatherer(blameStack);
		}

		public void IIntegerAggregatingDataAccumulator_recordDataPoint(int dataPoint)
		{
			IIntegerAggregatingDataAccumulator_recordDataPoint(dataPoint, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void IIntegerAggregatingDataAccumulator_recordDataPoint(int dataPoint, BlameStackSnapshot blameStack)
		{
			this.getIntegerAverageGatherer(blameStack).recordOneDataPoint(dataPoint);
		}
	}
}
