/*
 * Declares a gatherer that accepts metric values and hands them out as ATimeslicedValue arrays for
 * a given timestamp. Harvesting comes in plain forms and forms paired with a reset, and each can
 * optionally take a blame stack snapshot. The NonSync methods accept or return single
 * IMetricDataValue items. Other members cover reinitializing, checking for new data over a number
 * of timeslices, and reading the start timestamp.
 */
using com.melsabex.introscope.stat.blame;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.introscope.spec.server.beans.metricdata;

namespace com.melsabex.introscope.stat.gatherer
{
    public interface IGatherer
    {
        ATimeslicedValue[] IGatherer_harvestAndReset(long when);

        ATimeslicedValue[] IGatherer_harvestAndReset(long when, BlameStackSnapshot blameStack);

        ATimeslicedValue[] IGatherer_harvest(long when);

        ATimeslicedValue[] IGatherer_harvest(long when, BlameStackSnapshot blameStack);

        void IGatherer_reset(long when);

        void IGatherer_acceptAggregateTimeslicedValue(ATimeslicedValue newAggregate);

        void IGatherer_reinitialize();

        int IGatherer_getESETypeCookie();

        bool IGatherer_canCombineData();

        void forceToExist(BlameStackSnapshot blameStack);

        void acceptValueNonSync(IMetricDataValue value_Renamed);

        IMetricDataValue harvestAndReinitializeNonSync(long harvestTimeMS);

        IMetricDataValue harvestAndAbandonNonSync(long harvestTimeMS);

        bool IGatherer_hasNewData(int timeslices);

        long IGatherer_getStartTimestamp();
    }
}
