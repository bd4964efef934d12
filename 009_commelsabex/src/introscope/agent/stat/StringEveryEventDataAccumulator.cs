/*
 * Passes each string event on to a StringEveryEventGatherer. The constructor builds that gatherer
 * from the metric's attribute type and the current MasterClock time and gives it to the base
 * class. There is no blame-stack lookup here; every string goes to that one gatherer.
 */
using com.melsabex.util.clock;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.gatherer;

namespace com.melsabex.introscope.agent.stat
{
	internal sealed class StringEveryEventDataAccumulator : ADataAccumulator, IStringEveryEventDataAccumulator
	{
		// ----------------------------------------------
		//
		// Construction ---------------------------------
		//
		// ----------------------------------------------

		public StringEveryEventDataAccumulator(AgentMetric attribute)
			: base(attribute, new StringEveryEventGatherer(attribute.getAttributeType(), MasterClock.currentTimeMillis()))
		{
		}

		StringEveryEventGatherer getStringEveryEventGatherer()
		{
			return (StringEveryEventGatherer) this.getGatherer();
		}


		// ----------------------------------------------
		//
		// IStringEveryEventDataAccumulator Interface Methods -----------------
		//
		// ----------------------------------------------


		public void IStringEveryEventDataAccumulator_addString(string value)
		{
			// The string is handed over unchanged. Null or empty values are left to the gatherer
			// to handle.
			this.getStringEveryEventGatherer().addString(value);
		}
	}
}
