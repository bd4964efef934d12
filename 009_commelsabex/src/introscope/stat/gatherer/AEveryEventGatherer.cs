/*
 * Adapts the base gatherer's harvest and reset hooks for per-event subclasses. Harvest passes
 * straight through to the subclass's array producer. Reset first clears the subclass state, then
 * moves the base start timestamp to the reset time.
 */
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.introscope.stat.timeslice.value;

namespace com.melsabex.introscope.stat.gatherer
{

    public abstract class AEveryEventGatherer : AGatherer
    {

        protected internal abstract ATimeslicedValue[] doHarvestEveryEventArray(long when, BlameStackSnapshot blameStack);

        protected internal abstract void doResetEveryEventGatherer(long when);


        protected internal AEveryEventGatherer(int typeCookie, long startTimestamp) : base(typeCookie, startTimestamp)
        {
        }

        private void resetEveryEventGatherer(long when)
        {
            doResetEveryEventGatherer(when);
            // This runs after the subclass reset, so the subclass's reset code still sees the
            // start timestamp from before this reset.
            resetStartTimestamp(when);
        }

        protected internal override ATimeslicedValue[] doHarvest(long when, BlameStackSnapshot blameStack)
        {
            return harvestEveryEventArray(when, blameStack);
        }

        protected internal override void doReset(long when)
        {
            resetEveryEventGatherer(when);
        }


        /// <summary>
        /// Unlike reset, harvesting adds no step of its own around the subclass call.
        /// </summary>
        private ATimeslicedValue[] harvestEveryEventArray(long when, BlameStackSnapshot blameStack)
        {
            return doHarvestEveryEventArray(when, blameStack);
        }
    }

}
