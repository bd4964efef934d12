/*
 * Holds the fixed text pieces used to build SQL agent metric names: type labels, rate and average
 * labels, and names used when a database, command or statement is unknown.
 */
using System;

using com.melsabex.introscope.agent.sqlagent;

namespace com.melsabex.introscope.agent.sqlagent
{
  public sealed class KSQLMetricNameConstants
  {
    /// <summary>
    /// The private constructor keeps the class from being instantiated, since every member is
    /// static.
    /// </summary>
    private KSQLMetricNameConstants()
    {
    }
    public const System.String kJDBCRootString = "JDBC";
    public const System.String kQueryTypeString = "Query";
    public const System.String kUpdateTypeString = "Update";
    public const System.String kGeneralTypeString = "General";
    public const System.String kBatchTypeString = "Batch";
    public const System.String kDynamicSQLString = "Dynamic";
    public const System.String kPreparedSQLString = "Prepared";
    public const System.String kCallableSQLString = "Stored Procedures";
    /// <summary>
    /// These three are static readonly rather than const. Each spells out the JDBC root, a '|' and
    /// a segment as literal text, without referring to kJDBCRootString.
    /// </summary>
    public static readonly System.String kSQLModuleString = "JDBC|SQL";
    public static readonly System.String kRollbackRootString = "JDBC|Rollbacks";
    public const System.String kRollbackCountString = "Rollback Count";
    public const System.String kRollbackRateString = "Rollbacks Per Second";
    public static readonly System.String kCommitRootString = "JDBC|Commits";
    public const System.String kCommitCountString = "Commit Count";
    public const System.String kCommitRateString = "Commits Per Second";
    public const System.String kConnectionCountString = "Connection Count";
    public const System.String kResultProcessingTimeString = "Average Result Processing Time (ms)";
    public const System.String kGeneralRateString = "Statements Per Second";
    public const System.String kGeneralAverageString = "Average Statement Time (ms)";
    public const System.String kBatchRateString = "Statement Batches Per Second";
    public const System.String kBatchAverageString = "Average Statement Batch Time (ms)";
    public const System.String kFakeSQLToActAsAggregateDynamicBatchMetricName = "All Dynamic Batched Statements";
    /// <summary>
    /// The four-letter text null, which is a string value and not a null reference.
    /// </summary>
    public const System.String kNullSQLSentinalString = "null";
    /// <summary>
    /// ConnectionNoticer checks metric names against its own literal copy of this text and counts
    /// no connection whose name contains it, so the two must stay identical.
    /// </summary>
    public const System.String kUnknownDatabaseString = "Unknown Database";
    public const System.String kUnknownCommandTypeString = "Unknown";
    public const System.String kUnknownSQLString = "Unknown SQL";
    public const System.String kTableAccessSQLString = "Table Access";
  }
}
