namespace com.melsabex.rave.agent.ds.task
{
	
	using IDataSourceListener = com.melsabex.rave.agent.ds.IDataSourceListener;
	
	/// <summary>A DataSourceTask defines an interface for a data collection task.
	/// 
	/// </summary>
	public interface IDataSourceTask
	{
		/// <summary> Prepare the data source for running</summary>
		void  init(IDataSourceListener listener);
		
		/// <summary>
		/// This is why we are here; collect the data!
		/// </summary>
		void  collect();
		
		/// <summary> Method stop</summary>
		void  stop();
		
		/// <summary>
		/// Request for a restart of the current scan.
		/// 
		/// The request for restart will be fulfilled after the late listener providing a content
		/// has finished feeding content into the cache. The cache will be cleaned out and the monitor
		/// will start scanning from the start.
		/// </summary>
		void  restartScan();
		
		/// <summary> Request the restart of the collection </summary>
		void  restartCollection();
	}
}
