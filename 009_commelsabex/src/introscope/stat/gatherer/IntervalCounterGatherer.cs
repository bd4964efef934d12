using System;

using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;

using Assertion = com.melsabex.wilyassert.Assertion;

using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{

	/// <summary>
	///     A statistics gatherer which is designed to receive counts of something. It is designed to
	///     be syntactically compatible with the other gatherers which combine data resulting from multiple
	///     calls into a single value, such as MinMaxGatherer and AverageGatherer. Used for occurance counts
	///     per timeslice.
	/// </summary>
	public class IntervalCounterGatherer : ACombiningGatherer
	{
		// PUBLIC CONSTRUCTOR
		/// <summary>
		/// Constructs an IntervalCounterGatherer.
		/// </summary>
		public IntervalCounterGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
			// Asserts on every construction, so the type is not meant to be created through this
			// path.
			Assertion.melsabexAssert(false);
		}

		// IMPLEMENTATION OF ACombiningGatherer METHODS
		protected internal override void doResetCombiningGatherer(long when)
		{
			// nothing to do, just get to know that we have started a new gathering period
		}

		protected internal override void doReinitializeCombiningGatherer()
		{
			// nothing to do, just get to know that we have started a new gathering period
		}

		protected internal override ATimeslicedValue doCombiningHarvest(long when, BlameStackSnapshot blameStack)
		{
			if (isDataAbsent())
			{
				return new LongTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, true);
			}
			else
			{
				// The value and the maximum are both the incident count and the minimum is fixed
				// at zero, e.g. 7 incidents report 7, 0, 7.
				return new LongTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, getDataPointCount(), false, getDataPointCount(), 0, getDataPointCount());
			}
		}

		protected internal override void doAcceptAggregateTimeslicedValue(IMetricDataValue value)
		{
			// Only the aggregate's point count is used; its value and bounds are ignored.
			addToDataPointCount(value.getDataPointCount());
		}

		// PUBLIC METHODS FOR ADDING STATISTICS
		/// <summary>
		/// Use this method to signal that one more incident of whatever this gatherer
		/// is counting has occured.
		/// </summary>
		public virtual void addSingleIncident()
		{
			incrementDataPointCount();
			// Incrementing alone would not mark the slice as having data, so both calls are needed
			// for a harvest to report it.
			noteDataIsPresent();
		}

		/// <summary>
		/// Use this method to signal that a batch of incidents of whatever this gatherer
		/// is counting has occured.
		/// </summary>
		public virtual void addBatchIncidents(long incidentCount)
		{
			addToDataPointCount(incidentCount);
			newDataPointsReceived();
			noteDataIsPresent();
		}

		/// <summary>
		/// Use this method to note that the class that is being tracked has been
		/// accessed. This is used so Introscope can know that an application is
		/// running with no interesting data. Only call this method if no other call
		/// was made to this gatherer to add data in this timeslice.
		/// </summary>
		public virtual void noteWithoutIncident()
		{
			// Marks presence without counting, so the harvest reports a count of zero rather than
			// an absent slice.
			noteDataIsPresent();
		}

		/// <summary>
		/// Used to aggregate two IntervalCounterGatherer values by time
		/// </summary>
		/// <param name="pvalue1">  First value </param>
		/// <param name="pvalue2">  Second value </param>
		/// <returns>  IMetricDataValue </returns>
		public static IMetricDataValue aggregateByTime(IMetricDataValue pvalue1, IMetricDataValue pvalue2)
		{
			LongTimeslicedValue value1 = (LongTimeslicedValue) pvalue1;
			LongTimeslicedValue value2 = (LongTimeslicedValue) pvalue2;

			if (value1.dataIsAbsent() || value2.dataIsAbsent())
			{
				return ACombiningGatherer.absentLong(value1, value2);
			}

			long countOfDataPoints = value1.getDataPointCount() + value2.getDataPointCount();

			long minimum = Math.Min(value1.getMinimum(), value2.getMinimum());
			long maximum = Math.Max(value1.getMaximum(), value2.getMaximum());

			// The computed minimum and maximum are not used; the merged slice is rebuilt from the
			// summed count with a zero minimum, as in a harvest.
			return new LongTimeslicedValue(value1.getType(), value1.getStartTimestampInMillis(), value2.getStopTimestampInMillis(), null, countOfDataPoints, false, countOfDataPoints, 0, countOfDataPoints);
		}
	}
}
