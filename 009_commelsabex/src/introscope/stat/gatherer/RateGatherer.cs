using com.melsabex.wilyassert;
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{
	/// <summary> <p> Use this gatherer if you're collecting the rate of occurrence
	/// of some number over time, for example, if you're gathering metrics
	/// about the rate of invocations of a method.</p>
	/// 
	/// <p> The short story is that this is the gatherer that you should use in
	/// your own code to gather the rate of occurrence of any event.</p>
	/// 
	/// </summary>
	public class RateGatherer : ACombiningGatherer
	{

		/// <param name="startTimestamp">Start time of the first interval.
		/// </param>
		public RateGatherer(int typeCookie, long startTimestamp): base(typeCookie, startTimestamp)
		{
			Assertion.melsabexAssert(false);
		}


		// Combining agent implementation

		/// <summary> Clears out the gatherer so it doesn't keep counting forever.
		/// 
		/// Typically this occurs because no new data has been coming in for a while,
		/// and too many timeslices have elapsed.
		/// </summary>
		protected internal override void  doResetCombiningGatherer(long when)
		{
			// nothing to do for these gatherers
		}


		/// <summary> This operation is part of the protocol for ACombiningGatherer.
		/// 
		/// It doesn't do anything for this type of gatherer
		/// 
		/// </summary>
		protected internal override void  doReinitializeCombiningGatherer()
		{
			// nothing to do for these gatherers
		}
		
		/// <summary>
		/// A method that is overridden if the gatherer supports combining timeslices.  It
		/// is used by the ACombiningGatherer.harvest() method to complete
		/// the harvest by building and holding onto a new result.  The results are
		/// canonicalized and cached by the base class.
		/// 
		/// Part of the protocol that allows an ACombiningGatherer to harvest a value
		/// that's useful in a SingleBackendHistoryGatherer.
		/// </summary>
		protected internal override ATimeslicedValue doCombiningHarvest(long when, BlameStackSnapshot blameStack)
		{
			// When no data arrived, an absent value is returned rather than a rate of 0.
			if (isDataAbsent())
			{
				return new IntegerTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, true);
			}
			long startMillis = getStartTimestampInMillis();
			// Elapsed time is measured in milliseconds from the start of the current interval to
			// the harvest time.
			long elapsed = when - startMillis;
			int rate;
			// A zero-length interval reports a rate of 0 rather than dividing by zero.
			if (elapsed == 0)
			{
				rate = 0;
			}
			else
			{
				// Points per millisecond scaled to points per second. Example: 30 points over
				// 15000 ms gives 30*1000/15000 = 2. Integer division truncates, and the cast to
				// int drops higher bits for very large counts.
				rate = (int) ((getDataPointCount() * 1000) / (elapsed));
			}
			// Value, minimum and maximum are all set to the same rate.
			IntegerTimeslicedValue result = new IntegerTimeslicedValue(getESETypeCookie(), getStartTimestampInMillis(), when, blameStack, getDataPointCount(), false, rate, rate, rate);
			return result;
		}
		
		/// <summary>
		/// Used by subclasses to adjust their state when a combining gatherer adds a
		/// sub-time-slice to itself -- used to combined timeslices when the history
		/// gatherer batches events into longer timeslices internally.  This is part of
		/// aggregation support.
		/// </summary>
		protected internal override void  doAcceptAggregateTimeslicedValue(IMetricDataValue value_Renamed)
		{
			// Only the data point count is accumulated; the rate is recomputed at harvest from the
			// count and elapsed time.
			addToDataPointCount(value_Renamed.getDataPointCount());
		}
		
		/// <summary>
		/// This method is used by the user's code to add single data point onto the rate.
		/// For examaple, it's used by handler gatherers that track the rates of data.
		/// </summary>
		public virtual void  addSingleIncident()
		{
			lock (this)
			{
				incrementDataPointCountNonSync();
				noteDataIsPresent();
			}
		}

		/// <summary> Adds a batch of incidents rather than adding them individually.
		/// 
		/// </summary>
		public virtual void  addBatchIncidents(int incidentCount)
		{
			lock (this)
			{
				addToDataPointCount(incidentCount);
				// newDataPointsReceived is called here but not in addSingleIncident.
				newDataPointsReceived();
				noteDataIsPresent();
			}
		}
		
		/// <summary>
		/// Used for adjacent data points in a SingleBackendHistoryGatherer to combine
		/// tow points into a larger point representing a range of data.  For example,
		/// this is used to combine seconds of data into minutes of data during aggregation.
		/// </summary>
		public static IMetricDataValue aggregateByTime(IMetricDataValue pvalue1, IMetricDataValue pvalue2)
		{
			IntegerTimeslicedValue prev = (IntegerTimeslicedValue) pvalue1;
			IntegerTimeslicedValue current = (IntegerTimeslicedValue) pvalue2;
			
			if (prev.dataIsAbsent() || current.dataIsAbsent())
			{
				return ACombiningGatherer.absentInt(prev, current);
			}
			
			long dataPointCount = prev.getDataPointCount() + current.getDataPointCount();
			int min = (prev.getMinimum() < current.getMinimum()) ? prev.getMinimum() : current.getMinimum();
			int max = (prev.getMaximum() > current.getMaximum()) ? prev.getMaximum() : current.getMaximum();
			// The rate is recomputed over the full merged span rather than averaged. Example: 10
			// points in 1000 ms plus 50 points in 4000 ms gives 60*1000/5000 = 12, while min and
			// max keep the rates of the two slices.
			long elapsed = current.getStopTimestampInMillis() - prev.getStartTimestampInMillis();
			int rate;
			if (elapsed == 0)
			{
				rate = 0;
			}
			else
			{
				rate = (int) ((dataPointCount * 1000) / (elapsed));
			}
			// The merged slice carries no blame stack.
			return new IntegerTimeslicedValue(prev.getType(), prev.getStartTimestampInMillis(), current.getStopTimestampInMillis(), null, dataPointCount, false, rate, min, max);			
		}


	} // Class
} // Namespace
