/*
 * Holds one fixed string for a metric. The constructor builds a StringConstantGatherer typed
 * kStringConstant, stamped with the current MasterClock time and the string, and passes it to the
 * base. Both getters read it back from that gatherer.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.clock;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.gatherer;

namespace com.melsabex.introscope.agent.stat
{
	internal sealed class StringConstantDataAccumulator : AConstantDataAccumulator, IStringConstantDataAccumulator
	{
		public StringConstantDataAccumulator(AgentMetric attribute, string constantString)
			: base(attribute, new StringConstantGatherer(MetricTypes.kStringConstant, MasterClock.currentTimeMillis(), constantString))
		{
		}

		//
		// Helpers --------------------------------------
		//

		private StringConstantGatherer getStringConstantGatherer()
		{
			return (StringConstantGatherer) getGatherer();
		}

		// ----------------------------------------------
		//
		// IConstantDataAccumulator Interface Methods -----------------
		//
		// ----------------------------------------------


		public object IConstantDataAccumulator_getValue()
		{
			// Unlike the numeric constants, the string is returned as is, without a glue wrapper.
			return IStringConstantDataAccumulator_getStringValue();
		}

		public string IStringConstantDataAccumulator_getStringValue()
		{
			return getStringConstantGatherer().getStringValue();
		}
	}
}
