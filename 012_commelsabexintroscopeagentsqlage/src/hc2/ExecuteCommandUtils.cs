/*
 * Turns a traced ADO.NET command into the name/value pairs attached to a transaction trace. These
 * are a category label keyed to the normalized SQL, optionally the raw command text, and
 * optionally the parameter values, both one by one and folded into a single uppercase string. All
 * state is static and shared by every caller. The type initializer fills the label table once. The
 * first InitConfig call sets the configuration and feedback channel, and ExecuteCommandTracer's
 * constructor makes that call before GetSQLParameters or the InvocationData overload of getTTKey
 * can read them.
 */
using System;
using System.Collections.Specialized;
using System.Data;

using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.plugin.sql;
using com.melsabex.introscope.agent.trace.hc2;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
    /// <summary>
	/// This class contains some utilities used by the SQLAgent
	/// (mostly ExecuteCommandTracer)
	/// </summary>
	public sealed class ExecuteCommandUtils
    {
        /// <summary>
        /// Maps the command type reported by DatabaseNameFormatter to the label used as a parameter
        /// key; StringDictionary matches keys without regard to case and yields null for unknown
        /// ones.
        /// </summary>
        static private readonly StringDictionary sTTKeyLookup;

        // the real implementation can be found in the server package, but we need
        // to put the constant here so that we don't make the server api depend on newer
        // agent api, but instead support older agent apis.
        public const string kSQLAgentRawSQL = "SQL:";

        /// <summary>
        /// Null until InitConfig runs; every method here that reads settings depends on it.
        /// </summary>
        static private SQLAgentConfiguration fConfiguration;

        static private IModuleFeedbackChannel logger;
        static private bool initialized = false;

        static ExecuteCommandUtils()
        {
            // Optimize TT Key lookup.
            sTTKeyLookup = new StringDictionary();
            sTTKeyLookup.Add("Dynamic", "Dynamic SQL");
            sTTKeyLookup.Add("Prepared", "Prepared SQL");
            sTTKeyLookup.Add("Stored Procedures", "Stored Procedure SQL");
            sTTKeyLookup.Add("Table Access", "Database Table");
        }

        static public void InitConfig(IAgent agent)
        {
            // Only the first agent passed in is kept; later calls, from any agent, change nothing.
            if (!initialized)
            {
                fConfiguration = SQLAgentConfiguration.getInstance(agent);
                logger = agent.IAgent_getModuleFeedback();
                initialized = true;
            }
        }

        static public MapGlue GetSQLParameters(InvocationData data)
        {
            MapGlue sqlParams = new HashMapGlue();

            // Example: a command whose type is "Stored Procedures" gets the key "Stored Procedure
            // SQL", so the map holds that key with the normalized text as its value.
            string sTTKey = getTTKey(data);
            string normalizedSQL = DatabaseNameFormatter.getNormalizedSQL(logger, data, fConfiguration.getNormalizedMaxSQLLength());

            sqlParams.put(sTTKey, normalizedSQL);

            string rawSQL = "";
            // The raw CommandText is stored under "SQL:" only when configured and when a command
            // object was traced, since getRawSQL yields null otherwise.
            if (fConfiguration.shouldIncludeRawSQL())
            {
                rawSQL = getRawSQL(logger, data);
                if (rawSQL != null)
                {
                    sqlParams.put(kSQLAgentRawSQL, rawSQL);
                }
            }

            // Report the params
            if (fConfiguration.shouldIncludeRawSQL())
            {
                // Parameters are reported only when raw SQL reporting is also on.
                if (fConfiguration.shouldIncludeSQLParams())
                {
                    IDbCommand dbCommand = getCommand(logger, data);

                    // got the sql params
                    string sql = normalizedSQL + " PARAMETERS: ";

                    int j = 0;
                    // The cap limits only the separate "SQL Param" entries; every non-null
                    // parameter still goes into the combined string. Example: with a cap of 1 and
                    // parameters @a and @b, the map gets "SQL Param @a" alone, while the combined
                    // string names both.
                    int maxCount = fConfiguration.getSQLParamsCount();
                    foreach (IDataParameter param in dbCommand.Parameters)
                    {
                        if (param != null)
                        {
                            string value = getDBParamValue(param);

                            sql = sql + "[" + param.ParameterName + "=" + value + "]";

                            if (j < maxCount)
                            {
                                sqlParams.put("SQL Param " + param.ParameterName, value);
                                j++;
                            }

                        }

                    }

                    // Example: normalized text "select * from t where id = ?" with @id=5 is stored
                    // as "SELECT * FROM T WHERE ID = ? PARAMETERS: [@ID=5]", since the whole
                    // string, values included, is uppercased.
                    sqlParams.put(sTTKey + " with parameters", sql.ToUpper());

                }
            }
                        
            return sqlParams;
        }

        static private string getTTKey(InvocationData data)
        {
            return getTTKey(DatabaseNameFormatter.getCommand(logger, data));
        }

        static public string getTTKey(IDbCommand command)
        {
            string commandType = DatabaseNameFormatter.getCommandType(logger, command);
            // Unknown command types fall back to the generic "SQL" label.
            string key = sTTKeyLookup[commandType];
            if (key == null)
            {
                key = "SQL";
            }

            return key;
        }

        /// <summary>
        /// Numeric, date and GUID types are reported by value, strings are truncated, and any other
        /// type reports only its DbType name. A null Value is reported as an empty string.
        /// </summary>
        static private string getDBParamValue(IDataParameter cparam)
        {
            if (cparam.DbType == DbType.Boolean
                  || cparam.DbType == DbType.Byte
                  || cparam.DbType == DbType.Currency
                  || cparam.DbType == DbType.Date
                  || cparam.DbType == DbType.DateTime
                  || cparam.DbType == DbType.DateTime2
                  || cparam.DbType == DbType.DateTimeOffset
                  || cparam.DbType == DbType.Decimal
                  || cparam.DbType == DbType.Double
                  || cparam.DbType == DbType.Guid
                  || cparam.DbType == DbType.Int16
                  || cparam.DbType == DbType.Int32
                  || cparam.DbType == DbType.Int64
                  || cparam.DbType == DbType.SByte
                  || cparam.DbType == DbType.Single
                  || cparam.DbType == DbType.Time
                  || cparam.DbType == DbType.UInt16
                  || cparam.DbType == DbType.UInt32
                  || cparam.DbType == DbType.UInt64)
            {
                return Convert.ToString(cparam.Value);
            }
            else
            if (cparam.DbType == DbType.String
               || cparam.DbType == DbType.AnsiString
               || cparam.DbType == DbType.AnsiStringFixedLength
               || cparam.DbType == DbType.StringFixedLength)
            {
                // Example: with a limit of 5, "abcdefg" becomes "abcde..." while "abcd" is
                // returned whole; a null or DBNull value converts to an empty string and is
                // returned as is.
                if (Convert.ToString(cparam.Value).Length < fConfiguration.getSQLParamsValueMaxLimit())
                    return Convert.ToString(cparam.Value);
                else
                    return Convert.ToString(cparam.Value).Substring(0, fConfiguration.getSQLParamsValueMaxLimit()) + "...";
            }
            else
            {
                return cparam.DbType.ToString();
            }
        }

        static private IDbCommand getCommand(IModuleFeedbackChannel feedback, InvocationData data)
        {
            object invocationObject = data.getInvocationObject();
            // Any non-null traced object is cast to IDbCommand, so a non-command object makes the
            // cast throw; a null object is logged at debug level and yields null.
            if (invocationObject != null) return (IDbCommand)invocationObject;

            feedback.debug("[ExecuteCommandTracer] traced object is null");
            return null;
        }

        static private string getRawSQL(IModuleFeedbackChannel feedback, InvocationData data)
        {
            IDbCommand command = getCommand(feedback, data);

            string sql = null;

            if (command != null)
            {
                sql = command.CommandText;
            }

            return sql;
        }
    }
}
