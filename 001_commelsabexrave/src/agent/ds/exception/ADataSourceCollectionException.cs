using System;
namespace com.melsabex.rave.agent.ds.exception
{
	/// <summary>Common parent of exceptions that happen as part of data source collection.
	/// 
	/// This class is part of the Agent LiveBench API as of version 6.0</summary>
	/// <seealso cref="DataSourceRuntimeException">
	/// StopCollectionException
	/// RestartCollectionException
	/// RestartScanException
	/// LogDataSource
	/// LogFileOpeningListener
	/// FileMonitorDataSource
	/// </seealso>
	public abstract class ADataSourceCollectionException:com.melsabex.rave.spec.ARaveException
	{
		/// <summary> Constructs a new exception.</summary>
		public ADataSourceCollectionException():base()
		{
		}
		/// <summary> Constructs a new exception with the specified detail message.</summary>
		public ADataSourceCollectionException(System.String message):base(message)
		{
		}
	}
}
