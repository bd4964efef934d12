/*
 * Count gatherer that keeps a running value and a count in one DoubleIntInLong pair, plus minimum
 * and maximum in another. increase and decrease adjust the value, feed the result to the extremes
 * and record the start time. merge adds another wrapper's value and count into this one, and both
 * bookmarks and clones copy the two pairs.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace.cas;
using System;

namespace com.melsabex.introscope.agent.trace.hc2
{

	public class AtomicCountMetricGathererWrapper : BaseMetricGathererWrapper, ICASSharedElement
	{
		/// <summary>
		/// First half is the value (getValue) and second half is the count (getCount).
		/// </summary>
		private DoubleIntInLong valueAndCount;
		/// <summary>
		/// First half is the minimum and second half is the maximum.
		/// </summary>
		private DoubleIntInLong minAndMax;

		protected internal AtomicCountMetricGathererWrapper(bool shouldBeConsumedOnRead) : base(shouldBeConsumedOnRead)
		{
			valueAndCount = new DoubleIntInLong();
			minAndMax = new DoubleIntInLong();
		}

		/// <summary>
		/// for cloning purposes
		/// </summary>
		public AtomicCountMetricGathererWrapper(bool b, DoubleIntInLong valueAndCount2, DoubleIntInLong minAndMax2) : base(b)
		{
			valueAndCount = new DoubleIntInLong(valueAndCount2);
			minAndMax = new DoubleIntInLong(minAndMax2);
		}


		public virtual ISharedElement getThreadSafeBookmark()
		{
			// Snapshot built from copies of both pairs, so later changes to this wrapper do not
			// show in it.
			return new AtomicCountMetricGathererWrapper(shouldBeConsumendOnRead(), this.valueAndCount, this.minAndMax);
		}

		public virtual void merge(IGathererElement other)
		{
			if (other is AtomicCountMetricGathererWrapper)
			{
				// The other wrapper's pair is copied and read from the copy.
				DoubleIntInLong otherResult = new DoubleIntInLong(((AtomicCountMetricGathererWrapper) other).valueAndCount);
				int otherSecond = otherResult.getSecond();
				// An empty source has count 0 and leaves this wrapper untouched.
				if (otherSecond == 0)
				{
					// do not mess the atomic if nothing to merge
					return;
				}
				int otherFirst = otherResult.getFirst();

				// Example: this holds value 3 with count 2 and the other holds value 4 with count
				// 1, so the pair becomes value 7 with count 3.
				int c = valueAndCount.getSecond() + otherSecond;
				int sum = valueAndCount.getFirst() + otherFirst;
				valueAndCount.set_Renamed(sum, c);
				long otherMin = other.getMinimum();
				long otherMax = other.getMaximum();
				updateMinMax(otherMin, otherMax, sum);
			}
			else
			{
				throw new System.SystemException("Cannot merge atomic with " + other.GetType());
			}
		}

		private void updateMinMax(long otherMin, long otherMax, long mergedValue)
        {
			// Example: merged value 7 against other minimum 2 and maximum 5 gives local_min 2 and
			// local_max 7; each is passed to setMinMax separately.
			long local_min = (mergedValue < otherMin) ? mergedValue : otherMin;
			long local_max = (mergedValue > otherMax) ? mergedValue : otherMax;
			minAndMax.setMinMax((int)local_min);
			minAndMax.setMinMax((int)local_max);
        }

        public virtual void combineValue(long value_Renamed)
		{
			// The long is cast to int, so values outside the int range keep only their low 32
			// bits.
			int newResult = valueAndCount.add((int) value_Renamed);
			minAndMax.setMinMax(newResult);
		}

		public virtual void decrease(long startTime)
		{
			int newResult = valueAndCount.decrease();
			minAndMax.setMinMax(newResult);
			combineTime(startTime);
		}

		public virtual long getCount()
		{
			return valueAndCount.getSecond();
		}

		public virtual IGathererElement getInstance()
		{
			return new AtomicCountMetricGathererWrapper(shouldBeConsumendOnRead());
		}

		public virtual long getMaximum()
		{
			return minAndMax.getSecond();
		}

		public virtual long getMinimum()
		{
			return minAndMax.getFirst();
		}

		public virtual long getValue()
		{
			return valueAndCount.getFirst();
		}

		public virtual void increase(long startTime)
		{
			int newResult = valueAndCount.increase();
			minAndMax.setMinMax(newResult);
			combineTime(startTime);
		}

		public virtual void reset()
		{
			valueAndCount.reset();
			minAndMax.reset();
		}

		public virtual ICASSharedElement getCASInstance()
		{
			return (ICASSharedElement) getInstance();
		}

		public virtual ISharedElement getSharedElementInstance()
		{
			return (ISharedElement) getInstance();
		}

		public virtual void resetMinMax()
		{
			minAndMax.reset();
		}

		/// <summary>
		/// Ignored; the value changes only through add, increase, decrease, merge and reset.
		/// </summary>
		public virtual void setValue(long value_Renamed)
		{
		}

		/// <summary>
		/// endTime is ignored; only startTime reaches combineTime.
		/// </summary>
		public virtual void increase(long endTime, long startTime)
		{
			increase(startTime);
		}

		public virtual void decrease(long endTime, long startTime)
		{
			decrease(startTime);
		}
	}
}
