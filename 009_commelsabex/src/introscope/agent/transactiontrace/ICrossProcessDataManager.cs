namespace com.melsabex.introscope.agent.transactiontrace
{
    /// <summary>
	/// A manager for cross process data helpers
	/// </summary>
	public interface ICrossProcessDataManager
	{
        /// <summary>
        /// Adds a platform helper so it can manage cross-process data.
        /// </summary>
        void register(IPlatformCrossProcessDataHelper helper);
	
		/// <summary>
		/// Removes a helper that was registered earlier.
		/// </summary>
		void unregister(IPlatformCrossProcessDataHelper helper);
	}
}
