namespace com.melsabex.introscope.agent.trace.cas
{
    /// <summary>
	/// General purpose interface for gathered metric update.
	/// Allows updating multiple metric data in the same way that is 
	/// specific to the type of data (cumulative, counter, etc.)
	/// </summary>
	public interface IUpdater
	{
		/// <summary>
		/// Updates the <tt>repository</tt> accordingly to the type of data and with respect to time.
		/// Useful indirectly for gathering timer based metrics in a non-invasive manner.
		/// </summary>
		/// <param name="repository"></param>
		/// <param name="value">The value</param>
		/// <param name="startTime"></param>
		/// <param name="endTime"></param>
		void update(IGathererElement repository, long value_Renamed, long startTime, long endTime);
		
		/// <summary>
		/// Updates the <tt>repository</tt> accordingly to the type of data.
		/// </summary>
		/// <param name="repository"></param>
		/// <param name="value">The value</param>
		/// <param name="time"></param>
		void update(IGathererElement repository, long value_Renamed, long time);
	}
}
