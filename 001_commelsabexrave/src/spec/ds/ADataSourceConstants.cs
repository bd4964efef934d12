/*
 * Fixed strings naming kinds of data source. A DataSourceInstance's type string is one part of its
 * equality, its sort key and its hash, together with its name and agent.
 */
using System;
namespace com.melsabex.rave.spec.ds
{
	public abstract class ADataSourceConstants
	{
		
		public const System.String FS_DATA_SOURCE_TYPE = "FSMonitor";
		public const System.String DB_DATA_SOURCE_TYPE = "DBMonitor";
		public const System.String CLASS_MONITOR_DATA_SOURCE_TYPE = "RuntimeClassMonitor";
		public const System.String PROP_DATA_SOURCE_TYPE = "JavaPropertiesMonitor";
		public const System.String EPA_DATA_SOURCE_TYPE = "Change_EPA";
		public const System.String ASSEMBLY_MONITOR_DATA_SOURCE_TYPE = "RuntimeAssemblyMonitor";
	}
}
