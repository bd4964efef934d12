/*
 * Stores agent metrics, either one at a time or as an array, each bound to the repository that
 * holds its data.
 */
using AgentMetric = com.melsabex.introscope.spec.metric.AgentMetric;

namespace com.melsabex.introscope.agent.trace.cas
{
    public interface ISharedMetricHolder
	{
		void addMetric(AgentMetric addedMetric, IRepository structure);
		void addMetric(AgentMetric[] addedMetric, IRepository structure);
	}
}
