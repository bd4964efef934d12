using Assertion = com.melsabex.wilyassert.Assertion;

using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{
	/// <summary>
	/// <p> LongFluctuatingCounterGatherer implements a counter that
	/// fluctuates.  This counter keeps track of minimum and
	/// maximum but not average.
	/// </p>
	/// </summary>
	public class LongFluctuatingCounterGatherer : ALongCombiningGatherer
	{
		private long fValue;
		private long fMinimum;
		private long fMaximum;

		/// <summary>
		/// Provides constructor, asserting that we don't make any
		/// for double references.
		/// </summary>
		public LongFluctuatingCounterGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
			// Asserts on every construction, so the type is not meant to be created through this
			// path.
			Assertion.melsabexAssert(false);
		}

		// Getters and setters for statistics
		public override long getLongValue()
		{
			return fValue;
		}

		public override long getLongMinimum()
		{
			return fMinimum;
		}

		public override long getLongMaximum()
		{
			return fMaximum;
		}

		protected internal virtual void directSetLongValue(long value)
		{
			fValue = value;
		}

		/// <summary>
		/// Overrides ATrackerStatisticGatherer method, recording minimum.
		/// </summary>
		/// <param name="minimum">  Minimum number of events in last timeslice. </param>
		protected internal override void directSetLongMinimum(long minimum)
		{
			fMinimum = minimum;
		}

		/// <summary>
		/// Overrides ATrackerStatisticGatherer method, recording maximum.
		/// </summary>
		/// <param name="maximum">  Maximum number of events in last timeslice. </param>
		protected internal override void directSetLongMaximum(long maximum)
		{
			fMaximum = maximum;
		}

		// Methods for adding a data point
		/// <summary>
		/// Sets the current value of the fluctuating counter.
		/// </summary>
		/// <param name="value">  The new value of the counter. </param>
		public virtual void setValue(long value)
		{
			lock (this)
			{
				// All mutators funnel through setValueUnsync under the lock, so the value, bounds
				// and point count change together.
				setValueUnsync(value);
			}
		}

		/// <summary>
		/// Increments the current value of the fluctuating counter.
		/// </summary>
		public virtual void increment()
		{
			lock (this)
			{
				setValueUnsync(getLongValue() + 1);
			}
		}

		/// <summary>
		/// Decrements the current value of the fluctuating counter.
		/// </summary>
		public virtual void decrement()
		{
			lock (this)
			{
				setValueUnsync(getLongValue() - 1);
			}
		}

		/// <summary>
		/// Adds 0 or more to the fluctuating counter.
		/// </summary>
		public virtual void add(long delta)
		{
			lock (this)
			{
				setValueUnsync(getLongValue() + delta);
			}
		}

		/// <summary>
		/// Subtracts 0 or more from the fluctuating counter.
		/// </summary>
		public virtual void subtract(long delta)
		{
			lock (this)
			{
				setValueUnsync(getLongValue() - delta);
			}
		}

		// Combine implementation
		protected internal override void doAcceptAggregateLongTimeslicedValue(LongTimeslicedValue typedAggregate)
		{
			directSetLongValue(typedAggregate.getValue());

			syncAggregateBounds(typedAggregate);

			// An aggregate takes its value outright, widens bounds from the aggregate's own
			// minimum and maximum, and adds its point count.
			addToDataPointCount(typedAggregate.getDataPointCount());
		}

		private void setValueUnsync(long value)
		{
			directSetLongValue(value);
			syncSinglePointBounds(value);
			incrementDataPointCountNonSync();
			// Unlike the int variant, this does not also call newDataPointsReceived.
			noteDataIsPresent();
		}

		protected internal override void doResetCombiningGatherer(long when)
		{
			// A slice reset keeps the counter value and restarts both bounds at it.
			resetMinAndMax();
		}

		protected internal override void doReinitializeCombiningGatherer()
		{
			// Reinitialising also zeroes the value first, so the bounds restart at zero.
			directSetLongValue(0L);
			resetMinAndMax();
		}

		private void resetMinAndMax()
		{
			directSetLongMinimum(getLongValue());
			directSetLongMaximum(getLongValue());
		}
	}
}
