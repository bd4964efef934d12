using System;
using com.melsabex.rave.spec;
namespace com.melsabex.rave.agent.ds.exception
{
	
	/// <summary>Common parent of exceptions that happen as part of data source collection.
	/// 
	/// This class is part of the Agent LiveBench API as of version 6.0</summary>
	/// <seealso cref="ADataSourceCollectionException">
	/// StopCollectionException
	/// RestartCollectionException
	/// RestartScanException
	/// </seealso>
	public class DataSourceRuntimeException:ARaveRuntimeException
	{
		private const long serialVersionUID=1L;
		
		/// <summary>
		/// StopCollectionException derives from this type, not from ADataSourceCollectionException
		/// like the two restart exceptions.
		/// </summary>
		public DataSourceRuntimeException(System.String message):base(message)
		{
		}
	}
}
