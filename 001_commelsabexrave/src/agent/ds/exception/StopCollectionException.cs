using System;
namespace com.melsabex.rave.agent.ds.exception
{
	/// <summary> This exception may be thrown by subclasses of AbstractFileMonitorDataSource
	/// during processing of file changed. It signals tor the datasource to stop
	/// processing that particular data source instance.
	/// 
	/// This class is part of the Agent LiveBench API as of version 6.0</summary>
	/// <seealso cref="DataSourceRuntimeException">
	/// Harvester
	/// LogDataSource
	/// FileMonitorDataSource
	/// FileContentChanged
	/// FileContentChangedListener
	/// </seealso>
	public class StopCollectionException:DataSourceRuntimeException
	{
		private const long serialVersionUID=1L;
		/// <summary>
		/// DirectoryScanner logs the underlying error first, then throws this with the error
		/// message appended to the reason.
		/// </summary>
		public StopCollectionException(System.String reason):base(reason)
		{
		}
	}
}
