using System;

using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;

using Assertion = com.melsabex.wilyassert.Assertion;

using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{

	/// <summary>
	/// <p> IntegerFluctuatingMaxGatherer calculates the value, minimum and maxima
	/// in a timeslice.
	/// The value depends on the gathering period and the maximum depends on the timeslice size.
	/// One harvest interval is the difference between the harvest time and startTimestamp:<br/> 
	/// System.currentTimeInMillis() - getStartTimestampInMillis().
	/// The value is the maximum of all occurences of the num data points during a harvest interval. 
	/// num data points is updated by either recordOneDataPoint(int) or by 
	/// doAcceptAggregateIntegerTimeslicedValue(IntegerTimeslicedValue typedAggregate)
	/// The maximun is the maximum of all num data points of all timeslices.
	/// </p>
	/// </summary>
	public class IntegerFluctuatingMaxGatherer : AIntegerCombiningGatherer
	{
		private int fValue;
		private int fMax;
		private int fMin;

		/// <summary>
		/// When set, the next update discards the previous slice's value and bounds before applying
		/// the new point.
		/// </summary>
		private bool fReset;

		/// <summary>
		/// Provides constructor.
		/// </summary>
		public IntegerFluctuatingMaxGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
			whackInternalState();
			// The internal state is cleared before asserting, so fReset is already true when the
			// first point arrives.
			Assertion.melsabexAssert(false);
		}

		// Getters and setters for statistics
		public override int getIntValue()
		{
			return fValue;
		}

		public override int getIntMinimum()
		{
			return fMin;
		}

		public override int getIntMaximum()
		{
			return fMax;
		}

		/// <summary>
		/// Overrides ATrackerStatisticGatherer method, recording minimum.
		/// </summary>
		/// <param name="minimum">  Minimum number of events in last timeslice. </param>
		protected internal override void directSetIntMinimum(int minimum)
		{
			fMin = minimum;
		}

		/// <summary>
		/// Overrides ATrackerStatisticGatherer method, recording maximum.
		/// </summary>
		/// <param name="maximum">  Maximum number of events in last timeslice. </param>
		protected internal override void directSetIntMaximum(int maximum)
		{
			fMax = maximum;
		}

		// Methods for adding a data point
		/// <summary>
		/// records a data point
		/// </summary>
		public virtual void recordOneDataPoint(int value)
		{
			lock (this)
			{
				updateValue(value);
				syncSinglePointBounds(value);
				incrementDataPointCountNonSync();
				noteDataIsPresent();
			}
		}

		private void updateValue(int value)
		{
			if (fReset)
			{
				// Starting from int.MinValue ensures the first point of a slice always becomes the
				// value, even if it is negative.
				fValue = int.MinValue;
				fReset = false;
				// Bounds are put at opposite extremes so the first bound sync replaces both with
				// the new point.
				fMin = int.MaxValue;
				fMax = int.MinValue;
			}
			// The value only rises within a slice; e.g. points 5, 9, 3 leave it at 9.
			if (value > fValue)
			{
				fValue = value;
			}
		}

		// Combine implementation
		protected internal override void doAcceptAggregateIntegerTimeslicedValue(IntegerTimeslicedValue typedAggregate)
		{
			long dataPoints = typedAggregate.getDataPointCount();
			int tmp2 = typedAggregate.getValue();
			// The aggregate's value is treated as one more candidate for the slice maximum; its
			// point count is added separately.
			updateValue(tmp2);
			addToDataPointCount(dataPoints);
			syncAggregateBounds(typedAggregate);
		}

		protected internal override void doResetCombiningGatherer(long when)
		{
			// On reset the bounds briefly hold the last value, but the next update overwrites them
			// with extremes because fReset is now true.
			directSetIntMinimum(fValue);
			directSetIntMaximum(fValue);
			fReset = true;
		}

		protected internal override void doReinitializeCombiningGatherer()
		{
			whackInternalState();
		}

		private void whackInternalState()
		{
			directSetIntMinimum(0);
			directSetIntMaximum(0);
			fValue = 0;
			fReset = true;
		}

		// Public community service methods
		/// <summary>
		/// Used to aggregate two IntegerFluctuatingMaxGatherer values by time
		/// </summary>
		/// <param name="pvalue1">  First value </param>
		/// <param name="pvalue2">  Second value </param>
		/// <returns>  IMetricDataValue </returns>
		public static IMetricDataValue aggregateByTime(IMetricDataValue pvalue1, IMetricDataValue pvalue2)
		{
			IntegerTimeslicedValue value1 = (IntegerTimeslicedValue) pvalue1;
			IntegerTimeslicedValue value2 = (IntegerTimeslicedValue) pvalue2;

			if (value1.dataIsAbsent() || value2.dataIsAbsent())
			{
				return ACombiningGatherer.absentInt(value1, value2);
			}

			long countOfDataPoints = value1.getDataPointCount() + value2.getDataPointCount();

			int minimum = Math.Min(value1.getMinimum(), value2.getMinimum());
			int maximum = Math.Max(value1.getMaximum(), value2.getMaximum());
			// The merged value is the larger of the two slice maxima, while the bounds are merged
			// independently.
			int max = Math.Max(value1.getValue(), value2.getValue());

			return new IntegerTimeslicedValue(value1.getType(), value1.getStartTimestampInMillis(), value2.getStopTimestampInMillis(), null, countOfDataPoints, false, max, minimum, maximum);
		}
	}
}
