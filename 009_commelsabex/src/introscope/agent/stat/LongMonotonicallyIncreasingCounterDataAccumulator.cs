/*
 * Forwards long counter operations (set, increment, add and read) to a
 * LongMonotonicallyIncreasingCounterGatherer that the base class's getUnderlyingGatherer picks for
 * each blame stack. Each overload without a blame stack calls its twin with
 * kEmptyBlameStackSnapshot. This class stores no value; any rule on the direction of change is the
 * gatherer's.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.stat
{
	internal sealed class LongMonotonicallyIncreasingCounterDataAccumulator : AChangingDataAccumulator, ILongMonotonicallyIncreasingCounterDataAccumulator
	{
		// construction ---------------------------------
		//
		public LongMonotonicallyIncreasingCounterDataAccumulator(AgentMetric metric)
			: base(metric)
		{
			Assertion.melsabexAssert(false);
		}

		/// <summary>
		/// The lookup is repeated on every call, not cached. The cast throws InvalidCastException
		/// if the base supplies another gatherer type.
		/// </summary>
		LongMonotonicallyIncreasingCounterGatherer getLongMonotonicallyIncreasingCounterGatherer(BlameStackSnapshot blameStack)
		{
			return (LongMonotonicallyIncreasingCounterGatherer) this.getUnderlyingGatherer(blameStack);
		}

		public void ILongCounterDataAccumulator_setValue(long value)
		{
			ILongCounterDataAccumulator_setValue(value, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void ILongMonotonicallyIncreasingCounterDataAccumulator_increment()
		{
			ILongMonotonicallyIncreasingCounterDataAccumulator_increment(BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void ILongMonotonicallyIncreasingCounterDataAccumulator_add(int delta)
		{
			ILongMonotonicallyIncreasingCounterDataAccumulator_add(delta, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public long ILongCounterDataAccumulator_getLongValue()
		{
			// Returns the value of the gatherer resolved for the empty snapshot only.
			return ILongCounterDataAccumulator_getLongValue(BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}


		public void ILongCounterDataAccumulator_setValue(long value, BlameStackSnapshot blameStack)
		{
			this.getLongMonotonicallyIncreasingCounterGatherer(blameStack).setValue(value);
		}

		public void ILongMonotonicallyIncreasingCounterDataAccumulator_increment(BlameStackSnapshot blameStack)
		{
			this.getLongMonotonicallyIncreasingCounterGatherer(blameStack).increment();
		}

		public void ILongMonotonicallyIncreasingCounterDataAccumulator_add(int delta, BlameStackSnapshot blameStack)
		{
			this.getLongMonotonicallyIncreasingCounterGatherer(blameStack).add(delta);
		}

		public long ILongCounterDataAccumulator_getLongValue(BlameStackSnapshot blameStack)
		{
			// Reads through the same per-blame-stack lookup as the writes. A value set under a
			// given blame stack is read back by passing that stack.
			return this.getLongMonotonicallyIncreasingCounterGatherer(blameStack).getLongValue();
		}
	}
}
