/*
 * Takes and returns arrays of timeslice metric data, and separately computes dead metrics.
 */
using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.agent.connection
{
    public interface IAgentMetricCalculatorService
    {
        AgentMetricData[] processTimeslice(AgentMetricData[] bindings);
        AgentMetric[] computeDeadMetrics();
    }
}
