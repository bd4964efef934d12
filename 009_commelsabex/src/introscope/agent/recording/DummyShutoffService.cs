/*
 * Satisfies the metric shutoff interface with a setter that ignores every metric and state.
 */
namespace com.melsabex.introscope.agent.recording
{
	
	using AgentMetric = com.melsabex.introscope.spec.metric.AgentMetric;
	
	public class DummyShutoffService : IMetricShutoffService
	{
		public virtual void  setMetricShutoffState(AgentMetric metric, bool isShutoff)
		{
		}
	}
}
