/*
 * Periodic harvester: reports its period, harvests at a given time, and resends constant metrics.
 */
namespace com.melsabex.introscope.agent.connection
{
    public interface IAgentHarvester
    {
        int getHarvestPeriodInMillis();
        void harvest(long nowInMillis, int timesliceType, bool harvestTraces);
        void resendConstantMetricsAtNextHarvest();
    }
}
