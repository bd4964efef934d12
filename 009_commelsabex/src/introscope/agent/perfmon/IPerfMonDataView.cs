namespace com.melsabex.introscope.agent.perfmon
{
    /// <summary>
    /// A performance monitor data view; after destroy, update should no longer be called.
    /// </summary>
    interface IPerfMonDataView
	{
		/// <summary> Updates the values of this data view.</summary>
		void update();

		/// <summary> Destroy the dataview.</summary>
		void destroy();

	}
}
