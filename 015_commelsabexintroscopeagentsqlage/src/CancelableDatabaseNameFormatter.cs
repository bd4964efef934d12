/*
 * Formats metric names by replacing the {database}, {commandtype} and {sql} placeholders with
 * values taken from the traced database object. The connection, command type and command text are
 * read through private fields of the command's inner m_cmd object, and each lookup degrades to a
 * fallback string when reflection fails. A database name comes from the connection's Database
 * property or, when that is empty, from a parsed connection string. Parsed names are cached per
 * thread and in a shared locked map. Normalized SQL is cached in a shared LRU keyed by the trimmed
 * command text, and a configuration listener discards that cache whenever a normalizer-related
 * property changes. The static helpers are also called directly by the reader-mapping and blame
 * tracers.
 */
using System;
using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent.trace;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.text;
using System.Data;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.trace.parameter;

using System.Reflection;

namespace com.melsabex.introscope.agent.sqlagent
{
    public sealed class CancelableDatabaseNameFormatter : INameFormatter
    {
        /// <summary>
        /// The three tokens recognized in a name template; each one is looked up and replaced only
        /// if it occurs in the name.
        /// </summary>
        public const String kDatabasePlaceHolder = "{database}";
        public const String kCommandTypePlaceHolder = "{commandtype}";
        public const String kNormalizedSQLPlaceHolder = "{sql}";

        /// <summary>
        /// Key tokens searched for in the lowercased connection string; each value runs up to the
        /// next ')' marker, except data source, which ends at ';'.
        /// </summary>
        private const String kServiceName = "service_name";
        private const String kServiceNameAlt1 = "sid";
        private const String kHostName = "host";
        private const String kPort = "port";
        private const String kStopMarker = ")";
        private const String kEqualsChar = "=";
        private const String kDatasource = "data source";
        private const String kSemiColonChar = ";";

        private readonly IModuleFeedbackChannel fFeedback;
        private readonly SQLAgentConfiguration fConfiguration;

        //Cache to store mapping between full SQL statements from user configuration and normalized SQL statements
        private static NonSyncLRUCache fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
        //Cache lock that is common to all threads
        private static readonly Object fCacheLock = new Object();

        /// <summary>
        /// Static, yet assigned by every constructor; the static formatConnectionString reads it,
        /// so an instance must have been constructed before any connection string is formatted.
        /// </summary>
        private static IStringLocalizer fLocalizer;
        private String fSqlNormalizerName = null;
        private IAgent fAgent;
        private IConfigurationListener fListener;
        /// <summary>
        /// Shared cache from connection object to parsed name, guarded by locking on the map
        /// itself; the thread-local map below holds per-thread copies so that repeat lookups skip
        /// the lock.
        /// </summary>
        private static readonly WeakIdentityHashMap sConnectionStringCache = new WeakIdentityHashMap();
        public static ThreadLocalGlue sConnectionStringCacheThreadLocal = new AnonymousThreadLocalGlue();
        
        private static WeakIdentityHashMap getConnectionStringCacheThreadLocal() { return (WeakIdentityHashMap)sConnectionStringCacheThreadLocal.getValue(); }

        /// <summary>
        /// Returns the first occurrence of key that begins the string or follows a non-alphanumeric
        /// character and is followed, after optional whitespace, by '='. For "ghost=a;host = db1"
        /// with key "host": the match at 1 is rejected because 'g' precedes it, and the match at 8
        /// follows ';' and reaches '=' after a space, so the result is 8. Returns -1 when there is
        /// no such match.
        /// </summary>
        internal static int indexOfKey(String s, String key)
        {
            for (int i = s.IndexOf(key); i >= 0; i = s.IndexOf(key, i + 1))
            {
                int j = i + key.Length;
                while (j < s.Length && Char.IsWhiteSpace(s[j])) j++;
                if ((i == 0 || !Char.IsLetterOrDigit(s[i - 1])) && j < s.Length && s[j] == '=')
                    return i;
            }
            return -1;
        }
        
        private IndexedProperties fProps;

