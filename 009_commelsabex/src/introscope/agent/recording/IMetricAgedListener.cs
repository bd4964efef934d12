using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.agent.recording
{
    /// <summary> A listener that reports inactive metrics that need to be aged off.
	/// <p>
	/// <i>{@link #IMetricAgedListener_metricIsAged} </i>: notify the listener the specified metric is aged off
	/// </summary>
	public interface IMetricAgedListener:IMetricRecordingListener
	{		
		/// <summary> notify the listener the specified metric is aged off</summary>
		void IMetricAgedListener_metricIsAged(AgentMetric metric);
	}
}
