/*
 * Tracks a saturation metric by passing each value set on it to an IntegerMaxGatherer that the
 * base class's getUnderlyingGatherer picks for each blame stack. The overload without a blame
 * stack uses kEmptyBlameStackSnapshot.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.stat
{
	internal sealed class IntegerSaturationDataAccumulator : AChangingDataAccumulator, IIntegerSaturationDataAccumulator
	{
		// ----------------------------------------------
		//
		// Construction ---------------------------------
		//
		// ----------------------------------------------

		public IntegerSaturationDataAccumulator(AgentMetric metric)
			: base(metric)
		{
			Assertion.melsabexAssert(false);
		}

		IntegerMaxGatherer getGatherer(BlameStackSnapshot blameStack)
		{
			return (IntegerMaxGatherer) this.getUnderlyingGatherer(blameStack);
		}

		public void IIntegerCounterDataAccumulator_setValue(int value)
		{
			IIntegerCounterDataAccumulator_setValue(value, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		/// <summary>
		/// setValue records a data point instead of replacing a stored value. For example,
		/// setValue(3) followed by setValue(7) hands both 3 and 7 to the IntegerMaxGatherer.
		/// </summary>
		public void IIntegerCounterDataAccumulator_setValue(int value, BlameStackSnapshot blameStack)
		{
			this.getGatherer(blameStack).recordOneDataPoint(value);
		}
	}
}