        /// <summary>
        /// Remembers the current indexed properties so that the registered listener can compare
        /// them with later ones and detect normalizer changes.
        /// </summary>
        public CancelableDatabaseNameFormatter(IAgent agent)
        {
            fFeedback = agent.IAgent_getModuleFeedback();
            fConfiguration = SQLAgentConfiguration.getInstance(agent);
            fLocalizer = agent.IAgent_getStringLocalizer();

            fAgent = agent;
            fProps = fAgent.IAgent_getIndexedProperties();
            fListener = new AnonymousClassIConfigurationListener(this);

            agent.addConfigurationListener(fListener);
        }

        /// <summary>
        /// A null name is returned unchanged. Because each lookup runs only when its placeholder is
        /// present, templates without placeholders trigger no reflection at all.
        /// </summary>
        public String INameFormatter_format(String name, InvocationData data)
        {
            //Replace the placeholder {database} with the database name
            //Replace the placeholder {commandtype} with the type of SQL Command
            //Replace the placeholder {sql} with the normalized SQL

            if (name != null)
            {
                //Replace DATABASE placeholder
                if (name.IndexOf(kDatabasePlaceHolder, 0) >= 0)
                    name = StringUtils.replace(name, kDatabasePlaceHolder,
                                               getDatabaseName(fFeedback, data));

                //Replace COMMANDTYPE placeholder
                if (name.IndexOf(kCommandTypePlaceHolder, 0) >= 0)
                    name = StringUtils.replace(name, kCommandTypePlaceHolder,
                                               getCommandType(fFeedback, data));

                //Replace NORMALIZEDSQL placeholder
                if (name.IndexOf(kNormalizedSQLPlaceHolder, 0) >= 0)
                {
                    // The length limit is read on each call, so configuration changes take effect
                    // without rebuilding the formatter.
                    int maxLength = fConfiguration.getNormalizedMaxSQLLength();
                    name = StringUtils.replace(name, kNormalizedSQLPlaceHolder,
                                               getNormalizedSQL(fFeedback, data, maxLength));
                }
            }
            return name;
        }

        /// <summary>
        /// Accepts a connection directly, takes it from a command's inner m_cmd._activeConnection
        /// through reflection, or resolves it for a transaction. Any other type, a null object or a
        /// reflection failure gives null.
        /// </summary>
        private static IDbConnection getConnection(IModuleFeedbackChannel feedback, Object tracedObject) 
        {
            if (tracedObject != null)
            {
                if (tracedObject is IDbConnection)
                {
                    return (IDbConnection)tracedObject;
                }
                else if (tracedObject is IDbCommand)
                {
                    try
                    {
                        System.Type commandType = tracedObject.GetType();
                        // When a field does not exist, GetField returns null, and the following
                        // GetValue throws NullReferenceException, which the catch below turns into
                        // a null result.
                        System.Reflection.FieldInfo commandProperty = commandType.GetField("m_cmd", BindingFlags.NonPublic | BindingFlags.Instance);
                        object command = commandProperty.GetValue(tracedObject);
                        System.Type activeConnectionType = command.GetType();
                        System.Reflection.FieldInfo fieldProperty = activeConnectionType.GetField("_activeConnection", BindingFlags.NonPublic | BindingFlags.Instance);
                        return (IDbConnection)fieldProperty.GetValue(command);
                    }
                    catch(System.Reflection.TargetException e)
                    {
                        feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Connection Object");
                        return null;
                    }
                    catch(System.NullReferenceException e)
                    {
                        feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Connection Object");
                        return null;
                    }
                }
                else if (tracedObject is IDbTransaction)
                {
                    // Prefers the connection recorded by the transaction mapping tracer and falls
                    // back to the transaction's own Connection property when no mapping exists.
                    IDbConnection connection = TransactionToConnectionMappingTracer.getConnection((IDbTransaction)tracedObject);
                    if (connection == null)
                        return ((IDbTransaction)tracedObject).Connection;
                    else
                        return connection;
                }
                else
                {
                    feedback.debug("[CancelableDatabaseNameFormatter] unexpected traced object type: " +
                        tracedObject.GetType().ToString());
                }
            }
            else
            {
                feedback.debug("[CancelableDatabaseNameFormatter] traced object is null");
            }

            return null;
        }

