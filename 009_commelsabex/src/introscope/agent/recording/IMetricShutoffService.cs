using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.agent.recording
{
    /// <summary>
    /// Switches the recording of single metrics on and off.
    /// </summary>
    public interface IMetricShutoffService
    {
		/// <summary> Set the shutoff state of given metric
		/// (only for internal use)
		/// </summary>
		/// <param name="isShutoff">true: set the metric be shut off
		/// </param>
		/// <param name="metric">set the specified metric being monitored or not
		/// </param>
		void setMetricShutoffState(AgentMetric metric, bool isShutoff);
	}
}
