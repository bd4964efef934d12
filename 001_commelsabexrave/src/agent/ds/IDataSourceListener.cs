namespace com.melsabex.rave.agent.ds
{
	
	using IRaveContentCache = com.melsabex.rave.agent.cache.IRaveContentCache;
	using IDataSourceTask = com.melsabex.rave.agent.ds.task.IDataSourceTask;
	using Schedule = com.melsabex.rave.agent.task.Schedule;
	using ITaskId = com.melsabex.rave.agent.task.ITaskId;
	using IDataSourceInstance = com.melsabex.rave.spec.IDataSourceInstance;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	
	/// <summary>The DataSourceListener is the agent integration point for going from a data source
	/// to the content cache, event rule engine, and server. The IDataSourceListeners interface
	/// allows data sources to hook into the most common infrastructure automatically.
	/// 
	/// IDataSourceListeners add content information to an in-memory cache and report
	/// significant events.
	/// 
	/// </summary>
	public interface IDataSourceListener
	{
		
		/// <summary>Retrieve the feedback channel for the data source. The feedback channel is intended for reporting errors
		/// that occur during normal operation of the collector.
		/// </summary>
		/// <returns> the feeback channel for this listener
		/// </returns>
		IModuleFeedbackChannel getFeedback();
		
		/// <summary>
		/// The Cache caches the IContent of the the data source for the Agent.
		/// </summary>
		/// <returns>the content cache for this listener
		/// </returns>
		IRaveContentCache getCache();
		
		/// <summary> signal to listener that no more content is available for this scan</summary>
		void  endOfScan();
		
		/// <summary> Gets the data source instance associated with this listener.</summary>
		IDataSourceInstance getDSInstance();
		
		/// <summary>
		/// 
		/// </summary>
		/// <param name="contentChangeEvent">the content change event to be processed
		/// </param>
		void  contentChangeEvent(IAgentContentChangeEvent contentChangeEvent);
		
		/// <summary>
		/// The temporary directory for this DSListener.
		/// </summary>
		/// <returns> the temporary directory for this Listener
		/// </returns>
		string getTmpDir();
		
		/// <summary>
		/// Adds a collection task created by a IPolledDataSource
		/// </summary>
		/// <param name="dataSourceCollection">The collection to add
		/// </param>
		/// <param name="schedule">The schedule of the task
		/// </param>
		/// <param name="taskName">The name of the task
		/// </param>
		/// <returns> the task id of the added task
		/// </returns>
		ITaskId addCollectionTask(IDataSourceTask dataSourceCollection, Schedule schedule, string taskName);
		
		/// <summary>
		/// Request for a restart of the current scan.
		/// 
		/// The request for restart will be fulfilled after the late listener providing a content
		/// has finished feeding content into the cache. The cache will be cleaned out and the monitor
		/// will start scanning from the start.
		/// </summary>
		void  requestScanRestart();
		
		/// <summary>
		/// Waits until all late content is delivered and restarts the current scan.
		/// </summary>
		void  restartScan();
		
		/// <summary> Method restartCollection</summary>
		void  restartCollection();
		
		/// <summary>
		/// Stop execution of the task. The stopped task's run method shall return as soon as possible after receiving
		/// the stop request. The stop method will be called again on next agent restart.
		/// Never call this method directly, the task will automatically stop when the agent gets stopped.
		/// </summary>
		void  stopCollection();

        /// <summary>
        /// Test whether collection has officially stopped for this task. This must only be queried by RaveAgent code,
        /// not task implementations. 
        ///
        /// Collection has not stopped during task initialization. Note that task initialization may remain for an 
        /// arbitrary time over agent restarts.
        ///
        /// Task stopping can be confirmed in task runnable code after a stable running state has been reached, which
        /// is after performing at least one non-error execution of collect().
        /// </summary>
        /// <returns>true iff task is no longer allowed to execute</returns>
        bool collectionStopped();
	}
}
