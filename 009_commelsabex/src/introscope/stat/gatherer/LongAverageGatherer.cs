using System;

using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;

using Assertion = com.melsabex.wilyassert.Assertion;

using RunningLongAverage = com.melsabex.math.RunningLongAverage;

using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{

	/// <summary>
	/// <p> LongAverageGatherer keeps track of average, minimum
	/// and maximum. </p>
	/// </summary>
	public class LongAverageGatherer : ALongCombiningGatherer
	{
		private long fMinimum;
		private long fMaximum;
		private RunningLongAverage fRunningAverage;


		private const long kMaxCount = 200000L;
		private const long kMaxValue = 3000000L;

		public LongAverageGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
			// Allocated up front, unlike the int variant, so getLongValue never sees null.
			this.fRunningAverage = new RunningLongAverage();
		}

		/// <summary>
		/// Implements necessary ATypedGatherer abstract method, returning
		/// average
		/// </summary>
		/// <returns> average </returns>
		public override long getLongValue()
		{
			return fRunningAverage.getAverage();
		}

		/// <summary>
		/// returns the Minimum, if there have been more than no points
		/// recordered, otherwise returns zero. You should be quering
		/// noDataPointsReceived() before using getValue(),
		/// getMinimum() or getMaximum(). If there were not data
		/// points since the last update, then what we return
		/// has no meaning.
		/// </summary>
		/// <returns> value </returns>
		public override long getLongMinimum()
		{
			return fMinimum;
		}

		/// <summary>
		/// returns the Maximum, if there have been more than no points
		/// recordered, otherwise returns zero. You should be quering
		/// noDataPointsReceived() before using getValue(),
		/// getMinimum() or getMaximum(). If there were not data
		/// points since the last update, then what we return
		/// has no meaning.
		/// </summary>
		/// <returns> value </returns>
		public override long getLongMaximum()
		{
			return fMaximum;
		}

		/// <summary>
		/// Overrides ATrackerStatisticGatherer method, recording minimum
		/// and maximum.
		/// </summary>
		/// <param name="minimum"> </param>
		protected internal override void directSetLongMinimum(long minimum)
		{
			fMinimum = minimum;
		}

		/// <summary>
		/// Overrides ATrackerStatisticGatherer method, recording minimum
		/// and maximum.
		/// </summary>
		/// <param name="maximum"> </param>
		protected internal override void directSetLongMaximum(long maximum)
		{
			fMaximum = maximum;
		}

		// Methods for adding a data point
		/// <summary>
		/// Records a data point. Always notes that data is present.
		/// </summary>
		public virtual void recordOneDataPoint(long value)
		{
			lock (this)
			{
				fRunningAverage.combineValue(value);
				syncSinglePointBounds(value);
				incrementDataPointCountNonSync();
				noteDataIsPresent();
			}
		}

		// Combine implementation
		protected internal override void doAcceptAggregateLongTimeslicedValue(LongTimeslicedValue typedAggregate)
		{
			long numValues = typedAggregate.getDataPointCount();
			if (numValues != 0)
			{
				long tmp1 = typedAggregate.getDataPointCount();
				long tmp2 = typedAggregate.getValue();
				long minimum = typedAggregate.getMinimum();
				long maximum = typedAggregate.getMaximum();

				// The aggregate's average is weighted by its point count, so larger slices count
				// for more.
				fRunningAverage.combineValue(tmp2, tmp1, minimum, maximum);

				syncAggregateBounds(typedAggregate);
				addToDataPointCount(typedAggregate.getDataPointCount());
			}
		}


		protected internal override void doResetCombiningGatherer(long when)
		{
			whackInternalState();
		}

		protected internal override void doReinitializeCombiningGatherer()
		{
			whackInternalState();
		}

		private void whackInternalState()
		{
			directSetLongMinimum(0L);
			directSetLongMaximum(0L);
			fRunningAverage.reset();
		}


		// Public community service methods
		private static long fastLongWeightedAverage(long value1, long count1, long value2, long count2)
		{

			// Past these limits the products could grow too large, so the double path is taken.
			if (count1 > kMaxCount || count2 > kMaxCount || value1 > kMaxValue || value2 > kMaxValue)
			{
				// potential overflow; fall back to floating-point math
				double result = ((double) value1 * (double) count1 + (double) value2 * (double) count2);
				// The double path loses precision for longs beyond 2^53 and truncates toward zero
				// on the cast back.
				result /= (((double) count1) + (double) count2);
				return (long) result;
			}
			else
			{
				// Counts are within the limit here, so narrowing them to int keeps their value;
				// values 100 over 3 points and 200 over 1 give (300 + 200) / 4 = 125.
				return (value1 * (int) count1 + value2 * (int) count2) / ((int) count1 + (int) count2);
			}
		}

		/// <summary>
		/// Used to aggregate two LongAverageGatherer values by
		/// time.  Uses a weighted average.
		/// </summary>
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

			// The average is weighted by each slice's point count, not taken as the midpoint of
			// the two averages.
			long average = fastLongWeightedAverage(value1.getValue(), value1.getDataPointCount(), value2.getValue(), value2.getDataPointCount());

			// The merged slice runs from the first slice's start to the second's stop, so slices
			// must be passed in time order.
			return new LongTimeslicedValue(value1.getType(), value1.getStartTimestampInMillis(), value2.getStopTimestampInMillis(), null, countOfDataPoints, false, average, minimum, maximum);
		}
	}
}
