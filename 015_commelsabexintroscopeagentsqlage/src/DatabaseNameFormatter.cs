/*
 * Resolves the {database}, {commandtype}, {sql} and {url} tokens of a metric name from the traced
 * ADO.NET object, and exposes the same lookups as static helpers that the SQL tracers call
 * directly. The traced object may be a connection, a command or a transaction; each is reduced to
 * a connection, while command type and SQL need a command itself. The database name comes from the
 * connection's Database property or, failing that, from parsing the connection string, and
 * connection strings are cached per thread and in a shared locked map. Normalized SQL is kept in a
 * shared 1000-entry cache that a configuration listener replaces whenever any normalizer property
 * changes.
 */
using System;
using System.Data;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.util.properties;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace.parameter;

namespace com.melsabex.introscope.agent.sqlagent
{

    public sealed class DatabaseNameFormatter: INameFormatter
    {

        /**
        * Special placeholder tokens.
        *
        */
        public const string kDatabasePlaceHolder = "{database}";
        public const string kCommandTypePlaceHolder = "{commandtype}";
        public const string kNormalizedSQLPlaceHolder = "{sql}";
        public const string kUrlPlaceHolder = "{url}";

        /**
         * Constants used within Connection String
         *
         **/

        private const string kServiceName = "service_name";
        private const string kServiceNameAlt1= "sid";
        private const string kHostName = "host";
        private const string kPort = "port";
        private const string kStopMarker = ")";
        private const string kEqualsChar = "=";

        private const string kDatasource = "data source";
        private const string kSemiColonChar = ";";

        private readonly IModuleFeedbackChannel fFeedback;
        private readonly SQLAgentConfiguration fConfiguration;
        /// <summary>
        /// Keyed by trimmed command text. Every get and put holds fCacheLock, and the listener
        /// swaps in a new empty instance instead of clearing this one.
        /// </summary>
        private static NonSyncLRUCache fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
        /**
         * Synchronization lock for the above map.
         *
         */
        private readonly static object fCacheLock = new Object();

        /// <summary>
        /// Static but set by every constructor, so the most recently built formatter's agent
        /// supplies it. formatConnectionString uses it, so a formatter must have been constructed
        /// before a connection string is parsed.
        /// </summary>
        private static IStringLocalizer fLocalizer;
        private string fSqlNormalizerName;

        private IAgent fAgent;

        private IConfigurationListener fListener;


        /// <summary>
        /// Shared connection-string cache keyed by connection object; every access locks on the map
        /// itself.
        /// </summary>
        private static WeakIdentityHashMap sConnectionStringCache = new WeakIdentityHashMap();
        /// <summary>
        /// Returns the calling thread's map, created on first use by AnonymousThreadLocalGlue, so
        /// it is read and written without a lock.
        /// </summary>
        private static WeakIdentityHashMap getConnectionStringCacheThreadLocal() {
            return (WeakIdentityHashMap) sConnectionStringCacheThreadLocal.getValue();
        }
        public static ThreadLocalGlue sConnectionStringCacheThreadLocal = new AnonymousThreadLocalGlue();

        internal class AnonymousThreadLocalGlue : ThreadLocalGlue
        {
           protected override Object initialValue() {
              return new WeakIdentityHashMap();
           }
        }

        /// <summary>
        /// Snapshot of the agent properties last seen by the listener; each new set is compared
        /// against it.
        /// </summary>
        private IndexedProperties fProps;

        /// <summary>
        /// Each formatter instance registers its own listener with the agent, and all of them act
        /// on the same static SQL cache.
        /// </summary>
        public DatabaseNameFormatter(IAgent agent)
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
        /// Tokens are replaced in a fixed order, each only if present. The SQL length limit is read
        /// from configuration on every call, so a change applies to the next name formatted.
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
                    int maxLength = fConfiguration.getNormalizedMaxSQLLength();
                    name = StringUtils.replace(name, kNormalizedSQLPlaceHolder, getNormalizedSQL(fFeedback, data, maxLength));
                }

