namespace com.melsabex.introscope.agent.recording
{
    /// <summary>
    /// Removes metric data that falls under metric exclusion rules.
    /// </summary>
    public interface IRemoveMetricDataListener
	{
		/// <summary> Force removal of metric data created from Metric Exclusion Rules.
		/// </summary>
		/// <param name="dataChunk">retrieve remaining data from data chunk
		/// </param>
		/// <param name="filter">MetricExclusionFilter to filter metrics from being stored.
		/// </param>
		/// <param name="timeslices">setting for timeslice durations
		/// </param>
		void removeMetricData(int dataChunk, MetricExclusionFilter filter, int timeslices);
		
		/// <summary> Updates the timestamp for this removal listener.
		/// </summary>
		void setUpdateTimestamp(long timestamp);
	}
}
