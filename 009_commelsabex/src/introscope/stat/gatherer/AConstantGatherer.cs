using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.introscope.stat.timeslice.value;

namespace com.melsabex.introscope.stat.gatherer
{
	/// <summary>
	/// Base of the gatherers of constant metrics: the value stays as set and is harvested again
	/// in every timeslice; a reset only starts the next timeslice.
	/// </summary>
	public abstract class AConstantGatherer : AGatherer
	{
		protected internal AConstantGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
		{
		}

		/// <summary>The constant's value for the timeslice ending at when.</summary>
		protected internal abstract ATimeslicedValue doConstantHarvest(long when, BlameStackSnapshot blameStack);

		protected internal override ATimeslicedValue[] doHarvest(long when, BlameStackSnapshot blameStack)
		{
			return new ATimeslicedValue[] {doConstantHarvest(when, blameStack)};
		}

		protected internal override void doReset(long when)
		{
			resetStartTimestamp(when);
		}

		protected internal override void doReinitialize()
		{
		}
	}
}
