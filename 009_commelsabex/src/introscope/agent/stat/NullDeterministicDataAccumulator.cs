/*
 * A do-nothing deterministic integer accumulator. Values passed to addValues are dropped, it
 * reports no data remaining and no new data, and it reads as shut off and constant with no metric
 * or gatherer.
 */
namespace com.melsabex.introscope.agent.stat
{
	using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;
	using AgentMetric = com.melsabex.introscope.spec.metric.AgentMetric;
	using IGatherer = com.melsabex.introscope.stat.gatherer.IGatherer;

	public sealed class NullDeterministicDataAccumulator : IDataAccumulator, IDeterministicDataAccumulator, IDeterministicIntegerDataAccumulator
	{
		public bool IDataAccumulator_isShutOff()
		{
			return true;
		}

		public AgentMetric IDataAccumulator_getMetric()
		{
			return null;
		}

		public IGatherer IDataAccumulator_getGatherer()
		{
			return null;
		}

		public bool IDataAccumulator_isConstant()
		{
			return true;
		}

		public void IDataAccumulator_setShutOff(bool isShutOff)
		{
		}

		public void forceMetricToExist(BlameStackSnapshot snapshot)
		{
		}

		public bool IDeterministicDataAccumulator_hasDataRemaining()
		{
			// Returns false at once, so there are never values left to drain.
			return false;
		}

		public void IDeterministicIntegerDataAccumulator_addValues(int[] values)
		{
		}

		public bool IDataAccumulator_checkForNewData()
		{
			// Returns true while hasNewData returns false for any timeslices.
			return true;
		}

		public bool IDataAccumulator_hasNewData(int timeslices)
		{
			return false;
		}



		/// <summary>
		/// Always returns false.
		/// </summary>
		/// <returns> false </returns>
		public bool isRemoved()
		{
			return false;
		}

		/// <summary>
		/// Ignored, so isRemoved stays false.
		/// </summary>
		public void setRemoval()
		{
		}
	}

}
