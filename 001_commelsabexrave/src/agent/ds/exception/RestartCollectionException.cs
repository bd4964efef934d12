using System;
namespace com.melsabex.rave.agent.ds.exception
{
	/// <summary> This exception may be thrown by subclasses of AbstractFileMonitorDataSource
	/// during processing of file changed. It signals the datasource to stop
	/// processing that particular data source instance and start over (create
	/// another instance).</summary>
	/// <seealso cref="ADataSourceCollectionException">
	/// LogDataSource
	/// CHANGELOGRemovedFileCondition
	/// FileContentChanged
	/// FileDigestChanged
	/// LogFileOpeningListener
	/// FileMonitorDataSource
	/// </seealso>
	public class RestartCollectionException:ADataSourceCollectionException
	{
		private const long serialVersionUID=1L;
		
		/// <summary>
		/// The reason becomes Message. This type derives from ADataSourceCollectionException,
		/// unlike StopCollectionException, which derives from DataSourceRuntimeException.
		/// </summary>
		public RestartCollectionException(System.String reason):base(reason)
		{
		}
	}
}
