using com.melsabex.wilyassert;
using com.melsabex.introscope.spec.server.beans.metricdata;
using  com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{
	/// <summary> <p> This specialized kind of gatherer acts during a reporting interval as a
	/// max aggregator, but initializes itself with a value of long.MinValue
	/// at the start of each reporting interval. If you simply want a plain
	/// "Max" stat (for example "Max Concurrent Sessions"), use
	/// a LongMaxGatherer. You should use this kind of gatherer only if you
	/// are gathering the maximum of a series of data points that may fluctuate
	/// around on the way up.</p>
	/// 
	/// </summary>
	public class LongFluctuatingMaxGatherer : ALongCombiningGatherer
	{
		/// <summary>
		/// Internal state tracking the single data point over an harvest period.
		/// This is set to long.MinValue when the first data point after a reset
		/// arrives.  As data comes in the fValue is set to the maximum value seen
		/// during the interval.
		/// </summary>
		private long fValue;
		/// <summary>
		/// Internal state we use to keep track of minimum values for the timeslice.
		/// </summary>
		private long fMin;
		/// <summary> Internal state we use to keep track of maximum values for the timeslice.
		/// </summary>
		private long fMax;

		/// <summary>
		/// Set whenever the interval should start over, so the next data point first drops fValue
		/// to long.MinValue and any value then wins. Reading fValue before that point still gives
		/// the last maximum.
		/// </summary>
		private bool fReset;

		/// <summary> The fluctuating max gatherer keeps track of the maximum data value seen during
		/// an harvest cycle. Unlike the LongMaxGatherer, the value observed during a cycle
		/// is reset to long.MinValue at the start of each reporting interval.
		/// 
		/// </summary>
		public LongFluctuatingMaxGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
			// Starting with fReset true means the first data point replaces the initial 0, so a
			// first value of -5 is kept instead of being masked by 0.
			whackInternalState();
		}


		/// <summary>
		/// Used by base class to get current value
		/// </summary>
		public override long getLongValue()
		{
			return fValue;
		}

		/// <summary>
		/// Used by base class to get minimum value.
		/// </summary>
		public override long getLongMinimum()
		{
			return fMin;
		}
		/// <summary>
		/// Used to retrieve the value that represented the observed maximum
		/// during the within the interval.
		/// </summary>
		public override long getLongMaximum()
		{
			return fMax;
		}

		/// <summary>
		/// Used to directly set the minimum
		/// </summary>
		protected internal override void  directSetLongMinimum(long minimum)
		{
			fMin = minimum;
		}
		/// <summary>
		/// Used to directly set the maximum
		/// </summary>
		protected internal override void directSetLongMaximum(long maximum)
		{
			fMax = maximum;
		}


		/// <summary> Accepts a single data point for the fluctuating max gatherer.
		/// 
		/// If this new data point represents a maximum during the current reporting
		/// period, it becomes the value of this combining gatherer.
		/// 
		/// </summary>
		public virtual void  recordOneDataPoint(int value_Renamed)
		{
			lock (this)
			{
				// updateWithData runs before the bounds are synced, so a pending reset is applied
				// to fValue before this point is compared.
				updateWithData(value_Renamed);
				syncSinglePointBounds(value_Renamed);
				incrementDataPointCountNonSync();
				noteDataIsPresent();
			}
		}


		private void  updateWithData(long value_Renamed)
		{
			if (fReset)
			{
				// long.MinValue is the identity for max: the first value after a reset, even
				// long.MinValue itself, becomes fValue.
				fValue = long.MinValue;
				fReset = false;
			}
			// Strictly greater, so an equal value leaves fValue unchanged.
			if (value_Renamed > fValue)
			{
				fValue = value_Renamed;
			}
		}


		/// <summary> Accepts the sub-time-slice of another timeslice for the combining gatherer.
		/// 
		/// This is part of the implementation of an aggregate gatherer.
		/// 
		/// </summary>
		protected internal override void  doAcceptAggregateLongTimeslicedValue(LongTimeslicedValue typedAggregate)
		{
			long dataPointCount = typedAggregate.getDataPointCount();
			long value_Renamed = typedAggregate.getValue();
			// The aggregate's value goes through the same reset-aware max as a single point, so
			// the first slice after a reset replaces the old maximum.
			updateWithData(value_Renamed);
			syncAggregateBounds(typedAggregate);
			addToDataPointCount(dataPointCount);
		}

		/// <summary> Resets the gatherer, because it was too long since new data was
		/// received.
		/// 
		/// </summary>
		protected internal override void  doResetCombiningGatherer(long when)
		{
			// After a reset the bounds collapse to the last maximum, so a slice that receives no
			// new point reports min = max = value. fValue itself is left as is until the next
			// point arrives.
			directSetLongMinimum(fValue);
			directSetLongMaximum(fValue);
			// The clearing is deferred to the next data point, which keeps getLongValue()
			// returning the old maximum in the meantime.
			fReset = true;
		}


		/// <summary> Part of the ALongCombiningGatherer protocol
		/// </summary>
		protected internal override void  doReinitializeCombiningGatherer()
		{
			whackInternalState();
		}

		private void  whackInternalState()
		{
			// Reinitializing zeroes everything, unlike doResetCombiningGatherer, which keeps the
			// last value as the bounds.
			directSetLongMinimum(0);
			directSetLongMaximum(0);
			fValue = 0;
			fReset = true;
		}


		/// <summary>
		/// Used for adjacent data points in a SingleBackendHistoryGatherer to combine
		/// tow points into a larger point representing a range of data.  For example,
		/// this is used to combine seconds of data into minutes of data during aggregation.
		/// </summary>
		public static IMetricDataValue aggregateByTime(IMetricDataValue pvalue1, IMetricDataValue pvalue2)
		{
			LongTimeslicedValue prev = (LongTimeslicedValue) pvalue1;
			LongTimeslicedValue current = (LongTimeslicedValue) pvalue2;
			
			// If either slice has no data the merged slice is absent too; its value and bounds are
			// never mixed in.
			if (prev.dataIsAbsent() || current.dataIsAbsent())
			{
				return ACombiningGatherer.absentLong(prev, current);
			}
			
			// Example: slices with counts 3 and 4, minima 2 and 1, maxima 9 and 7, values 9 and 6
			// merge to count 7, min 1, max 9, value 9.
			long dataPointCount = prev.getDataPointCount() + current.getDataPointCount();
			long min = (prev.getMinimum() < current.getMinimum()) ? prev.getMinimum() : current.getMinimum();
			long max = (prev.getMaximum() > current.getMaximum()) ? prev.getMaximum() : current.getMaximum();
			long @value = (prev.getValue() > current.getValue()) ? prev.getValue() : current.getValue();
			// The merged slice spans from prev's start to current's stop, so prev must be the
			// earlier of the two. It carries no blame stack.
			return new LongTimeslicedValue(prev.getType(), prev.getStartTimestampInMillis(), current.getStopTimestampInMillis(), null, dataPointCount, false, @value, min, max);
		}
	}
}
