using com.melsabex.introscope.spec.metric;
using com.melsabex.util.heartbeat;

namespace com.melsabex.introscope.agent.poll
{
    /// <summary>
    /// A poller that also knows which metrics it records, so the scheduler can add or drop it.
    /// </summary>
    public interface IMetricRecordingAwareDataPoller : ITimestampedRunnable
	{

		/// <summary> Gets the metric to be polled.</summary>
		/// <returns> an array of com.melsabex.introscope.AgentMetric  objects to poll, e.g.
		/// new AgentMetric[] { AgentMetric.FREE_MEMORY, AgentMetric.TOTAL_MEMORY };
		/// Return null to remove metric from scheduler.
		/// </returns>
		AgentMetric[] IMetricRecordingAwareDataPoller_getMetrics();
	
		/// <summary> This method is invoked once in the Agent initialization. The implementation can initialization and schedule all its metric.
		/// <p>
		/// 
		/// </summary>
		void IMetricRecordingAwareDataPoller_resetPoller();
	}
}