        /**
         * Gets the database name associated with a particular
         * InvocationData object.  The traced object may be an
         * IDbConnection, an IDbCommand or an IDbTransaction.
         *
         * @return database name or "Unknown Database" if the name
         *         cannot be determined
         */
        public static String getDatabaseName(IModuleFeedbackChannel feedback,
                                             InvocationData data)
        {
            // A connection that cannot be found yields null, which the overload below turns into
            // "Unknown Database".
            IDbConnection connection =
                getConnection(feedback, data.getInvocationObject());
            return getDatabaseName(feedback, connection);
        }

        /// <summary>
        /// Lowercases the string and looks for service_name (or, failing that, sid), host and port.
        /// If any of these is found, the three values are formatted into a localized template;
        /// otherwise the text after "data source" is used. A null string gives an empty result.
        /// </summary>
        private static String formatConnectionString(IModuleFeedbackChannel feedback, String connectionString)
        {
            String serviceName = String.Empty; //For Oracle, this is service_name or sid
            String hostName = String.Empty; //For Oracle, this is host
            String port = String.Empty; //For Oracle, this is port
            String dataSource = String.Empty; //For SQLServer and Oracle there is a data source



            bool oracle = false;
            if (connectionString != null)
            {
                connectionString = connectionString.ToLower();
                try
                {
                    // When both occur, service_name is used and sid is ignored.
                    int indexServiceName = connectionString.IndexOf(kServiceName);
                    int indexServiceNameAlt1 = connectionString.IndexOf(kServiceNameAlt1);
                    int endServiceName;
                    int endServiceNameAlt1;

                    // Only host is matched with indexOfKey, which requires a word boundary before
                    // the key and '=' after it; the other keys are found by plain substring
                    // search.
                    int indexHostName = indexOfKey(connectionString, kHostName);
                    int endHostName;

                    int indexPort = connectionString.IndexOf(kPort);
                    int endPort;

                    if (indexServiceName >= 0)
                    {
                        // A value ends at the next ')' or, when there is none, at the end of the
                        // string.
                        if ((endServiceName = connectionString.IndexOf(kStopMarker, indexServiceName)) < 0)
                        {
                            endServiceName = connectionString.Length;
                        }
                        // The slice still holds the '=' that follows the key: for
                        // "(service_name=orcl)" it is "=orcl", which the next line turns into
                        // "orcl".
                        serviceName = connectionString.Substring(indexServiceName + kServiceName.Length, endServiceName - indexServiceName - kServiceName.Length);
                        serviceName = serviceName.Replace(kEqualsChar, String.Empty).Trim();
                        oracle = true;
                    }
                    else if (indexServiceNameAlt1 >= 0)
                    {
                        if ((endServiceNameAlt1 = connectionString.IndexOf(kStopMarker, indexServiceNameAlt1)) < 0)
                        {
                            endServiceNameAlt1 = connectionString.Length;
                        }
                        serviceName = connectionString.Substring(indexServiceNameAlt1 + kServiceNameAlt1.Length, endServiceNameAlt1 - indexServiceNameAlt1 - kServiceNameAlt1.Length);
                        serviceName = serviceName.Replace(kEqualsChar, String.Empty).Trim();
                        oracle = true;
                    }

                    if (indexHostName >= 0)
                    {
                        if ((endHostName = connectionString.IndexOf(kStopMarker, indexHostName)) < 0)
                        {
                            endHostName = connectionString.Length;
                        }
                        hostName = connectionString.Substring(indexHostName + kHostName.Length, endHostName - indexHostName - kHostName.Length);
                        hostName = hostName.Replace(kEqualsChar, String.Empty);
                        hostName = hostName.Trim();
                        oracle = true;
                    }

                    if (indexPort >= 0)
                    {
                        int endPortAlt1;
                        if ((endPortAlt1 = connectionString.IndexOf(kStopMarker, indexPort)) < 0)
                        {
                            endPortAlt1 = connectionString.Length;
                        }
                        port = connectionString.Substring(indexPort + kPort.Length, endPortAlt1 - indexPort - kPort.Length);
                        port = port.Replace(kEqualsChar, String.Empty).Trim();
                        oracle = true;
                    }

                    // Only reached when none of service_name, sid, host or port occurs in the
                    // string.
                    if (!oracle)
                    {
                        //That means we are dealing with either MSSQL server or an invalid statement;
                        //Attempt to parse for data source
                        int indexDatasource = connectionString.IndexOf(kDatasource);
                        if (indexDatasource >= 0)
                        {
                            int endData;
                            // For "data source=srv1;initial catalog=x" the key starts at 0, ';'
                            // sits at 16, the slice from 11 is "=srv1", and stripping '=' leaves
                            // "srv1"; with no ';' the value runs to the end of the string.
                            if ((endData = connectionString.IndexOf(kSemiColonChar, indexDatasource)) < 0)
                            {
                                endData = connectionString.Length;
                            }
                            String ds = connectionString.Substring(indexDatasource + kDatasource.Length, endData - indexDatasource - kDatasource.Length);
                            ds = ds.Replace(kEqualsChar, String.Empty).Trim();
                            dataSource = ds;
                        }
                    }
                    else //We are dealing with Oracle
                    {
                        // The service name, host and port fill the template positions in that
                        // order; a key that was not found contributes an empty string.
                        dataSource = fLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_SQL_Backend_Dotnet_Default_Template", new String[] { serviceName.Trim(), hostName.Trim(), port.Trim() });
                        dataSource = dataSource.Replace(kEqualsChar, String.Empty).Trim();
                    }
                }
                catch (System.ArgumentOutOfRangeException e)
                {
                    // An index error while slicing aborts parsing with an empty result, which the
                    // caller reports as "Unknown Database".
                    feedback.verbose("[CancelableDatabaseNameFormatter] ArgumentOutofRangeException occured while formatting connection string");
                    feedback.debug(e.StackTrace);

                    return String.Empty;
                }

            }
            else
            {
                feedback.debug("[CancelableDatabaseNameFormatter] Connection.ConnectionString returned null. Unable to obtain database name");
                return String.Empty;
            }
            return dataSource;
        }

