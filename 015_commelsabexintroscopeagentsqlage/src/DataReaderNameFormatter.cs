/*
 * Fills the {database}, {commandtype} and {sql} tokens of a metric name from the record that
 * DataReaderToSQLMappingTracer stored for the reader being traced. A reader without such a record
 * makes the whole name null, so no metric is named for it. A record field that is null is replaced
 * by fixed text instead ("Unknown Database", "Unknown" or "null").
 */
using System;
using System.Data;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.sqlagent
{
    public sealed class DataReaderNameFormatter : INameFormatter
    {
        /**
        * Special placeholder tokens.
        *
        */
        public const String kDatabasePlaceHolder = "{database}";
        public const String kCommandTypePlaceHolder = "{commandtype}";
        public const String kNormalizedSQLPlaceHolder = "{sql}";

        private readonly IAgent fAgent;
        private readonly SQLAgentConfiguration fConfiguration;

        public DataReaderNameFormatter(IAgent agent)
        {
            fAgent = agent;
            fConfiguration = SQLAgentConfiguration.getInstance(agent);
        }

        /// <summary>
        /// Each token is looked up only when it occurs, and each lookup fetches the reader's record
        /// again. Example: "SQL|{database}|{sql}" for a mapped reader gets the stored database name
        /// and SQL. The command type is never fetched because its token does not occur.
        /// </summary>
        public String INameFormatter_format(String name, InvocationData data)
        {
            if (name != null)
            {
                // The mapping check comes before any token test, so even a name with no tokens
                // becomes null for an unmapped reader. A null name is returned as null without any
                // check.
                if (!hasMapping(data))
                {
                    return null;
                }
                if (name.IndexOf(kDatabasePlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kDatabasePlaceHolder, getDatabaseName(data));
                }

                if (name.IndexOf(kCommandTypePlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kCommandTypePlaceHolder, getCommandType(data));
                }

                if (name.IndexOf(kNormalizedSQLPlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kNormalizedSQLPlaceHolder, getNormalizedSQL(data));
                }
            }
            return name;
        }

        private bool hasMapping(InvocationData data)
        {
            IDataReader reader = (IDataReader) data.getInvocationObject();
            return DataReaderToSQLMappingTracer.hasReader(reader);
        }

        private String getDatabaseName(InvocationData data)
        {
            IDataReader reader = (IDataReader) data.getInvocationObject();
            String databaseName = DataReaderToSQLMappingTracer.getDatabaseName(reader);
            return databaseName ?? "Unknown Database";
        }

        private String getCommandType(InvocationData data)
        {
            IDataReader reader = (IDataReader) data.getInvocationObject();
            String commandType = DataReaderToSQLMappingTracer.getCommandType(reader);
            return commandType ?? "Unknown";
        }

        private String getNormalizedSQL(InvocationData data)
        {
            IDataReader reader = (IDataReader) data.getInvocationObject();
            String sql = DataReaderToSQLMappingTracer.getSQL(reader);
            return sql ?? "null";
        }
    }
}
