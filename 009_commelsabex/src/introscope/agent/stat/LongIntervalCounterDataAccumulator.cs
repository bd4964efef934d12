/*
 * Counts incidents per interval in an IntervalCounterGatherer that the base class's
 * getUnderlyingGatherer picks for each blame stack. Single incidents, batches and aggregated long
 * data points all feed that gatherer. Each overload without a blame stack forwards with
 * kEmptyBlameStackSnapshot.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.stat
{
	internal sealed class LongIntervalCounterDataAccumulator : AChangingDataAccumulator, ILongIntervalCounterDataAccumulator
	{
		// construction ---------------------------------
		//
		public LongIntervalCounterDataAccumulator(AgentMetric metric)
			: base(metric)
		{
			Assertion.melsabexAssert(false);
		}

		/// <summary>
		/// The lookup runs on every call. A gatherer of another type makes the cast throw
		/// InvalidCastException.
		/// </summary>
		IntervalCounterGatherer getIntervalCounterGatherer(BlameStackSnapshot blameStack)
		{
			return (IntervalCounterGatherer) this.getUnderlyingGatherer(blameStack);
		}

		public void ILongIntervalCounterDataAccumulator_addSingleIncident()
		{
			ILongIntervalCounterDataAccumulator_addSingleIncident(BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void ILongIntervalCounterDataAccumulator_addBatchIncidents(long incidentCount)
		{
			ILongIntervalCounterDataAccumulator_addBatchIncidents(incidentCount, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void ILongAggregatingDataAccumulator_recordDataPoint(long dataPoint)
		{
			ILongAggregatingDataAccumulator_recordDataPoint(dataPoint, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}


		public void ILongIntervalCounterDataAccumulator_addSingleIncident(BlameStackSnapshot blameStack)
		{
			this.getIntervalCounterGatherer(blameStack).addSingleIncident();
		}

		public void ILongIntervalCounterDataAccumulator_addBatchIncidents(long incidentCount, BlameStackSnapshot blameStack)
		{
			this.getIntervalCounterGatherer(blameStack).addBatchIncidents(incidentCount);
		}

		/// <summary>
		/// A data point is added as a batch of that many incidents. For example, recordDataPoint(7,
		/// s) makes the same gatherer call as addBatchIncidents(7, s).
		/// </summary>
		public void ILongAggregatingDataAccumulator_recordDataPoint(long dataPoint, BlameStackSnapshot blameStack)
		{
			this.getIntervalCounterGatherer(blameStack).addBatchIncidents(dataPoint);
		}
	}
}