                if (name.IndexOf(kUrlPlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kUrlPlaceHolder, getDatabaseConnectionString(fFeedback, data));
                }

            }
            return name;
        }
        /// <summary>
        /// Reduces the traced object to a connection. For a transaction, the connection recorded by
        /// TransactionToConnectionMappingTracer wins; the transaction's own Connection is used only
        /// when none was recorded. Any other type, or null, is logged and yields null.
        /// </summary>
        private static IDbConnection getConnection(IModuleFeedbackChannel feedback, Object tracedObject)
        {
            if (tracedObject != null)
            {
                if (tracedObject is IDbConnection)
                {
                    return (IDbConnection) tracedObject;
                }
                else if (tracedObject is IDbCommand)
                {
                    return ((IDbCommand) tracedObject).Connection;
                }
                else if (tracedObject is IDbTransaction)
                {
                    IDbConnection connection = TransactionToConnectionMappingTracer.getConnection((IDbTransaction) tracedObject);
                    if(connection == null) {
                        return ((IDbTransaction) tracedObject).Connection;
                    }
                    else {
                        return connection;
                    }
                }
                else {
                    feedback.debug("[DatabaseNameFormatter] unexpected traced object type: " + tracedObject.GetType().ToString());
                }
            }
            else {
                feedback.debug("[DatabaseNameFormatter] traced object is null");
            }
            return null;
        }

        /// <summary>
        /// The name is stored in the invocation data under "DatabaseName", so a later lookup for
        /// the same invocation, from another token or tracer, skips the connection work.
        /// </summary>
        public static String getDatabaseName(IModuleFeedbackChannel feedback, InvocationData data)
        {
            // first look for the value in invocation data, since it's a per-thread info.
            // if not available, do the normal tracing of the Connection.

            String dbName = (String) data.get_Renamed("DatabaseName");
            if(dbName == null) {
                IDbConnection connection = getConnection(feedback, data.getInvocationObject());
                dbName = getDatabaseName(feedback, connection);
                // set the value in invocation data for reuse.
                data.put("DatabaseName", dbName);
            }
            return dbName;
        }

        /// <summary>
        /// Returns null when the traced object yields no connection.
        /// </summary>
        public static String getDatabaseConnectionString(IModuleFeedbackChannel feedback, InvocationData data)
        {
            IDbConnection connection = getConnection(feedback, data.getInvocationObject());
            if (connection == null) {
                return null;
            }
            return getDatabaseConnectionString(feedback, connection);
        }


        /// <summary>
        /// Looks in three places in order: this thread's map without a lock, then the shared map
        /// under its lock, then the connection's ConnectionString. A value found in the shared map
        /// is copied into the thread map. A value read from the connection goes into both maps. A
        /// null connection string is never cached, so it is read again on each call.
        /// </summary>
        public static String getDatabaseConnectionString(IModuleFeedbackChannel feedback, IDbConnection connection)
        {

            String connectionString = (String) getConnectionStringCacheThreadLocal().get_Renamed(connection);

            //Lookup in the cache if we find a valid connectionString then cache it in thread Local
            if(connectionString == null){
                lock(sConnectionStringCache) {
                    connectionString = (String) sConnectionStringCache.get_Renamed(connection);
                    if(connectionString != null) {
                       getConnectionStringCacheThreadLocal().put(connection, connectionString);
                    }
                }
            }

            //The connectionString is not found in thread Local or Cache lets put this in Cache and thread Local
            if(connectionString == null) {
                    connectionString = connection.ConnectionString;
                    if(connectionString != null) {
                       getConnectionStringCacheThreadLocal().put(connection, connectionString);
                       lock(sConnectionStringCache) {
                           sConnectionStringCache.put(connection, connectionString);
                       }

                    }
            }

            feedback.debug("[DatabaseNameFormatter]ConnectionString available:" + (connectionString != null));
            return connectionString;
        }

        /// <summary>
        /// Lowercases the whole string before matching, so keys are found in any case, but the
        /// returned name is lowercase too. "host" counts only as a key followed by "="; the other
        /// keys are plain substring searches, so "sid" or "port" inside another word or value also
        /// matches.
        /// </summary>
        private static String formatConnectionString(IModuleFeedbackChannel feedback, String connectionString)
        {
            // Missing parts stay empty rather than null, so the template below always gets three
            // strings.
            String serviceName = String.Empty;
            String hostName = String.Empty;
            String port = String.Empty;
            String ConnectionStringDBName = String.Empty;
            // Set once any of service_name, sid, host or port is found. It selects the template
            // path over the data source path.
            Boolean searchSubString = false;

            if(connectionString != null)
            {
                connectionString = connectionString.ToLower();
                try
                {
                    /*
                    * Parse the connectionString to retrieve Host, Port & ServiceName
                    * These properties are SPECIFIC to Oralce URL
                    * sample url ="data source = example.test.net:1521/exa;user id=test;password=11111;min pool size=30"
                    */
                    int startPositionServiceName = connectionString.IndexOf(kServiceName);
                    // sid is used only when service_name is absent, because of the else-if below.
                    int startPositionServiceNameAlt1 = connectionString.IndexOf(kServiceNameAlt1);
                    int startPositionHostName = CancelableDatabaseNameFormatter.indexOfKey(connectionString, kHostName);
                    int startPositionPort = connectionString.IndexOf(kPort);
                    int subStringEndPosition;

                    if (startPositionServiceName >= 0)
                    {
                        // Each value runs from just after its key to the next ')' or the end of
                        // the string, with '=' removed and spaces trimmed. Example:
                        // "(connect_data=(service_name=orcl))" yields "=orcl" and then "orcl".
                        if ((subStringEndPosition = connectionString.IndexOf(kStopMarker, startPositionServiceName)) < 0)
                        {
                            subStringEndPosition = connectionString.Length;
                        }
                        serviceName = connectionString.Substring(startPositionServiceName + kServiceName.Length,
                            subStringEndPosition - startPositionServiceName - kServiceName.Length);
                        serviceName = serviceName.Replace(kEqualsChar, string.Empty).Trim();
                        searchSubString = true;
                    }
                    else if (startPositionServiceNameAlt1 >= 0)
                    {
                        int serviceNameAlt1EndPosition;
                        if ((serviceNameAlt1EndPosition = connectionString.IndexOf(kStopMarker, startPositionServiceNameAlt1)) < 0)
                        {
                            serviceNameAlt1EndPosition = connectionString.Length;
                        }
                        serviceName = connectionString.Substring(startPositionServiceNameAlt1 + kServiceNameAlt1.Length,
                            serviceNameAlt1EndPosition - startPositionServiceNameAlt1 - kServiceNameAlt1.Length);
                        serviceName = serviceName.Replace(kEqualsChar, string.Empty).Trim();
                        searchSubString = true;
                    }
                    if (startPositionHostName >= 0)
                    {
                        int hostNameEndPosition;
                        if ((hostNameEndPosition = connectionString.IndexOf(kStopMarker, startPositionHostName)) < 0)
                        {
                            hostNameEndPosition = connectionString.Length;
                        }
                        // The host value also ends at a ';' that comes before the ')'. Example:
                        // "host=db1;port=1521" gives "=db1" and then "db1".
                        int hostSemiColonPosition = connectionString.IndexOf(kSemiColonChar, startPositionHostName);
                        if (hostSemiColonPosition >= 0 && hostSemiColonPosition < hostNameEndPosition)
                        {
                            hostNameEndPosition = hostSemiColonPosition;
                        }
                        hostName = connectionString.Substring(startPositionHostName + kHostName.Length, hostNameEndPosition - startPositionHostName - kHostName.Length);
                        hostName = hostName.Replace(kEqualsChar, string.Empty).Trim();
                        searchSubString = true;
                    }
                    // Unlike the host, the port value stops only at ')' or the end of the string.
                    // In "host=db1;port=1521" it is "1521".
                    if (startPositionPort >= 0)
                    {
                        int portEndPosition;
                        if ((portEndPosition = connectionString.IndexOf(kStopMarker, startPositionPort)) < 0)
                        {
                            portEndPosition = connectionString.Length;
                        }
                        port = connectionString.Substring(startPositionPort + kPort.Length, portEndPosition - startPositionPort - kPort.Length);
                        port = port.Replace(kEqualsChar, string.Empty).Trim();
                        searchSubString = true;
                    }


                    /*
                    * Manipulate the connectionString to extract database name.
                    * Additional checks can be added to get different type of connection name, in case of Oracle
                    * client this information can come from tnsnames.ora.
                    *
                    */

                    if (!searchSubString)
                    {
                        // Used only when no service_name, sid, host or port key was found.
                        // Example: the sample above has none of them, so "data source" is taken up
                        // to the first ';', giving " = example.test.net:1521/exa" and then
                        // "example.test.net:1521/exa".
                        int dataSourceStartPosition = connectionString.IndexOf(kDatasource);
                        if (dataSourceStartPosition >= 0)
                        {
                            int dataSourceEndPosition;
                            if ((dataSourceEndPosition = connectionString.IndexOf(kSemiColonChar, dataSourceStartPosition)) < 0)
                            {
                                dataSourceEndPosition = connectionString.Length;
                            }

                            String ConnectionStr = connectionString.Substring(dataSourceStartPosition + kDatasource.Length, dataSourceEndPosition - dataSourceStartPosition - kDatasource.Length);
                            ConnectionStr = ConnectionStr.Replace(kEqualsChar, string.Empty).Trim();
                            ConnectionStringDBName = ConnectionStr;
                        }
                    }
                    else
                    {
                        // Service name, host and port are placed into the localized default
                        // template, and every '=' in the result is then removed.
                        ConnectionStringDBName = fLocalizer.IStringLocalizer_getFormattedLocalizedString(
                              "Agent_SQL_Backend_Dotnet_Default_Template", serviceName.Trim(), hostName.Trim(), port.Trim());
                        ConnectionStringDBName = ConnectionStringDBName.Replace(kEqualsChar, string.Empty).Trim();
                    }

                }
                catch (ArgumentOutOfRangeException e)
                {
                    // An ArgumentOutOfRangeException from the Substring arithmetic is logged and
                    // gives an empty string, the same result as a null connection string.
                    feedback.verbose("[DatabaseNameFormatter] ArgumentOutofRangeException occured while formatting connection string");
                    feedback.debug(e.StackTrace);
                    return string.Empty;
                }

            }
            else
            {
                feedback.debug("[DatabaseNameFormatter] Connection.ConnectionString returned null. Unable to obtain database name");
                return string.Empty;
            }

            return ConnectionStringDBName;
        }

        /// <summary>
        /// A non-empty Database property wins, and the connection string is not consulted.
        /// Otherwise the connection string is parsed by formatConnectionString. An empty result and
        /// a null connection both return the literal "Unknown Database".
        /// </summary>
        public static String getDatabaseName(IModuleFeedbackChannel feedback, IDbConnection connection)
        {
            if (connection != null) {
                String dbName = connection.Database;
                if(dbName != null && !dbName.Equals(String.Empty)) {
                    return CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(dbName);
                }
                else {
                    String url = getDatabaseConnectionString(feedback, connection);
                    url = formatConnectionString(feedback, url);
                    url = CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(url);
                    if(url == String.Empty)
                    {
                        feedback.debug("[DatabaseNameFormatter] Connection.ConnectionString was empty. Unable to obtain database name");
                        return "Unknown Database";
                    }
                    else
                    {
                        return url;
                    }
                }
            }
            else {
                feedback.debug("[DatabaseNameFormatter] Connection object is null. Unable to obtain database name");
                // just to make sure we don't get null
                return "Unknown Database";
            }
        }

        /// <summary>
        /// Only an IDbCommand traced object is accepted. Anything else, including a connection, is
        /// logged and gives null.
        /// </summary>
        private static IDbCommand getCommand(IModuleFeedbackChannel feedback, InvocationData data)
        {
            Object tracedObject = data.getInvocationObject();
            if (tracedObject != null) {
                if (tracedObject is IDbCommand) {
                    return (IDbCommand) tracedObject;
                }
                else {
                    feedback.debug("[DatabaseNameFormatter] traced object is not an instance of IDbCommand");
                }
            }
            else {
                feedback.debug("[DatabaseNameFormatter] traced object is null");
            }
            return null;
        }

        public static String getCommandType(IModuleFeedbackChannel feedback, InvocationData data)
        {
            IDbCommand command = getCommand(feedback, data);
            return getCommandType(feedback, command);
        }

        /// <summary>
        /// Maps the ADO.NET CommandType to the labels that ExecuteCommandTracer looks up:
        /// StoredProcedure to "Stored Procedures", TableDirect to "Table Access", and Text to
        /// "Prepared" or "Dynamic" depending on PrepareCommandTracer.isPrepared. A null command or
        /// any other type stays "Unknown".
        /// </summary>
        public static String getCommandType(IModuleFeedbackChannel feedback, IDbCommand command)
        {
            String commandType = "Unknown";
            if(command != null) {
                CommandType cmdType = command.CommandType;
                if (CommandType.StoredProcedure.Equals(cmdType)) {
                    commandType = "Stored Procedures";
                }
                else if (CommandType.TableDirect.Equals(cmdType)) {
                    commandType = "Table Access";
                }
                else if (CommandType.Text.Equals(cmdType)) {
                    if(PrepareCommandTracer.isPrepared(command)) {
                        commandType = "Prepared";
                    }
                    else {
                        commandType = "Dynamic";
                    }
                }
                else {
                    feedback.debug("[DatabaseNameFormatter] unknown CommandType: " + cmdType);
                }
            }
            else {
                feedback.debug("[DatabaseNameFormatter] command is null");
            }
            return commandType;
        }

        public static String getNormalizedSQL(IModuleFeedbackChannel feedback, InvocationData data, int maxLength)
        {
            IDbCommand command = getCommand(feedback, data);
            return getNormalizedSQL(feedback, command, maxLength);
        }

        /// <summary>
        /// Returns the literal "null" when the command is null or its trimmed text is null or
        /// empty. Surrounding whitespace does not change the cache key, so " select 1 " and "select
        /// 1" share one entry.
        /// </summary>
        public static String getNormalizedSQL(IModuleFeedbackChannel feedback, IDbCommand command, int maxLength)
        {

            if(command != null) {
                String sql = command.CommandText;
                if(sql != null) {
                    sql = sql.Trim();
                }
                if(sql != null && !sql.Equals(String.Empty)) {
                    String normSQL = null;
                    lock(fCacheLock) {
                        normSQL = (String) fSqlToNormalizedSqlCache.get_Renamed(sql);
                    }

                    // The lock is released while normalizing, so two threads missing the same text
                    // may both normalize it and both put; the later put replaces the earlier
                    // entry.
                    if(normSQL == null) {
                        normSQL = StatementNormalizer.normalizeSQL(sql, maxLength);
                        lock(fCacheLock) {
                            fSqlToNormalizedSqlCache.put(sql,normSQL);
                        }
                    }
                    return normSQL;
                }
                else {
                    feedback.debug("[DatabaseNameFormatter] IDbCommand.CommandText is null or empty");
                }
            }
            else {
                feedback.debug("[DatabaseNameFormatter] command is null");
            }
            return "null";
        }

        /// <summary>
        /// Listens for configuration changes and drops the normalized SQL cache when any property
        /// whose name contains the normalizer prefix differs between the old and new sets.
        /// </summary>
        private class AnonymousClassIConfigurationListener : IConfigurationListener
        {
            DatabaseNameFormatter parent;
            public AnonymousClassIConfigurationListener(DatabaseNameFormatter parent) {
            this.parent = parent;
            }

            /// <summary>
            /// The first pass walks the old names, catching changed or removed normalizer
            /// properties; if it finds none, the second pass walks the new names to catch added
            /// ones. Example: a normalizer property present only in the new set is skipped by the
            /// first walk. In the second walk it gives a non-null prop1 against a null prop2, which
            /// resets the cache.
            /// </summary>
            public void onChange(IndexedProperties props) {
                 Boolean changed = checkForChange(parent.fProps, props);

                 if (!changed) {
                    checkForChange(props, parent.fProps);
                 }
            // The new set becomes the baseline whether or not the cache was reset.
            parent.fProps = props;
            }

            /// <summary>
            /// Enumerates props1 through PropertiesGlue, so it expects that concrete type. A name
            /// counts when it contains "introscope.agent.sqlagent.normalizer" anywhere; values are
            /// compared after trimming, and the method returns at the first difference.
            /// </summary>
            private Boolean checkForChange(IndexedProperties props1, IndexedProperties props2) {
            PropertiesGlue p1 = (PropertiesGlue)props1;
            EnumerationGlue e = p1.propertyNames();
                while (e.hasMoreElements()) {
                    String name = (String) e.nextElement();
                    if (name.IndexOf("introscope.agent.sqlagent.normalizer") >= 0) {
                        String prop1 = props1.getTrimmedProperty(name);
                        String prop2 = props2.getTrimmedProperty(name);
                        if(prop1 != null) {
                            if(!prop1.Equals(prop2)) {
                                 // Replacing the field gives a fresh empty cache with the same
                                 // capacity of 1000.
                                 DatabaseNameFormatter.fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
                                return true;
                            }
                        } else if( prop2 != null ) {
                            DatabaseNameFormatter.fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
                            return true;
                        }
                    }
                }
                return false;
            }
        }
    }
}
