/*
 * Declares a single call that returns an array of harvested agent metric data.
 */
using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.agent
{
    public interface IHarvester
    {
        AgentMetricData[] harvest();
    }
}
