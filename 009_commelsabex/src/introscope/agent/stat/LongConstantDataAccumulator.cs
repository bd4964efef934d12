/*
 * Holds one fixed long for a metric. The constructor builds a LongConstantGatherer typed
 * kLongConstant, stamps it with the current MasterClock time and the given value, and passes it to
 * the base class. Both getters read from that gatherer.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.clock;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.gatherer;

namespace com.melsabex.introscope.agent.stat
{
	internal sealed class LongConstantDataAccumulator : AConstantDataAccumulator, ILongConstantDataAccumulator
	{

		public LongConstantDataAccumulator(AgentMetric attribute, long constantLong)
			: base(attribute, new LongConstantGatherer(MetricTypes.kLongConstant, MasterClock.currentTimeMillis(), constantLong))
		{
		}

		//
		// Helpers --------------------------------------
		//

		LongConstantGatherer getLongConstantGatherer()
		{
			// Returns the gatherer that the constructor gave to the base class, cast back to its
			// concrete type.
			return (LongConstantGatherer) this.getGatherer();
		}

		// ----------------------------------------------
		//
		// IConstantDataAccumulator Interface Methods -----------------
		//
		// ----------------------------------------------


		public object IConstantDataAccumulator_getValue()
		{
			// The untyped getter wraps the long in a LongGlue object. For example, a constant of
			// 42 comes back as a LongGlue holding 42.
			return new LongGlue(ILongConstantDataAccumulator_getLongValue());
		}


		// ----------------------------------------------
		//
		// ILongConstantDataAccumulator Interface Methods (1) -----------------
		//
		// ----------------------------------------------

		public long ILongConstantDataAccumulator_getLongValue()
		{
			return this.getLongConstantGatherer().getLongValue();
		}

	}
}
