using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.agent.enterprise
{
    /// <summary>
    /// Receives one timeslice of metric changes, split into new, updated and dead metrics.
    /// </summary>
    public interface IAgentMetricReporter
	{
		/// <summary> report a timeslice</summary>
		/// <param name="timesliceType">one of each timeslice types defined in {@link com.melsabex.introscope.spec.server.beans.ServerBeanConstants}
		/// </param>
		void reportTimeslice(AgentMetric[] newMetrics, AgentMetricData[] timeslicedBindings, AgentMetric[] deadMetrics, int timesliceType);
	}
}
