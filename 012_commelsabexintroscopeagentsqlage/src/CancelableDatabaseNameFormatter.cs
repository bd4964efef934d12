/*
 * Builds metric names by replacing the {database}, {commandtype} and {sql} placeholders with
 * values taken from a traced ADO.NET invocation, and exposes the same lookups as static methods
 * for the SQL tracers. The database name comes from the connection's Database property; when that
 * is empty, it is parsed from the connection string and cached per connection, both in a shared
 * map and in a per-thread map. Command type and command text are read from private fields of the
 * command through reflection. The SQL is normalized and kept in an LRU cache created with size
 * 1000, which a configuration listener replaces when normalizer settings change.
 */
using System;
using System.Runtime.CompilerServices;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.parameter;
using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent.sqlagent
{
    public sealed class CancelableDatabaseNameFormatter : INameFormatter
    {

        /// <summary>
        /// INameFormatter_format replaces each of these placeholders only when it appears in the
        /// name.
        /// </summary>
        public const string kDatabasePlaceHolder = "{database}";
        public const string kCommandTypePlaceHolder = "{commandtype}";
        public const string kNormalizedSQLPlaceHolder = "{sql}";

        private readonly IModuleFeedbackChannel fFeedback;
        private readonly SQLAgentConfiguration fConfiguration;

        /// <summary>
        /// Maps trimmed command text to its normalized SQL. All reads and writes here happen under
        /// fCacheLock. The listener swaps in a fresh instance rather than clearing this one;
        /// because the lock is a separate object, the swap does not change which lock guards
        /// access.
        /// </summary>
        private static NonSyncLRUCache fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
        static readonly object fCacheLock = new Object();

        /// <summary>
        /// Static but set by every constructor, so all callers use the localizer of the most
        /// recently constructed formatter. formatConnectionString needs it only in the Oracle-style
        /// branch, so at least one formatter must be constructed before that branch runs.
        /// </summary>
        private static IStringLocalizer fLocalizer;

        /// <summary>
        /// These keys are matched after the whole connection string is lowercased, so they must
        /// stay lowercase. Values for service_name, sid, host and port end at kStopMarker; the data
        /// source value ends at kSemiColonChar.
        /// </summary>
        private const String kServiceName = "service_name";
        private const String kServiceNameAlt1 = "sid";
        private const String kHostName = "host";
        private const String kPort = "port";
        private const String kStopMarker = ")";
        private const String kEqualsChar = "=";
        private const String kDatasource = "data source";
        private const String kSemiColonChar = ";";

        private string fSqlNormalizerName;
        private IAgent fAgent;
        private IConfigurationListener fListener;

        /// <summary>
        /// Shared cache from a connection object to its formatted database name, guarded by locking
        /// the map itself. The per-thread map from sConnectionStringCacheThreadLocal is checked
        /// first, so repeat lookups on the same thread take no lock.
        /// </summary>
        private static readonly WeakIdentityHashMap sConnectionStringCache = new WeakIdentityHashMap();
        public static ThreadLocalGlue sConnectionStringCacheThreadLocal = new AnonymousThreadLocalGlue();

        private static WeakIdentityHashMap getConnectionStringCacheThreadLocal()
        {
            return (WeakIdentityHashMap)sConnectionStringCacheThreadLocal.getValue();
        }

        /// <summary>
        /// The agent properties the listener last saw. onChange compares the next set of properties
        /// against this one and then replaces it.
        /// </summary>
        private IndexedProperties fProps;

        /// <summary>
        /// Each instance registers its own listener with the agent, and that listener keeps a
        /// reference back to the instance.
        /// </summary>
        public CancelableDatabaseNameFormatter(IAgent agent)
        {
            this.fFeedback = agent.IAgent_getModuleFeedback();
            this.fConfiguration = SQLAgentConfiguration.getInstance(agent);
            fLocalizer = agent.IAgent_getStringLocalizer();
            this.fAgent = agent;
            this.fProps = fAgent.IAgent_getIndexedProperties();
            this.fListener = new AnonymousClassIConfigurationListener(this);
            agent.addConfigurationListener(fListener);
        }

        /// <summary>
        /// Placeholders are handled in the order database, command type, SQL, and each lookup runs
        /// only if its placeholder is present, so a name without placeholders triggers no
        /// reflection. A null name is returned unchanged. Example:
        /// "Backends|{database}|SQL|{commandtype}", with a connection Database of "Sales" and a
        /// text command that PrepareCommandTracer does not report as prepared, becomes
        /// "Backends|Sales|SQL|Dynamic".
        /// </summary>
        public string INameFormatter_format(string name, InvocationData data)
        {
            if (name != null)
            {
                if (name.IndexOf(kDatabasePlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kDatabasePlaceHolder, getDatabaseName(fFeedback, data));
                }
                if (name.IndexOf(kCommandTypePlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kCommandTypePlaceHolder, getCommandType(fFeedback, data));
                }
                if (name.IndexOf(kNormalizedSQLPlaceHolder, 0) >= 0)
                {
                    int a = fConfiguration.getNormalizedMaxSQLLength();
                    name = StringUtils.replace(name, kNormalizedSQLPlaceHolder, getNormalizedSQL(fFeedback, data, a));
                }
            }
            return name;
        }

        // using the invocation object
        // may be an IDbConnection (e.g. ExecuteReader)
        // may be an IDbCommand (e.g. ExecuteNonQuery)
        // may be an IDbTransaction (e.g. OracleTransaction.Commit)
        private static System.Data.IDbConnection getConnection(IModuleFeedbackChannel feedback, object tracedObject)
        {
            if (tracedObject != null)
            {
                if (tracedObject is System.Data.IDbConnection)
                {
                    return (System.Data.IDbConnection)tracedObject;
                }
                // Reads m_cmd from the command, then _activeConnection from that object. If a
                // field is missing, GetField returns null and the next GetValue throws
                // NullReferenceException. That exception is turned into a null result, the same as
                // TargetException.
                if (tracedObject is System.Data.IDbCommand)
                {
                    try
                    {
                        var cls = tracedObject.GetType();
                        var fld = cls.GetField("m_cmd", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        var value = fld.GetValue(tracedObject);
                        var cls2 = value.GetType();
                        var fld2 = cls2.GetField("_activeConnection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        return (System.Data.IDbConnection)fld2.GetValue(value);
                    }
                    catch (System.Reflection.TargetException)
                    {
                        feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Connection Object");
                        return null;
                    }
                    catch (System.NullReferenceException)
                    {
                        feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Connection Object");
                        return null;
                    }
                }
                if (tracedObject is System.Data.IDbTransaction)
                {
                    // A connection recorded by TransactionToConnectionMappingTracer is preferred.
                    // The transaction's own Connection property is read only when no such mapping
                    // exists.
                    var cachedConnection = TransactionToConnectionMappingTracer.getConnection((System.Data.IDbTransaction)tracedObject);
                    if (cachedConnection == null)
                    {
                        return ((System.Data.IDbTransaction)tracedObject).Connection;
                    }
                    else
                    {
                        return cachedConnection;
                    }
                }
                feedback.debug("[CancelableDatabaseNameFormatter] unexpected traced object type: " + tracedObject.GetType().ToString());
            }
            else
            {
                feedback.debug("[CancelableDatabaseNameFormatter] traced object is null");
            }
            return null;

        }

        /// <summary>
        /// returns the database name from an IDbConnection object
        /// </summary>
        /// <param name="data"></param>
        ///
        /// <returns>database name</returns>
        ///
        public static String getDatabaseName(IModuleFeedbackChannel feedback, com.melsabex.introscope.agent.trace.InvocationData data)
        {
            // If getConnection returns null, the overload below reports "Unknown Database".
            System.Data.IDbConnection connection = getConnection(feedback, data.getInvocationObject());
            return getDatabaseName(feedback, connection);
        }

        /// <summary>
        /// Returns the first position where key starts a word and is followed, after optional
        /// whitespace, by '='; otherwise returns -1. A hit that is preceded by a letter, digit or
        /// underscore, or not followed by '=', is skipped, and the search resumes one character
        /// later. Example: in "transport=x;port=9000" the "port" inside "transport" is preceded by
        /// 's' and skipped, and the "port" after ';' is returned.
        /// </summary>
        private static int indexOfKey(String connectionString, String key)
        {
            int index = connectionString.IndexOf(key);
            while (index >= 0)
            {
                int after = index + key.Length;
                while (after < connectionString.Length && Char.IsWhiteSpace(connectionString[after]))
                {
                    after++;
                }
                bool startOk = index == 0 || !(Char.IsLetterOrDigit(connectionString[index - 1]) || connectionString[index - 1] == '_');
                if (startOk && after < connectionString.Length && connectionString[after] == '=')
                {
                    return index;
                }
                index = connectionString.IndexOf(key, index + 1);
            }
            return -1;
        }

        /// <summary>
        /// Derives a display name from a connection string after lowercasing it. If service_name,
        /// sid, host or port is present, the string is treated as Oracle-style and the found parts
        /// fill the localized Agent_SQL_Backend_Dotnet_Default_Template. Otherwise the data source
        /// value is used. With none of these keys the result is empty. A null string or an
        /// ArgumentOutOfRangeException also gives an empty result, which getDatabaseName reports as
        /// "Unknown Database".
        /// </summary>
        private static string formatConnectionString(IModuleFeedbackChannel feedback, String connectionString)
        {
            String name = string.Empty;
            String host = string.Empty;
            String port = string.Empty;
            String datasource = string.Empty;

            connectionString = connectionString?.ToLower();

            bool oracle = false; //to distinguish DataSource or Name values

            if (connectionString != null)
            {
                try
                {
                    // Keys are matched only where they begin a word and are followed by "=". For
                    // example, "host" does not match inside "localhost", and "sid" does not match
                    // inside another word.
                    int index = indexOfKey(connectionString, kServiceName);
                    int indexalt1 = indexOfKey(connectionString, kServiceNameAlt1);
                    int endIndex;
                    int endHostIndex;

                    int hostIndex = indexOfKey(connectionString, kHostName);
                    int portIndex = indexOfKey(connectionString, kPort);
                    int endPortIndex;

                    int endDataIndex;
                    // Unlike the other keys, "data source" is found with a plain IndexOf rather
                    // than indexOfKey, and it is used only when no Oracle-style key was found.
                    int dataIndex = connectionString.IndexOf(kDatasource);

                    // service_name takes precedence over sid. Each value runs from just after its
                    // key to the next ")" or the end of the string, then has every "=" removed and
                    // is trimmed. Example: in "(host=db1)(port=9000)(service_name=orcl)" the text
                    // after "service_name" up to ")" is "=orcl", which becomes "orcl".
                    if (index >= 0)
                    {
                        endIndex = connectionString.IndexOf(kStopMarker, index);

                        if (endIndex < 0)
                        {
                            endIndex = connectionString.Length;
                        }
                        name = connectionString.Substring(index + kServiceName.Length, endIndex - index - kServiceName.Length);
                        name = name.Replace(kEqualsChar, string.Empty).Trim();
                        oracle = true;
                    }
                    else if (indexalt1 >= 0)
                    {
                        endIndex = connectionString.IndexOf(kStopMarker, indexalt1);

                        if (endIndex < 0)
                        {
                            endIndex = connectionString.Length;
                        }
                        name = connectionString.Substring(indexalt1 + kServiceNameAlt1.Length, endIndex - indexalt1 - kServiceNameAlt1.Length);
                        name = name.Replace(kEqualsChar, string.Empty).Trim();
                        oracle = true;
                    }

                    if (hostIndex >= 0)
                    {
                        endHostIndex = connectionString.IndexOf(")", hostIndex);
                        if (endHostIndex < 0)
                        {
                            endHostIndex = connectionString.Length;
                        }
                        host = connectionString.Substring(hostIndex + kHostName.Length, endHostIndex - hostIndex - kHostName.Length);
                        host = host.Replace(kEqualsChar, string.Empty).Trim();
                        oracle = true;
                    }

                    if (portIndex >= 0)
                    {
                        endPortIndex = connectionString.IndexOf(kStopMarker, portIndex);
                        if (endPortIndex < 0)
                        {
                            endPortIndex = connectionString.Length;
                        }
                        port = connectionString.Substring(portIndex + kPort.Length, endPortIndex - portIndex - kPort.Length);
                        port = port.Replace(kEqualsChar, string.Empty).Trim();
                        oracle = true;
                    }

                    if (!oracle)
                    {
                        if (dataIndex >= 0)
                        {
                            endDataIndex = connectionString.IndexOf(kSemiColonChar, dataIndex);

                            if (endDataIndex < 0)
                            {
                                endDataIndex = connectionString.Length;
                            }

                            // Example: "data source=srv1;initial catalog=x" gives "=srv1" up to
                            // the ';', which becomes "srv1".
                            String dataString = connectionString.Substring(dataIndex + kDatasource.Length, endDataIndex - dataIndex - kDatasource.Length);
                            dataString = dataString.Replace(kEqualsChar, string.Empty).Trim();

                            datasource = dataString;
                        }
                    }
                    else
                    {
                        // Parts that were not found are passed as empty strings. For example, if
                        // only host is present, name and port go into the template empty.
                        datasource = fLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_SQL_Backend_Dotnet_Default_Template", name.Trim(), host.Trim(), port.Trim());
                        datasource = datasource.Replace(kEqualsChar, string.Empty).Trim();
                    }
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    //Connection String Format is weird
                    feedback.verbose("[CancelableDatabaseNameFormatter] ArgumentOutofRangeException occured while formatting connection string");
                    feedback.debug(ex.StackTrace);
                    return string.Empty;
                }

            }
            else
            {
                feedback.debug("[CancelableDatabaseNameFormatter] Connection.ConnectionString returned null. Unable to obtain database name");
                return string.Empty;
            }
            return datasource;
        }

        /// <summary>
        /// returns the database name from an IDbConnection object
        /// </summary>
        /// <param name="connection"></param>
        ///
        /// <returns>database name</returns>
        ///
        public static String getDatabaseName(IModuleFeedbackChannel feedback, System.Data.IDbConnection connection)
        {
            if (connection != null)
            {
                // first ask for the database name from the connection object, and if that doesn't work, ask for its connection string
                String database = connection.Database;
                if ((database != null) && (!database.Equals(string.Empty)))
                {
                    // A non-empty Database property takes priority and is read on every call; only
                    // the connection-string path uses the caches.
                    return CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(database);
                }
                else
                {
                    // The cached value is the formatted, sanitized name, not the raw connection
                    // string. The lookup order is this thread's map without a lock, then the
                    // shared map under its lock, copying a hit into this thread's map. The
                    // connection string is parsed only when both miss.
                    String connectionString = (String)getConnectionStringCacheThreadLocal().get_Renamed(connection);

                    if (connectionString == null)
                    {
                        lock (sConnectionStringCache)
                        {
                            connectionString = (String)sConnectionStringCache.get_Renamed(connection);
                            if (connectionString != null)
                            {
                                getConnectionStringCacheThreadLocal().put(connection, connectionString);
                            }
                        }
                    }
                    if (connectionString == null)
                    {
                        connectionString = connection.ConnectionString;
                        connectionString = formatConnectionString(feedback, connectionString);

                        connectionString = CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(connectionString);

                        // Any non-null result, including an empty one, is stored in both caches,
                        // so later calls for the same connection skip parsing.
                        if (connectionString != null)
                        {
                            getConnectionStringCacheThreadLocal().put(connection, connectionString);
                            lock (sConnectionStringCache)
                            {
                                sConnectionStringCache.put(connection, connectionString);
                            }
                        }
                    }

                    if (connectionString == string.Empty)
                    { // A good example of this happening is a broken connection string because
                        // somebody left an extra "(" character in
                        feedback.debug("[CancelableDatabaseNameFormatter] Connection.ConnectionString was empty. Unable to obtain database name");
                        return "Unknown Database";
                    }
                    return connectionString;
                }
            }
            feedback.debug("[CancelableDatabaseNameFormatter] Connection object is null. Unable to obtain database name");
            return "Unknown Database";
        }

        /// <summary>
        /// Only an IDbCommand invocation object is accepted. Anything else, including a connection
        /// or transaction that getConnection would accept, gives null, which the command-type and
        /// SQL overloads report as "Unknown" and "null".
        /// </summary>
        private static System.Data.IDbCommand getCommand(IModuleFeedbackChannel feedback, InvocationData data)
        {
            object tracedObject = data.getInvocationObject();
            if (tracedObject != null)
            {
                if (tracedObject is System.Data.IDbCommand)
                {
                    return (System.Data.IDbCommand)tracedObject;
                }
                feedback.debug("[CancelableDatabaseNameFormatter] traced object is not an instance of IDbCommand");
            }
            else
            {
                feedback.debug("[CancelableDatabaseNameFormatter] traced object is null");
            }
            return null;

        }

        /// <summary>
        /// returns the command type performed on a command object (e.g. Stored Procedure, Prepared, Dynamic)
        /// </summary>
        /// <param name="data"></param>
        ///
        /// <returns>command type</returns>
        ///
        public static String getCommandType(IModuleFeedbackChannel feedback, InvocationData data)
        {
            System.Data.IDbCommand command = getCommand(feedback, data);
            return getCommandType(feedback, command);
        }

        /// <summary>
        /// returns the command type performed on a command object (e.g. Stored Procedure, Prepared, Dynamic)
        /// </summary>
        /// <param name="command"></param>
        ///
        /// <returns>command type</returns>
        ///
        public static String getCommandType(IModuleFeedbackChannel feedback, System.Data.IDbCommand command)
        {
            // "Unknown" is kept when the command is null, when reflection fails, or when the type
            // is not one of the three CommandType values handled below. The reflection reads m_cmd
            // and then _commandType, with the same missing-field behaviour as getConnection.
            String commandType = "Unknown";
            if (command != null)
            {
                System.Data.CommandType cmdType;
                try
                {
                    var cls = command.GetType();
                    var fld = cls.GetField("m_cmd", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    var obj = fld.GetValue(command);
                    var cls2 = obj.GetType();
                    var fld2 = cls2.GetField("_commandType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    cmdType = (System.Data.CommandType)fld2.GetValue(obj);
                }
                catch (System.Reflection.TargetException)
                {
                    feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Command Type");
                    return commandType;
                }
                catch (System.NullReferenceException)
                {
                    feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Command Type");
                    return commandType;
                }

                // These labels are the keys CancelableExecuteCommandTracer maps to its component
                // keys, so renaming one here changes the key it gets there. Text commands are
                // split into "Prepared" and "Dynamic" by PrepareCommandTracer.isPrepared.
                if (System.Data.CommandType.StoredProcedure.Equals(cmdType))
                {
                    commandType = "Stored Procedures";
                } else if (System.Data.CommandType.TableDirect.Equals(cmdType))
                {
                    commandType = "Table Access";
                } else if (System.Data.CommandType.Text.Equals(cmdType))
                {
                    if (PrepareCommandTracer.isPrepared(command))
                    {
                        commandType = "Prepared";
                    }
                    else
                    {
                        commandType = "Dynamic";
                    }
                }
                else
                {
                    feedback.debug("[CancelableDatabaseNameFormatter] unknown CommandType: " + cmdType.ToString());
                }
            }
            else
            {
                feedback.debug("[CancelableDatabaseNameFormatter] command is null");
            }
            return commandType;
        }

        /// <summary>
        /// returns the normalized sql performed on a command object
        /// </summary>
        /// <param name="data"></param>
        ///
        /// <returns>normalized sql</returns>
        ///
        public static String getNormalizedSQL(IModuleFeedbackChannel feedback, InvocationData data, int maxLength)
        {
            System.Data.IDbCommand command = getCommand(feedback, data);
            return getNormalizedSQL(feedback, command, maxLength);
        }

        /// <summary>
        /// returns the normalized sql performed on a command object
        /// </summary>
        /// <param name="command"></param>
        ///
        /// <returns>normalized sql</returns>
        ///
        public static String getNormalizedSQL(IModuleFeedbackChannel feedback, System.Data.IDbCommand command, int maxLength)
        {
            // A failed read of the command text, a null command, and null or blank text all return
            // the literal string "null" rather than a null reference. Callers such as
            // CancelableDataReaderToSQLMappingTracer therefore still receive a non-null value.
            String sql = null;
            if (command != null)
            {
                try
                {
                        var cls = command.GetType();
                        var fld = cls.GetField("m_cmd", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        var obj = fld.GetValue(command);
                        var cls2 = obj.GetType();
                        var fld2 = cls2.GetField("_commandText", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                        sql = (String)fld2.GetValue(obj);
                 }
                catch (System.Reflection.TargetException)
                {
                    feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Command Text");
                    return "null";
                }
                catch (System.NullReferenceException)
                {
                    feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Command Text");
                    return "null";
                }

                if (sql != null)
                {
                    sql = sql.Trim(); // plug trailing spaces/return
                }

                // The trimmed text is the cache key, so statements that differ only in leading or
                // trailing whitespace share one entry.
                if ((sql != null) && (!sql.Equals(string.Empty)))
                {
                    String normalizedSQL = null;

                    // Lookup and insert take the lock separately, and normalization runs outside
                    // it, so two threads missing on the same SQL may both normalize it; the later
                    // put overwrites the earlier one. Entries are keyed by SQL alone, so the
                    // maxLength of the call that filled an entry decides what later calls get,
                    // until the entry is evicted or the cache is replaced.
                    lock (fCacheLock)
                    {
                        normalizedSQL = (String)fSqlToNormalizedSqlCache.get_Renamed(sql);
                    }

                    if (normalizedSQL == null)
                    {
                        // normalize sql. Use cache due to overhead.
                        normalizedSQL = StatementNormalizer.normalizeSQL(sql, maxLength);
                        lock (fCacheLock)
                        {
                            fSqlToNormalizedSqlCache.put(sql, normalizedSQL);
                        }
                    }
                    return normalizedSQL;
                }
                feedback.debug("[CancelableDatabaseNameFormatter] IDbCommand.CommandText is null or empty");
            }
            else
            {
                feedback.debug("[CancelableDatabaseNameFormatter] command is null");
            }
            return "null";
        }

        /// <summary>
        /// Supplies a new empty map as the initial value of the thread-local connection-string
        /// cache. getConnectionStringCacheThreadLocal casts and uses that value with no null check.
        /// </summary>
        internal class AnonymousThreadLocalGlue : ThreadLocalGlue
        {
            protected override System.Object initialValue()
            {
                return new WeakIdentityHashMap();
            }
        }
        private class AnonymousClassIConfigurationListener : IConfigurationListener
        {
            private CancelableDatabaseNameFormatter parent;

            public AnonymousClassIConfigurationListener(CancelableDatabaseNameFormatter myParent)
            {
                parent = myParent;
            }

            /// <summary>
            /// Checks in both directions because checkForChange walks only the first argument's
            /// property names. Old against new catches normalizer keys that changed or were
            /// removed; new against old catches keys that exist only in the new set. In either case
            /// the new properties become the baseline.
            /// </summary>
            public void onChange(IndexedProperties props)
            {
                bool hasChange = checkForChange(parent.fProps, props);
                if (!hasChange)
                {
                    checkForChange(props, parent.fProps);
                }
                parent.fProps = props;
            }

            /// <summary>
            /// Considers only keys containing "introscope.agent.sqlagent.normalizer". The first
            /// such key whose trimmed value differs, or is present on one side and missing on the
            /// other, replaces the SQL cache with a new NonSyncLRUCache(1000) and ends the walk.
            /// Example: old "a" and new "b" for such a key resets the cache; equal values leave it
            /// alone. The cast requires props1 to be a PropertiesGlue.
            /// </summary>
            private bool checkForChange(IndexedProperties props1, IndexedProperties props2)
            {
                //check to see if any sql normalizer setting changed, if so reset the normalized sql cache
                com.melsabex.dotnetglue.java.util.EnumerationGlue e = ((com.melsabex.dotnetglue.java.util.PropertiesGlue)props1).propertyNames();

                while (e.hasMoreElements())
                {
                    String key = (String)e.nextElement();

                    if (key.IndexOf("introscope.agent.sqlagent.normalizer") >= 0)
                    {
                        String value1 = props1.getTrimmedProperty(key);
                        String value2 = props2.getTrimmedProperty(key);
                        if (value1 != null)
                        {
                            if (!value1.Equals(value2))
                            {
                                CancelableDatabaseNameFormatter.fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
                                return true;
                            }
                        }
                        else
                        {
                            if (value2 != null)
                            {
                                CancelableDatabaseNameFormatter.fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }
    }
}
