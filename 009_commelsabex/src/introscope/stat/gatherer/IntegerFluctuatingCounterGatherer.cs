using Assertion = com.melsabex.wilyassert.Assertion;

using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{
	/// <summary>
	/// <p> IntegerFluctuatingCounterGatherer implements a counter that
	/// fluctuates.  This counter keeps track of minimum and
	/// maximum but not average.
	/// </p>
	/// </summary>
	public class IntegerFluctuatingCounterGatherer : AIntegerCombiningGatherer
	{
		private int fValue;
		private int fMinimum;
		private int fMaximum;

		/// <summary>
		/// Provides constructor, asserting that we don't make any
		/// for double references.
		/// </summary>
		public IntegerFluctuatingCounterGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
			// Only integer fluctuating counter types are meant for this gatherer.
			Assertion.melsabexAssert(TypeInquisitor.isInteger(typeCookie) && TypeInquisitor.isFluctuatingCounter(typeCookie));
		}

		// Getters and setters for statistics
		public override int getIntValue()
		{
			return fValue;
		}

		public override int getIntMinimum()
		{
			return fMinimum;
		}

		public override int getIntMaximum()
		{
			return fMaximum;
		}

		protected internal virtual void directSetIntValue(int value)
		{
			fValue = value;
		}

		/// <summary>
		/// Overrides ATrackerStatisticGatherer method, recording minimum.
		/// </summary>
		/// <param name="minimum">  Minimum number of events in last timeslice. </param>
		protected internal override void directSetIntMinimum(int minimum)
		{
			fMinimum = minimum;
		}

		/// <summary>
		/// Overrides ATrackerStatisticGatherer method, recording maximum.
		/// </summary>
		/// <param name="maximum">  Maximum number of events in last timeslice. </param>
		protected internal override void directSetIntMaximum(int maximum)
		{
			fMaximum = maximum;
		}

		// Methods for adding a data point
		/// <summary>
		/// Sets the current value of the fluctuating counter.
		/// </summary>
		/// <param name="value">  The new value of the counter. </param>
		public virtual void setValue(int value)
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
				// No overflow check: incrementing int.MaxValue wraps to int.MinValue and the
				// bounds then follow the wrapped value.
				setValueUnsync(getIntValue() + 1);
			}
		}

		/// <summary>
		/// Decrements the current value of the fluctuating counter.
		/// </summary>
		public virtual void decrement()
		{
			lock (this)
			{
				setValueUnsync(getIntValue() - 1);
			}
		}

		/// <summary>
		/// Adds 0 or more to the fluctuating counter.
		/// </summary>
		public virtual void add(int delta)
		{
			lock (this)
			{
				setValueUnsync(getIntValue() + delta);
			}
		}

		/// <summary>
		/// Subtracts 0 or more from the fluctuating counter.
		/// </summary>
		public virtual void subtract(int delta)
		{
			lock (this)
			{
				setValueUnsync(getIntValue() - delta);
			}
		}

		// Combine implementation
		protected internal override void doAcceptAggregateIntegerTimeslicedValue(IntegerTimeslicedValue typedAggregate)
		{
			directSetIntValue(typedAggregate.getValue());
			syncAggregateBounds(typedAggregate);
			// Unlike single updates, an aggregate takes its value outright, widens bounds from the
			// aggregate's own minimum and maximum, and adds its point count.
			addToDataPointCount(typedAggregate.getDataPointCount());
		}

		private void setValueUnsync(int value)
		{
			directSetIntValue(value);
			// Bounds are updated from the value just stored, so each new reading can widen the
			// slice's minimum or maximum.
			syncSinglePointBounds(value);
			incrementDataPointCountNonSync();
			noteDataIsPresent();
			// Each set both counts a point and signals new data, so even setting the same value
			// again shows as activity.
			newDataPointsReceived();
		}

		protected internal override void doResetCombiningGatherer(long when)
		{
			// A slice reset keeps the counter value and restarts both bounds at it, so the next
			// slice's range begins at the current level.
			resetMinAndMax();
		}

		protected internal override void doReinitializeCombiningGatherer()
		{
			// Reinitialising also zeroes the value first, so the bounds restart at zero.
			directSetIntValue(0);
			resetMinAndMax();
		}

		private void resetMinAndMax()
		{
			directSetIntMinimum(getIntValue());
			directSetIntMaximum(getIntValue());
		}
	}
}