        /// <summary>
        /// Uses the connection's Database property when it is non-empty. Otherwise the name comes
        /// from the per-thread cache, then the shared cache, then a freshly parsed connection
        /// string, which is written to both caches. An empty result, or a null connection, gives
        /// "Unknown Database".
        /// </summary>
        public static String getDatabaseName(IModuleFeedbackChannel feedback, IDbConnection connection)
        {
            if (connection != null)
            {
                String database = connection.Database;
                if (!(database == null) && !(database.Equals(String.Empty)))
                {
                    return CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(database);
                }
                else
                {
                    // A hit in the shared map is copied into the thread's map, so this thread's
                    // later lookups for the same connection skip the lock.
                    String dsName = (String)getConnectionStringCacheThreadLocal().get_Renamed(connection);
                    if (dsName == null)
                        lock (sConnectionStringCache)
                        {
                            dsName = (String)sConnectionStringCache.get_Renamed(connection);
                            if (dsName != null)
                            {
                                getConnectionStringCacheThreadLocal().put(connection, dsName);
                            }
                        }
                    if (dsName == null)
                    {
                        // Parsing runs outside the lock; two threads that miss at the same time
                        // may both parse, and the later put simply overwrites an equal value.
                        dsName = connection.ConnectionString;
                        dsName = formatConnectionString(feedback, dsName);
                        dsName = CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(dsName);
                        if (dsName != null)
                        {
                            getConnectionStringCacheThreadLocal().put(connection, dsName);
                            lock (sConnectionStringCache)
                            {
                                sConnectionStringCache.put(connection, dsName);
                            }
                        }
                    }

                    // String == compares values here, so any empty name, whether cached or just
                    // parsed, is reported as "Unknown Database".
                    if (dsName == String.Empty)
                    {
                        feedback.debug("[CancelableDatabaseNameFormatter] Connection.ConnectionString was empty. Unable to obtain database name");
                        return "Unknown Database";
                    }
                    else
                    {
                        return dsName;
                    }
                }
            }
            else
            {
                feedback.
                    debug("[CancelableDatabaseNameFormatter] Connection object is null. Unable to obtain database name");
            }
            return "Unknown Database";
        }

