/*
 * Holds one fixed integer for a metric. The constructor builds an IntegerConstantGatherer typed
 * kIntegerConstant, stamps it with the current MasterClock time and the given value, and passes it
 * to the base class. Both getters read the value back from that gatherer.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.clock;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.gatherer;

namespace com.melsabex.introscope.agent.stat
{
	internal sealed class IntegerConstantDataAccumulator :AConstantDataAccumulator, IIntegerConstantDataAccumulator
	{
		public IntegerConstantDataAccumulator(AgentMetric attribute, int constantInteger)
			:base(attribute, new IntegerConstantGatherer(MetricTypes.kIntegerConstant, MasterClock.currentTimeMillis(), constantInteger))
		{
		}

		//
		// Helpers --------------------------------------
		//

		private IntegerConstantGatherer getIntegerConstantGatherer()
		{
			// getGatherer is inherited and returns the gatherer that the constructor passed to the
			// base.
			return (IntegerConstantGatherer) getGatherer();
		}

		// ----------------------------------------------
		//
		// IConstantDataAccumulator Interface Methods -----------------
		//
		// ----------------------------------------------


		public object IConstantDataAccumulator_getValue()
		{
			// The untyped getter wraps the int in an IntegerGlue object. For example, a constant
			// built with 5 comes back as an IntegerGlue holding 5, not as a raw int.
			return new IntegerGlue(IIntegerConstantDataAccumulator_getIntegerValue());
		}


		// ----------------------------------------------
		//
		// IIntegerConstantDataAccumulator Interface Methods (1) -----------------
		//
		// ----------------------------------------------

		public int IIntegerConstantDataAccumulator_getIntegerValue()
		{
			return getIntegerConstantGatherer().getIntValue();
		}

	}
}
