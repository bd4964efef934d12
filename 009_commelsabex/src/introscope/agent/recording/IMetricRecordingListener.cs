using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.agent.recording
{
    /// <summary>For internal use only, but clients could use by implementing and registering. Can be used to be notified of
    /// metric state changes for a given process.
    /// </summary>
    public interface IMetricRecordingListener
    {
		/// <summary> notify the listener the specified metric is shut off</summary>
		void IMetricRecordingListener_metricIsShutOff(AgentMetric metric);

		/// <summary> notify the listener the specified metric is just turned on from shut off mode</summary>
		void IMetricRecordingListener_metricIsTurnedOn(AgentMetric metric);
	}
}
