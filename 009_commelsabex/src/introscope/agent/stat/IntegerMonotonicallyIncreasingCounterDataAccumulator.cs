/*
 * Forwards integer counter operations (set, increment and add) to an
 * IntegerMonotonicallyIncreasingCounterGatherer that the base class's getUnderlyingGatherer picks
 * for each blame stack. Each overload without a blame stack calls its blame-stack twin with
 * kEmptyBlameStackSnapshot. The class keeps no state and has no read method; any rules on the
 * direction of change belong to the gatherer.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.gatherer;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.stat
{
	internal sealed class IntegerMonotonicallyIncreasingCounterDataAccumulator : AChangingDataAccumulator, IIntegerMonotonicallyIncreasingCounterDataAccumulator
	{
		// ----------------------------------------------
		//
		// Construction ---------------------------------
		//
		// ----------------------------------------------

		public IntegerMonotonicallyIncreasingCounterDataAccumulator(AgentMetric metric)
			: base(metric)
		{
			Assertion.melsabexAssert(false);
		}

		/// <summary>
		/// The lookup is repeated on every call, not cached. A gatherer of any other type makes
		/// this cast throw InvalidCastException.
		/// </summary>
		IntegerMonotonicallyIncreasingCounterGatherer getIntegerMonotonicallyIncreasingCounterGatherer(BlameStackSnapshot blameStack)
		{
			return (IntegerMonotonicallyIncreasingCounterGatherer) this.getUnderlyingGatherer(blameStack);
		}


		// ----------------------------------------------
		//
		// IIntegerCounterDataAccumulator Interface Methods (2) -----------------
		//
		// ----------------------------------------------


		public void IIntegerCounterDataAccumulator_setValue(int value)
		{
			// Calls without context land under the empty blame stack snapshot, the same as passing
			// kEmptyBlameStackSnapshot explicitly.
			IIntegerCounterDataAccumulator_setValue(value, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void IIntegerMonotonicallyIncreasingCounterDataAccumulator_increment()
		{
			IIntegerMonotonicallyIncreasingCounterDataAccumulator_increment(BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}

		public void IIntegerMonotonicallyIncreasingCounterDataAccumulator_add(int delta)
		{
			IIntegerMonotonicallyIncreasingCounterDataAccumulator_add(delta, BlameStackSnapshot.kEmptyBlameStackSnapshot);
		}



		public void IIntegerCounterDataAccumulator_setValue(int value, BlameStackSnapshot blameStack)
		{
			this.getIntegerMonotonicallyIncreasingCounterGatherer(blameStack).setValue(value);
		}

		public void IIntegerMonotonicallyIncreasingCounterDataAccumulator_increment(BlameStackSnapshot blameStack)
		{
			this.getIntegerMonotonicallyIncreasingCounterGatherer(blameStack).increment();
		}

		public void IIntegerMonotonicallyIncreasingCounterDataAccumulator_add(int delta, BlameStackSnapshot blameStack)
		{
			// The delta goes to the gatherer unchanged; this class does not check its sign or
			// range.
			this.getIntegerMonotonicallyIncreasingCounterGatherer(blameStack).add(delta);
		}
	}
}
