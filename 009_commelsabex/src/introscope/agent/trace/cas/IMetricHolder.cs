/*
 * Extends the shared metric holder so that callers can iterate over its stored metrics.
 */
using AgentMetric = com.melsabex.introscope.spec.metric.AgentMetric;
using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;

namespace com.melsabex.introscope.agent.trace.cas
{
    public interface IMetricHolder : ISharedMetricHolder
	{
		IteratorGlue getMetrics();
	}
}
