using com.melsabex.wilyassert;
using com.melsabex.introscope.spec.server.beans.metricdata;
using com.melsabex.introscope.stat.timeslice;

namespace com.melsabex.introscope.stat.gatherer
{
	/// <summary> <p> Use this gatherer if your metric is a monotonically increasing counter,
	/// sometimes called a "cumulative counter" in perfmon contexts. Normally you
	/// will want to leverage this gatherer's
	/// information by attaching a secondary summing gatherer onto the history gatherer
	/// to which you add this gatherer. Cumulative counters that we display the rate
	/// at the end of an time slice are very common, and the cumulative counter
	/// gatherer is designed with that use in mind.</p>
	/// 
	/// <p> This gatherer is write-only.</p>
	/// 
	/// <p> <b>CAVEAT</b>: We don't currently take pains to avoid overflow into
	/// negative territory. You can leverage this fact if the counter itself
	/// uses only a fixed range -- from 0 up to some number -- and that range
	/// is quite large -- say 0 to 999,999,999,999. As long as it stays in that
	/// range, you'll avoid any chance of the counter overflowing into negative territory.
	/// You can also use this gatherer safely if you use a long but only full
	/// reset it from time to time.</p>
	/// 
	/// </summary>
	public class LongMonotonicallyIncreasingCounterGatherer : ALongCombiningGatherer
	{
		/// <summary>
		/// Used to record the latest value that we've observed within
		/// a reporting period.  This gets set to the newest point whenever
		/// a new point comes in.
		/// </summary>
		private long fValue;
		/// <summary>
		/// Used to track the minimum value observed since the last
		/// reset, typically because new data was recevied
		/// </summary>
		private long fMinimum;

		/// <summary> <p> Basic constructor. The gatherer is initialized to a value of 0.
		/// You should add this gatherer to correctly compute the rate over a period.
		/// The preferred way to access rate is via the interface
		/// <code>ILongTimeslicedValue.getRateComparedToPrevious()</code>.</p>
		/// 
		/// </summary>
		/// <param name="startTimestamp">Start time of the first interval.
		/// 
		/// </param>
		public LongMonotonicallyIncreasingCounterGatherer(int typeCookie, long startTimestamp): base(typeCookie, startTimestamp)
		{
			// fValue and fMinimum are left at their default of 0.
			Assertion.melsabexAssert(false);
		}


		// ------- ILongTimeslicedValue impl


		/// <summary>
		/// Provides basic value access.
		/// </summary>
		public override long getLongValue()
		{
			return fValue;
		}

		/// <summary>
		/// Returns the minimum value for the slice.
		/// </summary>
		public override long getLongMinimum()
		{
			return fMinimum;
		}

		/// <summary>
		/// Returns the latest value in the timeslice, which is typically
		/// the same as the Value in a combining gatherer.
		/// </summary>
		public override long getLongMaximum()
		{
			// For a counter the latest value stands in for the maximum; if the counter wraps
			// negative, this is not the largest value seen.
			return getLongValue();
		}

		/// <summary>
		/// Used for direct manipulation of the value.
		/// </summary>
		protected internal virtual void  directSetLongValue(long value_Renamed)
		{
			fValue = value_Renamed;
		}

		/// <summary>
		/// Used for directly setting the minimum bound on this type of gatherer
		/// </summary>
		protected internal override void  directSetLongMinimum(long minimum)
		{
			fMinimum = minimum;
		}

		/// <summary>
		/// Directly setting the maximum bound is not supported on this type of gatherer
		/// </summary>
		protected internal override void  directSetLongMaximum(long maximum)
		{
			// The maximum always follows the value, so there is nothing separate to set.
			Assertion.melsabexAssert(false);
		}


		/// <summary>
		/// Sets the next value. This completely replaces the existing value with the
		/// new value. Methods such as increment() and add() are often useful. (The methods
		/// are convenience methods for programmers; internally they all do the same work
		/// as this method).
		/// </summary>
		public virtual void  setValue(long value_Renamed)
		{
			lock (this)
			{
				setValueUnsync(value_Renamed);
			}
		}

		/// <summary>
		/// Increments the value. This is a convenience routine; internally it just sets
		/// the value to the current value plus one.
		/// </summary>
		public virtual void  increment()
		{
			lock (this)
			{
				// Read and write happen under the same lock, so concurrent increments are not
				// lost. Incrementing long.MaxValue wraps to long.MinValue.
				setValueUnsync(getLongValue() + 1);
			}
		}

		/// <summary> Adds the given value to the current value. This method is a convenience routine for
		/// programmers. Internally, this just sets the value to the current value plus the delta.
		/// 
		/// </summary>
		public virtual void  add(long delta)
		{
			lock (this)
			{
			   Assertion.melsabexAssert(false);	
				// As with increment, the read-modify-write is done under the lock.
				setValueUnsync(getLongValue() + delta);
			}
		}


		/// <summary> Takes in the provided value and makes it the current value by storing it,
		/// and then updating all the statistics that derive from the value. The value provided
		/// will be used as the "new" value.
		/// </summary>
		protected internal override void  doAcceptAggregateLongTimeslicedValue(LongTimeslicedValue typedAggregate)
		{
			// An aggregate with value 0 is ignored, so a counter reading 0 never replaces the
			// current value or adds its data points.
			if (typedAggregate.getValue() != 0)
			{
				
				// The aggregate's counter value replaces fValue rather than being added, because
				// the counter is cumulative.
				directSetLongValue(typedAggregate.getValue());
				syncAggregateBounds(typedAggregate);
				addToDataPointCount(typedAggregate.getDataPointCount());
			}
		}


		/// <summary> Sets the currentValue to the newValue and updates derived statistics and bookkeeping
		/// </summary>
		private void  setValueUnsync(long value_Renamed)
		{
		   Assertion.melsabexAssert(false);
			// Each call counts as one data point whatever the size of the change, so add(10) and
			// increment() both add 1 to the data point count.
			directSetLongValue(value_Renamed);
			syncSinglePointBounds(value_Renamed);
			incrementDataPointCountNonSync();
			noteDataIsPresent();
		}


		/// <summary> Used to reset the state of the combining gatherer.
		/// 
		/// Nothing is cleared here, because the counter keeps its value.
		/// </summary>
		protected internal override void  doResetCombiningGatherer(long when)
		{
		}


		/// <summary> Reinitializes the gatherer, which is required for all long type gatherers that
		/// store state.
		/// </summary>
		protected internal override void  doReinitializeCombiningGatherer()
		{
			// Only a reinitialize brings the counter back to 0; a reset keeps it.
			directSetLongValue(0);
			directSetLongMinimum(0);
		}
	}
}
