/*
 * Forwards integer counter operations (set, increment, decrement, add, subtract and read) to an
 * IntegerFluctuatingCounterGatherer that the base class's getUnderlyingGatherer chooses for each
 * blame stack. Each overload without a blame stack calls its twin with kEmptyBlameStackSnapshot,
 * so only the blame-stack versions touch a gatherer. This class keeps no count of its own; the
 * value lives in whatever gatherer the lookup returns.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.stat
{
	internal sealed class IntegerFluctuatingCounterDataAccumulator : AChangingDataAccumulator, IIntegerFluctuatingCounterDataAccumulator
	{
		// ----------------------------------------------
		//
		// Construction ---------------------------------
		//
		// ----------------------------------------------

		public IntegerFluctuatingCounterDataAccumulator(AgentMetric metric)
			: base(metric)
		{
			Assertion.melsabexAssert(false);
		}

		/// <summary>
		/// No gatherer is cached, so every operation repeats this lookup for its blame stack. If
		/// the base returns any type other than IntegerFluctuatingCounterGatherer, the cast throws
		/// InvalidCastException.
		/// </summary>
		IntegerFluctuatingCounterGatherer getIntegerFluctuatingCounterGatherer(BlameStackSnapshot blameStack)
		{
			return (IntegerFluctuatingCounterGatherer) this.getUnderlyingGatherer(blameStack);
		}


		// ----------------------------------------------
		//
		// IIntegerCounterDataAccumulator Interface Methods (2) -----------------
		//
		// ----------------------------------------------


		public void IIntegerCounterDataAccumulator_setValue(int value)
		{
			// setValue goes to the same gatherer as the counting calls. For example, setValue(10),
			// increment() and subtract(3) with no blame stack reach one lookup result in that
			// order.
			IIntegerCounterDataAccumulator_setValue(value, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void IIntegerFluctuatingCounterDataAccumulator_increment()
		{
			IIntegerFluctuatingCounterDataAccumulator_increment(BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void IIntegerFluctuatingCounterDataAccumulator_decrement()
		{
			IIntegerFluctuatingCounterDataAccumulator_decrement(BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void IIntegerFluctuatingCounterDataAccumulator_add(int delta)
		{
			IIntegerFluctuatingCounterDataAccumulator_add(delta, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void IIntegerFluctuatingCounterDataAccumulator_subtract(int delta)
		{
			IIntegerFluctuatingCounterDataAccumulator_subtract(delta, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		/// <summary>
		/// Returns what the gatherer resolved for the empty snapshot reports. It does not sum over
		/// gatherers for other blame stacks.
		/// </summary>
		public int IIntegerFluctuatingCounterDataAccumulator_getIntValue()
		{
			return IIntegerFluctuatingCounterDataAccumulator_getIntValue(BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}




		public void IIntegerCounterDataAccumulator_setValue(int value, BlameStackSnapshot blameStack)
		{
			this.getIntegerFluctuatingCounterGatherer(blameStack).setValue(value);
		}

		public void IIntegerFluctuatingCounterDataAccumulator_increment(BlameStackSnapshot blameStack)
		{
			this.getIntegerFluctuatingCounterGatherer(blameStack).increment();
		}

		public void IIntegerFluctuatingCounterDataAccumulator_decrement(BlameStackSnapshot blameStack)
		{
			this.getIntegerFluctuatingCounterGatherer(blameStack).decrement();
		}

		public void IIntegerFluctuatingCounterDataAccumulator_add(int delta, BlameStackSnapshot blameStack)
		{
			this.getIntegerFluctuatingCounterGatherer(blameStack).add(delta);
		}

		public void IIntegerFluctuatingCounterDataAccumulator_subtract(int delta, BlameStackSnapshot blameStack)
		{
			this.getIntegerFluctuatingCounterGatherer(blameStack).subtract(delta);
		}

		public int IIntegerFluctuatingCounterDataAccumulator_getIntValue(BlameStackSnapshot blameStack)
		{
			// Reads through the same lookup as the writes above. A value written under one blame
			// stack is therefore read back by passing that same blame stack.
			return this.getIntegerFluctuatingCounterGatherer(blameStack).getIntValue();
		}
	}
}
