/*
 * Forwards long counter operations (set, increment, decrement, add, subtract and read) to a
 * LongFluctuatingCounterGatherer that the base class's getUnderlyingGatherer picks for each blame
 * stack. Each overload without a blame stack calls its twin with kEmptyBlameStackSnapshot, and
 * only the blame-stack versions reach a gatherer. The class holds no value of its own; the count
 * lives in the gatherer returned by each lookup.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.stat
{
	internal sealed class LongFluctuatingCounterDataAccumulator : AChangingDataAccumulator, ILongFluctuatingCounterDataAccumulator
	{
		// ----------------------------------------------
		//
		// Construction ---------------------------------
		//
		// ----------------------------------------------

		public LongFluctuatingCounterDataAccumulator(AgentMetric metric)
			: base(metric)
		{
			Assertion.melsabexAssert(false);
		}

		/// <summary>
		/// Every operation repeats this lookup instead of keeping a gatherer. The cast throws
		/// InvalidCastException if the base returns a different type.
		/// </summary>
		LongFluctuatingCounterGatherer getLongFluctuatingCounterGatherer(BlameStackSnapshot blameStack)
		{
			return (LongFluctuatingCounterGatherer) this.getUnderlyingGatherer(blameStack);
		}


		// ----------------------------------------------
		//
		// ILongCounterDataAccumulator Interface Methods -----------------
		//
		// ----------------------------------------------


		public void ILongCounterDataAccumulator_setValue(long value)
		{
			ILongCounterDataAccumulator_setValue(value, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void ILongCounterDataAccumulator_setValue(long value, BlameStackSnapshot blameStack)
		{
			// setValue and the counting calls go to the same gatherer. For example, setValue(100)
			// then add(5) under one blame stack reaches a single lookup result in that order.
			this.getLongFluctuatingCounterGatherer(blameStack).setValue(value);
		}

		public void ILongFluctuatingCounterDataAccumulator_increment()
		{
			ILongFluctuatingCounterDataAccumulator_increment(BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void ILongFluctuatingCounterDataAccumulator_decrement()
		{
			ILongFluctuatingCounterDataAccumulator_decrement(BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void ILongFluctuatingCounterDataAccumulator_add(long delta)
		{
			ILongFluctuatingCounterDataAccumulator_add(delta, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void ILongFluctuatingCounterDataAccumulator_subtract(long delta)
		{
			ILongFluctuatingCounterDataAccumulator_subtract(delta, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public long ILongCounterDataAccumulator_getLongValue()
		{
			// Reads only the gatherer resolved for the empty snapshot. It is not a total across
			// gatherers for other blame stacks.
			return ILongCounterDataAccumulator_getLongValue(BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}




		public void ILongFluctuatingCounterDataAccumulator_increment(BlameStackSnapshot blameStack)
		{
			this.getLongFluctuatingCounterGatherer(blameStack).increment();
		}

		public void ILongFluctuatingCounterDataAccumulator_decrement(BlameStackSnapshot blameStack)
		{
			this.getLongFluctuatingCounterGatherer(blameStack).decrement();
		}

		public void ILongFluctuatingCounterDataAccumulator_add(long delta, BlameStackSnapshot blameStack)
		{
			this.getLongFluctuatingCounterGatherer(blameStack).add(delta);
		}

		public void ILongFluctuatingCounterDataAccumulator_subtract(long delta, BlameStackSnapshot blameStack)
		{
			// The delta is passed through without any sign or range check.
			this.getLongFluctuatingCounterGatherer(blameStack).subtract(delta);
		}

		public long ILongCounterDataAccumulator_getLongValue(BlameStackSnapshot blameStack)
		{
			// Uses the same lookup as the writes. To read back a value written with a given blame
			// stack, pass that same blame stack.
			return this.getLongFluctuatingCounterGatherer(blameStack).getLongValue();
		}

	}
}
