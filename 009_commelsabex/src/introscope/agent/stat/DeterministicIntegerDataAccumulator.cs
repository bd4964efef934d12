/*
 * Feeds arrays of integer values into a DeterministicIntegerGatherer and reports whether that
 * gatherer still has data left. The constructor builds the gatherer from the metric's attribute
 * type and the current MasterClock time, then hands it to the base class. Both methods read it
 * back through getGatherer.
 */
using com.melsabex.util.clock;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.gatherer;

namespace com.melsabex.introscope.agent.stat
{
	public sealed class DeterministicIntegerDataAccumulator : ADataAccumulator, IDeterministicIntegerDataAccumulator
	{
		// construction ---------------------------------
		//
		public DeterministicIntegerDataAccumulator(AgentMetric attribute)
			: base(attribute, new DeterministicIntegerGatherer(attribute.getAttributeType(), MasterClock.currentTimeMillis()))
		{
		}

		DeterministicIntegerGatherer getDeterministicIntegerGatherer()
		{
			return (DeterministicIntegerGatherer) this.getGatherer();
		}

		public bool IDeterministicDataAccumulator_hasDataRemaining()
		{
			return getDeterministicIntegerGatherer().hasDataRemaining();
		}

		public void IDeterministicIntegerDataAccumulator_addValues(int[] values)
		{
			// The whole array is passed on in one call. How an empty or null array is handled
			// depends on the gatherer.
			getDeterministicIntegerGatherer().addValues(values);
		}
	}
}
