/*
 * Counts incidents for a rate metric in a RateGatherer that the base class's getUnderlyingGatherer
 * picks for each blame stack. Single incidents, batches and aggregated data points all end in that
 * gatherer. Each overload without a blame stack forwards with kEmptyBlameStackSnapshot.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.stat
{
	internal sealed class IntegerRateDataAccumulator : AChangingDataAccumulator, IIntegerRateDataAccumulator
	{
		// ----------------------------------------------
		//
		// Construction ---------------------------------
		//
		// ----------------------------------------------

		public IntegerRateDataAccumulator(AgentMetric metric)
			: base(metric)
		{
			Assertion.melsabexAssert(false);
		}

		/// <summary>
		/// The lookup runs on every call. The cast throws InvalidCastException if the base returns
		/// anything other than a RateGatherer.
		/// </summary>
		RateGatherer getRateGatherer(BlameStackSnapshot blameStack)
		{
			return (RateGatherer) this.getUnderlyingGatherer(blameStack);
		}

		// ----------------------------------------------
		//
		// IIntegerRateDataAccumulator Interface Methods (2) -----------------
		//
		// ----------------------------------------------

		public void IIntegerRateDataAccumulator_addSingleIncident()
		{
			IIntegerRateDataAccumulator_addSingleIncident(BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void IIntegerRateDataAccumulator_addBatchIncidents(int incidentCount)
		{
			// incidentCount is passed on unchecked, so zero or negative counts go straight to the
			// gatherer.
			IIntegerRateDataAccumulator_addBatchIncidents(incidentCount, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}


		// ----------------------------------------------
		//
		// IIntegerAggregatingDataAccumulator Interface Methods (1) -----------------
		//
		// ----------------------------------------------

		public void IIntegerAggregatingDataAccumulator_recordDataPoint(int dataPoint)
		{
			IIntegerAggregatingDataAccumulator_recordDataPoint(dataPoint, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}


		public void IIntegerRateDataAccumulator_addSingleIncident(BlameStackSnapshot blameStack)
		{
			this.getRateGatherer(blameStack).addSingleIncident();
		}

		public void IIntegerRateDataAccumulator_addBatchIncidents(int incidentCount, BlameStackSnapshot blameStack)
		{
			this.getRateGatherer(blameStack).addBatchIncidents(incidentCount);
		}

		/// <summary>
		/// A data point counts as a batch of that many incidents. For example, recordDataPoint(4,
		/// s) makes the same gatherer call as addBatchIncidents(4, s), so callers of the
		/// aggregating interface and the rate interface add to the same count.
		/// </summary>
		public void IIntegerAggregatingDataAccumulator_recordDataPoint(int dataPoint, BlameStackSnapshot blameStack)
		{
			this.getRateGatherer(blameStack).addBatchIncidents(dataPoint);
		}
	}
}
