using System;

namespace com.melsabex.introscope.agent.sqlagent
{
	
	/// <summary> A non-instantiable class that is a repository for metrics related constants</summary>
	public sealed class KSQLMetricNameConstants
	{
		
		/// <summary> A root string for JDBC</summary>
		public const System.String kJDBCRootString = "JDBC";
		
		/// <summary> Common module string for SQL</summary>
		public static readonly System.String kSQLModuleString;
		
		/// <summary> Query type string</summary>
		public const System.String kQueryTypeString = "Query";
		
		/// <summary> Update type string</summary>
		public const System.String kUpdateTypeString = "Update";
		
		/// <summary> General type string</summary>
		public const System.String kGeneralTypeString = "General";
		
		/// <summary> Batch type string</summary>
		public const System.String kBatchTypeString = "Batch";
		
		/// <summary> Dynamic SQL type string</summary>
		public const System.String kDynamicSQLString = "Dynamic";
		
		/// <summary> Prepared SQL type string</summary>
		public const System.String kPreparedSQLString = "Prepared";
		
		/// <summary> Callable SQL type string</summary>
		public const System.String kCallableSQLString = "Stored Procedures";
		
		/// <summary> Rollback root string</summary>
		public static readonly System.String kRollbackRootString;
		
		/// <summary> Rollback leaf count metric appended to rollback root</summary>
		public const System.String kRollbackCountString = "Rollback Count";
		
		/// <summary> Rollback count per second metric appended to kRollbackRootString</summary>
		public const System.String kRollbackRateString = "Rollbacks Per Second";
		
		/// <summary> Commit root metric path </summary>
		public static readonly System.String kCommitRootString;
		
		/// <summary> Commit count metric at the leaf</summary>
		public const System.String kCommitCountString = "Commit Count";
		
		/// <summary> Commit count per second appended to the commit root metric path </summary>
		public const System.String kCommitRateString = "Commits Per Second";

		/// <summary> Connection count, appended to the query type metric path</summary>
		public const System.String kConnectionCountString = "Connection Count";

		/// <summary> Average Result Processing Time</summary>
		public const System.String kResultProcessingTimeString = "Average Result Processing Time (ms)";

		/// <summary> General Rate</summary>
		public const System.String kGeneralRateString = "Statements Per Second";

		/// <summary> Average General Time</summary>
		public const System.String kGeneralAverageString = "Average Statement Time (ms)";

		/// <summary> Batch Rate</summary>
		public const System.String kBatchRateString = "Statement Batches Per Second";

		/// <summary> Average Batch Time</summary>
		public const System.String kBatchAverageString = "Average Statement Batch Time (ms)";

		/// <summary> To act as an aggregate of all the dynamic batched statements
		/// since dynamic batched statments times are aggregated. We will also need to
		/// lump up all SQL statements within the batch into one metric (since we don't governor
		/// on metric path length)
		/// </summary>
		public const System.String kFakeSQLToActAsAggregateDynamicBatchMetricName = "All Dynamic Batched Statements";
		
		/// <summary> Null sentinal string</summary>
		public const System.String kNullSQLSentinalString = "null";
		
		/// <summary> Unknown database name. This is fairly common name that is not always reported for SQL Server</summary>
		public const System.String kUnknownDatabaseString = "Unknown Database";
		
		/// <summary> Unknown Type</summary>
		public const System.String kUnknownCommandTypeString = "Unknown";
		
		/// <summary> Unknown SQL</summary>
		public const System.String kUnknownSQLString = "Unknown SQL";

		/// <summary> Metric to nest any resource metric under if resource metrics are sent to this metric clamp</summary>
		public const System.String kTableAccessSQLString = "Table Access";
		
		/// <summary> Private constructor, as this class is non-instantiable</summary>
		private KSQLMetricNameConstants()
		{
		}
		/// <summary>
		/// These paths are built here instead of being consts because they are concatenated; each
		/// has the form "JDBC|SQL" or "JDBC|Rollbacks".
		/// </summary>
		static KSQLMetricNameConstants()
		{
            // The "|" joins path segments, so the module string sits one level below the JDBC
            // root.
            kSQLModuleString = kJDBCRootString + "|" + "SQL";
            kRollbackRootString = kJDBCRootString + "|" + "Rollbacks";
            kCommitRootString = kJDBCRootString + "|" + "Commits";
		}
	}
}
