using System;

using Assertion = com.melsabex.wilyassert.Assertion;

using RunningLongAverage = com.melsabex.math.RunningLongAverage;

using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{

	/// <summary>
	/// <p> IntegerAverageGatherer keeps track of average, minimum
	/// and maximum. </p>
	/// </summary>
	public class IntegerAverageGatherer : AIntegerCombiningGatherer
	{
		private int fMinimum;
		private int fMaximum;
		/// <summary>
		/// Created on first use, so a gatherer that never receives a point never allocates it;
		/// every reader must allow for null.
		/// </summary>
		private RunningLongAverage fRunningAverage;

		private const int kMaxCount = 2000;
		private const int kMaxValue = 30000;

		public IntegerAverageGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
			Assertion.melsabexAssert(TypeInquisitor.isPercentage(typeCookie));
		}

		private RunningLongAverage getRunningAverage()
		{
			if (fRunningAverage == null)
			{
				this.fRunningAverage = new RunningLongAverage();
			}
			return fRunningAverage;
		}

		/// <summary>
		/// Implements necessary ATypedGatherer abstract method, returning
		/// average
		/// </summary>
		/// <returns> average </returns>
		public override int getIntValue()
		{
			// With no points recorded the average reads as zero rather than touching a running
			// average that does not exist yet.
			if (fRunningAverage == null)
			{
				return 0;
			}
			// The running average is a long; the cast keeps only the low 32 bits if it ever
			// exceeds the int range.
			return (int)fRunningAverage.getAverage();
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
		public override int getIntMinimum()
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
		public override int getIntMaximum()
		{
			return fMaximum;
		}

		/// <summary>
		/// Overrides ATrackerStatisticGatherer method, recording minimum
		/// and maximum.
		/// </summary>
		/// <param name="minimum"> </param>
		protected internal override void directSetIntMinimum(int minimum)
		{
			fMinimum = minimum;
		}

		/// <summary>
		/// Overrides ATrackerStatisticGatherer method, recording minimum
		/// and maximum.
		/// </summary>
		/// <param name="maximum"> </param>
		protected internal override void directSetIntMaximum(int maximum)
		{
			fMaximum = maximum;
		}

		// Methods for adding a data point
		/// <summary>
		/// Records a data point. Always notes that data is present.
		/// </summary>
		public virtual void recordOneDataPoint(int value)
		{
			lock (this)
			{
				// Widened to long before combining, so the running average accumulates without int
				// overflow.
				getRunningAverage().combineValue((long) value);
				syncSinglePointBounds(value);
				incrementDataPointCountNonSync();
				noteDataIsPresent();
			}
		}

		// Combine implementation
		protected internal override void doAcceptAggregateIntegerTimeslicedValue(IntegerTimeslicedValue typedAggregate)
		{
			long numValues =typedAggregate.getDataPointCount();
			if (numValues != 0)
			{
				// A slice with zero points is skipped entirely, so an empty aggregate cannot pull
				// the average toward its zero value.
				long tmp1 = typedAggregate.getDataPointCount();
				int tmp2 = typedAggregate.getValue();
				long minimum = typedAggregate.getMinimumAsLong();
				long maximum = typedAggregate.getMaximumAsLong();


				// The aggregate's average is passed with its point count as weight, so a slice of
				// 10 points at 50 counts ten times as much as one point at 80.
				getRunningAverage().combineValue(tmp2, tmp1, minimum, maximum);


				// Bounds are merged only after the average, and the point count last, matching the
				// order used for single points.
				syncAggregateBounds(typedAggregate);

				addToDataPointCountNonSync(typedAggregate.getDataPointCount());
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
			directSetIntMinimum(0);
			directSetIntMaximum(0);
			// Calling the getter here means a reset allocates the running average even if no point
			// was ever recorded.
			getRunningAverage().reset();
		}

		private static int fastIntWeightedAverage(int value1, long count1, int value2, long count2)
		{
			// Above these limits the int products could exceed the int range, e.g. 30001 times
			// 2001 is about 60 million per term, so the double path is used instead.
			if (count1 > kMaxCount || count2 > kMaxCount || value1 > kMaxValue || value2 > kMaxValue)
			{
				// potential overflow; fall back to floating-point math
				double result = ((double) value1 * (double) count1 + (double) value2 * (double) count2);
				result /= (((double) count1) + (double) count2);
				// Casting the double back to int truncates toward zero, so an average of 12.9
				// becomes 12.
				return (int) result;
			}
			else
			{
				// Within the limits each product is at most 30000 times 2000, i.e. 60,000,000, and
				// the sum of two stays under the int maximum; values 10 over 3 points and 20 over
				// 1 give (30 + 20) / 4 = 12.
				return (value1 * (int) count1 + value2 * (int) count2) / ((int) count1 + (int) count2);
			}
		}

		public static IMetricDataValue aggregateByTime(IMetricDataValue pvalue1, IMetricDataValue pvalue2)
		{
			IntegerTimeslicedValue value1 = (IntegerTimeslicedValue) pvalue1;
			IntegerTimeslicedValue value2 = (IntegerTimeslicedValue) pvalue2;

			// If either slice has no data the merge yields the absent form, so a missing slice
			// never contributes a zero to the bounds or the average.
			if (value1.dataIsAbsent() || value2.dataIsAbsent())
			{
				return ACombiningGatherer.absentInt(value1, value2);
			}

			long countOfDataPoints = value1.getDataPointCount() + value2.getDataPointCount();

			int minimum = Math.Min(value1.getMinimum(), value2.getMinimum());
			int maximum = Math.Max(value1.getMaximum(), value2.getMaximum());

			// The combined average is weighted by each slice's point count rather than taken as
			// the midpoint of the two averages.
			int average = fastIntWeightedAverage(value1.getValue(), value1.getDataPointCount(), value2.getValue(), value2.getDataPointCount());

			// The merged slice runs from the first slice's start to the second's stop, so the
			// caller must pass them in time order.
			return new IntegerTimeslicedValue(value1.getType(), value1.getStartTimestampInMillis(), value2.getStopTimestampInMillis(), null, countOfDataPoints, false, average, minimum, maximum);
		}
	}
}
