namespace com.melsabex.rave.agent.ds
{
	using IDataSourceTask = com.melsabex.rave.agent.ds.task.IDataSourceTask;
	
	/// <summary> IPolledDataSource interface</summary>
	public interface IPolledDataSource:IDataSource, IDataSourceTask
	{
		/// <summary>
		/// Request for a restart of the monitor scan. The request for restart will be fulfilled after the late
		/// listener providing a content has finished feeding content into the cache. The cache will be cleaned out and the
		/// monitor will start scanning from the start.
		/// </summary>
		new void  restartScan();
		
		/// <summary>Request the restart of the collection </summary>
		new void  restartCollection();
	}
}