        /// <summary>
        /// Only a traced IDbCommand is accepted; any other type, or null, is logged and returns
        /// null.
        /// </summary>
        private static IDbCommand getCommand(IModuleFeedbackChannel feedback,
                                             InvocationData data)
        {
            Object tracedObject = data.getInvocationObject();
            if (tracedObject != null)
            {
                if (tracedObject is IDbCommand)
                {
                    return (IDbCommand)tracedObject;
                }
                else
                {
                    feedback.
                        debug("[CancelableDatabaseNameFormatter] traced object is not an instance of IDbCommand");
                }
            }
            else
            {
                feedback.debug("[CancelableDatabaseNameFormatter] traced object is null");
            }
            return null;
        }

        /**
         * Gets the SQL CommandType
         *
         * Options are Stored Procedures, Table Access, Prepared, Dynamic
         */
        public static String getCommandType(IModuleFeedbackChannel feedback, InvocationData data)
        {
            IDbCommand command = getCommand(feedback, data);
            return getCommandType(feedback, command);
        }

        /// <summary>
        /// Reads _commandType from the command's inner m_cmd object and maps it to a label:
        /// StoredProcedure gives "Stored Procedures", TableDirect gives "Table Access", and Text
        /// gives "Prepared" or "Dynamic" depending on whether the prepare tracer saw the command. A
        /// null command, a reflection failure or any other type leaves "Unknown".
        /// </summary>
        public static String getCommandType(IModuleFeedbackChannel feedback, IDbCommand command)
        {
            String commandTypeName = "Unknown";
            if (command != null)
            {
                CommandType type;
                try
                {
                    System.Type commandType = command.GetType();
                    FieldInfo commandProperty = commandType.GetField("m_cmd", BindingFlags.NonPublic | BindingFlags.Instance);
                    object com = commandProperty.GetValue(command);
                    System.Type activeConnectionType = com.GetType();
                    FieldInfo fieldProperty = activeConnectionType.GetField("_commandType", BindingFlags.NonPublic | BindingFlags.Instance);
                    type = (CommandType)fieldProperty.GetValue(com);
                }
                catch (System.Reflection.TargetException)
                {
                    feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Command Type");
                    return commandTypeName;
                }
                catch (System.NullReferenceException)
                {
                    feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Command Type");
                    return commandTypeName;
                }
                if (CommandType.StoredProcedure == type)
                {
                    commandTypeName = "Stored Procedures";
                }
                else if (CommandType.TableDirect == type)
                {
                    commandTypeName = "Table Access";
                }
                else if (CommandType.Text == type)
                {
                    // A Text command is split according to whether PrepareCommandTracer reports
                    // that it was prepared, so the answer depends on that tracer having observed
                    // the prepare call.
                    if (PrepareCommandTracer.isPrepared(command))
                        commandTypeName = "Prepared";
                    else
                        commandTypeName = "Dynamic";
                }
                else
                {
                    feedback.debug("[CancelableDatabaseNameFormatter] unknown CommandType: " + type);
                }

            }
            else
            {
                feedback.debug("[CancelableDatabaseNameFormatter] command is null");
            }
            return commandTypeName;
        }

        /**
         * Gets the normalized SQL associated with a particular
         * InvocationData object.  This must be an IDbCommand.
         *
         * @return normalized SQL or "null" if SQL cannot be determined
         */
        public static String getNormalizedSQL(IModuleFeedbackChannel feedback,
                                              InvocationData data, int maxLength)
        {
            IDbCommand command = getCommand(feedback, data);
            return getNormalizedSQL(feedback, command, maxLength);
        }

