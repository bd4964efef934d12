/*
 * Static helpers shared by both command execution tracers, used to label commands and collect
 * their SQL details. InitConfig must run before GetSQLParameters or getTTKey, because they read
 * the static configuration and logger it sets. Only the first call takes effect, so every later
 * agent reuses the first agent's settings. GetSQLParameters builds a map from the command's label
 * to its normalized SQL. It adds the raw command text and parameter values when the configuration
 * asks for them.
 */
using System;
using System.Collections.Specialized;
using System.Data;

using com.melsabex.introscope.agent.sqlagent;

using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.hc2;

using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
    public sealed class ExecuteCommandUtils
    {
        public const String kSQLAgentRawSQL = "SQL:";
				
        /// <summary>
        /// StringDictionary matches keys without regard to case. A command type not listed here
        /// falls back to "SQL" in getTTKey.
        /// </summary>
        private static readonly StringDictionary sTTKeyLookup;

        private static SQLAgentConfiguration fConfiguration = null;
        private static IModuleFeedbackChannel logger = null;
        private static bool initialized = false;

        static ExecuteCommandUtils()
        {
            sTTKeyLookup = new StringDictionary();
            sTTKeyLookup.Add("Dynamic", "Dynamic SQL");
            sTTKeyLookup.Add("Prepared", "Prepared SQL");
            sTTKeyLookup.Add("Stored Procedures", "Stored Procedure SQL");
            sTTKeyLookup.Add("Table Access", "Database Table");
        }

        public static void InitConfig(IAgent agent)
        {
            if (!initialized)
            {
                fConfiguration = SQLAgentConfiguration.getInstance(agent);
                logger = agent.IAgent_getModuleFeedback();
                initialized = true;
            }
        }


        public static MapGlue GetSQLParameters(InvocationData data)
        {
            MapGlue sqlParamsMap = new HashMapGlue();
            //get the command type and SQL
            
            String ttIDStr = getTTKey(data);	
            
            String sql = DatabaseNameFormatter.getNormalizedSQL(logger, data, fConfiguration.getNormalizedMaxSQLLength());

            sqlParamsMap.put(ttIDStr, sql);
            
            String rawSQL = "";
            //get the raw SQL from the Command object if required
            if(fConfiguration.shouldIncludeRawSQL())
            {
                // A null command text, or a null invocation object, leaves the "SQL:" key out.
                rawSQL = getRawSQL(logger, data);
                if(rawSQL != null)
                {
                    sqlParamsMap.put(kSQLAgentRawSQL,rawSQL);
                }
            }
            
            //for TT Do not add the parameters unless the Rawsql is on
            if(fConfiguration.shouldIncludeRawSQL() && fConfiguration.shouldIncludeSQLParams())
            {
                //Get the command
                IDbCommand cmd = getCommand(logger, data);
                            
                //add the sql parameters
                String sqlWithParams = sql + " PARAMETERS: " ;
                // i counts only the individual parameter entries. Every non-null parameter is
                // appended to sqlWithParams, but only the first limit of them also get their own
                // "SQL Param" key. For example, limit 2 with three parameters gives three
                // bracketed pairs and two keys.
                int i=0;
                //get the default allowed limit
                int limit = fConfiguration.getSQLParamsCount();
                foreach(IDataParameter cparam in cmd.Parameters)
                {
                    String sqlParamValue;
                    if(cparam != null)
                    {
                        sqlParamValue = getDBParamValue(cparam);
                        sqlWithParams = sqlWithParams + "[" + cparam.ParameterName + "=" + sqlParamValue + "]";
                        if(i < limit)
                        {
                            sqlParamsMap.put(("SQL Param " + cparam.ParameterName),sqlParamValue);
                            i++;
                        }
                    }
                }

                // ToUpper applies to the whole string, SQL and values alike. Values keep their
                // case under their own "SQL Param" keys.
                sqlParamsMap.put((ttIDStr + " with parameters"),sqlWithParams.ToUpper());
            }
            
            return sqlParamsMap;
        }


        private static String getTTKey(InvocationData data)
        {
            return getTTKey(DatabaseNameFormatter.getCommand(logger, data));
        }

        public static String getTTKey(IDbCommand command)
        {
            String commandType = DatabaseNameFormatter.getCommandType(logger, command);

            // A type missing from the lookup yields null from the indexer, and so gets the generic
            // "SQL" label.
            String ttKey = sTTKeyLookup[commandType];
            
            if(ttKey == null)
            {
                ttKey = "SQL"; // fall-through
            }
            
            return ttKey;
        }

        /// <summary>
        /// Numeric, date, time and Guid values go through Convert.ToString, and string types are
        /// cut to the configured limit. Any other type reports only its DbType name; for example a
        /// Binary parameter gives "Binary" rather than its bytes.
        /// </summary>
        private static String getDBParamValue(IDataParameter cparam)
        {
            if (  cparam.DbType==DbType.Boolean || cparam.DbType==DbType.Byte || cparam.DbType==DbType.Currency
               || cparam.DbType==DbType.Date || cparam.DbType==DbType.DateTime || cparam.DbType==DbType.DateTime2
               || cparam.DbType==DbType.DateTimeOffset || cparam.DbType==DbType.Decimal || cparam.DbType==DbType.Double
               || cparam.DbType==DbType.Guid
               || cparam.DbType==DbType.Int16 || cparam.DbType==DbType.Int32 || cparam.DbType==DbType.Int64
               || cparam.DbType==DbType.SByte || cparam.DbType==DbType.Single || cparam.DbType==DbType.Time
               || cparam.DbType==DbType.UInt16 || cparam.DbType==DbType.UInt32 || cparam.DbType==DbType.UInt64
               )
            {
                return Convert.ToString(cparam.Value);
            }
            else if (cparam.DbType == DbType.String || cparam.DbType == DbType.AnsiString || cparam.DbType == DbType.AnsiStringFixedLength || cparam.DbType == DbType.StringFixedLength)
            {
                // A string is kept whole only when shorter than the limit. With a limit of 5,
                // "abcd" stays as it is, while "abcde" and "abcdefg" both become "abcde...".
                if (Convert.ToString(cparam.Value).Length < fConfiguration.getSQLParamsValueMaxLimit()) //if less than the default allowed limit send the full string
                {
                    return Convert.ToString(cparam.Value);
                }
                else
                {
                    return Convert.ToString(cparam.Value).Substring(0, fConfiguration.getSQLParamsValueMaxLimit()) + "...";
                }
            }
            else
            {
                // fall-through: objects etc
                return cparam.DbType.ToString();
            }
        }

        /// <summary>
        /// A null invocation object is logged and gives null; any other object is cast to
        /// IDbCommand.
        /// </summary>
        private static IDbCommand getCommand(IModuleFeedbackChannel feedback, InvocationData data)
        {
            Object traceObject = data.getInvocationObject();
            if(traceObject != null)
            {
                return (IDbCommand) traceObject;
            }
            else
            {
                feedback.debug("[" + "ExecuteCommandTracer" + "] traced object is null");
                return null;
            }
        }

        //gets the raw SQL not normalized
        private static String getRawSQL(IModuleFeedbackChannel feedback, InvocationData data)
        {
            IDbCommand command = getCommand(feedback, data);
            String commandText = null;
            
            if(command != null)
            {
                commandText = command.CommandText;
            }
            
            return commandText;
        }
    }
}