        /// <summary>
        /// Reads _commandText from the inner m_cmd object, trims it, and returns the normalized
        /// form, taken from the shared LRU cache when present. The literal string "null" is
        /// returned for a null command, a reflection failure, or text that is null or empty.
        /// </summary>
        public static String getNormalizedSQL(IModuleFeedbackChannel feedback, IDbCommand command, int maxLength)
        {
            String sql = null;
            if (command != null)
            {
                try
                {
                    System.Type commandType = command.GetType();
                    FieldInfo commandProperty = commandType.GetField("m_cmd", BindingFlags.NonPublic | BindingFlags.Instance);
                    object com = commandProperty.GetValue(command);
                    System.Type activeConnectionType = com.GetType();
                    FieldInfo fieldProperty = activeConnectionType.GetField("_commandText", BindingFlags.NonPublic | BindingFlags.Instance);
                    sql = (String)fieldProperty.GetValue(com);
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
                    // Trimming first means texts that differ only in surrounding whitespace share
                    // one cache entry.
                    sql = sql.Trim();
                }

                if ((sql != null) && (!sql.Equals(String.Empty)))
                {
                    //Check for entry in the normalized sql cache
                    String nsql = null;
                    // The LRU cache is not synchronized, so every get and put is wrapped in the
                    // shared lock.
                    lock (fCacheLock)
                    {
                        nsql = (String)fSqlToNormalizedSqlCache.get_Renamed(sql);
                    }
                    // Normalization runs outside the lock, so concurrent misses on the same SQL
                    // may each normalize it, and the last put wins.
                    if (nsql == null)
                    {
                        //And normalize
                        nsql = StatementNormalizer.normalizeSQL(sql, maxLength);
                        //Add to normalized sql cache
                        lock (fCacheLock)
                        {
                            fSqlToNormalizedSqlCache.put(sql, nsql);
                        }
                    }
                    return nsql;
                }
                else
                {
                    feedback.debug("[CancelableDatabaseNameFormatter] IDbCommand.CommandText is null or empty");
                }
            }
            else
            {
                feedback.debug("[CancelableDatabaseNameFormatter] command is null");
            }
            // The string "null" rather than a null reference, so that a name template receives
            // visible text.
            return "null";
        }

        /**
         * Anonymous inner class for handling changes to the properties.
         */
        private class AnonymousClassIConfigurationListener : IConfigurationListener
        {
            /// <summary>
            /// The formatter whose cached property snapshot this listener compares against and
            /// replaces.
            /// </summary>
            CancelableDatabaseNameFormatter parent;

            public AnonymousClassIConfigurationListener(CancelableDatabaseNameFormatter myParent)
            {
                parent = myParent;
            }

            /// <summary>
            /// Compares old properties against new and, if no change turns up, new against old, so
            /// that a normalizer key present only in the new set is also detected. The new set is
            /// stored either way.
            /// </summary>
            public void onChange(IndexedProperties props)
            {
                bool foundChanges = checkForChange(parent.fProps, props);
                if (!foundChanges)
                {
                    checkForChange(props, parent.fProps);
                }
                parent.fProps = props;

            }

            /// <summary>
            /// Iterates only the keys of props1 and checks those containing the normalizer prefix.
            /// The first key whose trimmed values differ, where null counts as different from any
            /// non-null value, replaces the SQL cache with an empty one of the same capacity and
            /// returns true.
            /// </summary>
            private bool checkForChange(IndexedProperties props1, IndexedProperties props2)
            {
                EnumerationGlue p = ((PropertiesGlue)props1).propertyNames();
    
                while (p.hasMoreElements())
                {
                    String key = (String)p.nextElement();
                    // Find our normalizer switch.
                    if (key.IndexOf("introscope.agent.sqlagent.normalizer") >= 0)
                    {
                        String val1 = props1.getTrimmedProperty(key);
                        String val2 = props2.getTrimmedProperty(key);
                        if (val1 != null)
                        {
                            if (!val1.Equals(val2))
                            {
                                // Replacing the cache drops every normalized string produced under
                                // the old normalizer settings.
                                fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
                                return true;
                            }
                        }
                        else
                        {
                            if (val2 != null)
                            {
                                fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
                                return true;
                            }
                        }

                    }
                }
                return false;
            }
        }
        /// <summary>
        /// Gives each thread its own empty connection-name map on first access.
        /// </summary>
        internal class AnonymousThreadLocalGlue : ThreadLocalGlue
        {
            protected override Object initialValue()
            {
                return new WeakIdentityHashMap();
            }
        }
    }
}
