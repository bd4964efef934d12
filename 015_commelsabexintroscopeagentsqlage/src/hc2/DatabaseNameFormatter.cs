/*
 * Resolves the database name, command type and normalized SQL for traced ADO.NET connections,
 * commands and transactions, and adds a server-name parameter to the invocation.
 * INameFormatter_format registers this object once per invocation as the parameter callback, then
 * replaces {database}, {commandtype} and {sql}. Database names come from IDbConnection.Database,
 * or, when that is empty, from the connection string as parsed by formatConnectionString and
 * cached per connection. Normalized SQL is cached by command text in a shared 1000-entry LRU
 * cache, which a configuration listener replaces whenever a normalizer property changes.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.adt;
using com.melsabex.util.text;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace.parameter;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
    public sealed class DatabaseNameFormatter : INameFormatter, IInvocationDataParameterCallback
    {
        public const string kDatabasePlaceHolder = "{database}";
        public const string kCommandTypePlaceHolder = "{commandtype}";
        public const string kNormalizedSQLPlaceHolder = "{sql}";

        private const string kServiceName = "service_name";
        private const string kServiceNameAlt1 = "sid";
        private const string kHostName = "host";
        private const string kPort = "port";
        private const string kStopMarker = ")";
        private const string kEqualsChar = "=";
        private const string kDatasource = "data source";
        private const string kSemiColonChar = ";";

        private readonly IModuleFeedbackChannel fFeedback;
        readonly private SQLAgentConfiguration fConfiguration;
        
        /// <summary>
        /// Shared by all instances and static methods, with get and put guarded by fCacheLock. The
        /// listener replaces the whole object rather than clearing it.
        /// </summary>
        private static NonSyncLRUCache fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
        private static readonly object fCacheLock = new object();

        /// <summary>
        /// Static but assigned in every constructor, so the static formatConnectionString can build
        /// its template-based name only after an instance has been constructed.
        /// </summary>
        private static IStringLocalizer fLocalizer;
        private string fSqlNormalizerName;

        private IAgent fAgent;
        private IConfigurationListener fListener;

        /// <summary>
        /// Shared cache from connection object to formatted connection string, locked on itself.
        /// The per-thread maps in front of it let repeat lookups on one thread skip the lock.
        /// </summary>
        private static readonly WeakIdentityHashMapForDotnet sConnectionStringCache = new WeakIdentityHashMapForDotnet();
        /// <summary>
        /// Each thread gets its own empty map on first use, through
        /// AnonymousThreadLocalGlue.initialValue.
        /// </summary>
        public static ThreadLocalGlue sConnectionStringCacheThreadLocal = new AnonymousThreadLocalGlue();

        private static WeakIdentityHashMapForDotnet getConnectionStringCacheThreadLocal()
        {
            return (WeakIdentityHashMapForDotnet)sConnectionStringCacheThreadLocal.getValue();
        }

        internal class AnonymousThreadLocalGlue : ThreadLocalGlue
        {
            protected override object initialValue()
            {
                return new WeakIdentityHashMapForDotnet();
            }
        }
        
        // Indexed Properties
        private IndexedProperties fProps;


        /// <summary>
        /// Marker stored in the invocation data under the callback key; only its presence matters.
        /// </summary>
        private Object DUMMY = new Object();

        /// <summary>
        /// Keeps the agent's current indexed properties as the baseline that the registered
        /// listener compares against when normalizer settings change.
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


        public string INameFormatter_format(string name, InvocationData data)
        {
            // The marker key makes registration happen once per invocation, even when format runs
            // for several names.
            object callbackRequestReceived = data.get("DataBaseNameformatter_parameter_callbackKey");
            if (callbackRequestReceived == null)
            {
                data.setParameterCallback(this);
                data.put("DataBaseNameformatter_parameter_callbackKey", DUMMY);
            }

            if (name != null)
            {
                // Each placeholder costs a lookup only when it appears; a template holding only
                // {sql}, for example, never reads the connection.
                if (name.IndexOf(kDatabasePlaceHolder, 0) >= 0)
                {
                    if (fConfiguration.isToLowercaseDBName())
                    {
                        name = StringUtils.replace(name, kDatabasePlaceHolder, DatabaseNameFormatter.getDatabaseName(fFeedback, data).ToLower());
                    }
                    else
                    {
                        name = StringUtils.replace(name, kDatabasePlaceHolder, DatabaseNameFormatter.getDatabaseName(fFeedback, data));
                    }

                }
                if (name.IndexOf(kCommandTypePlaceHolder, 0) >= 0)
                {
                    name = StringUtils.replace(name, kCommandTypePlaceHolder, DatabaseNameFormatter.getCommandType(fFeedback, data));
                }
                if (name.IndexOf(kNormalizedSQLPlaceHolder, 0) >= 0)
                {
                    int normalizedMaxSQLLength = fConfiguration.getNormalizedMaxSQLLength();
                    name = StringUtils.replace(name, kNormalizedSQLPlaceHolder, DatabaseNameFormatter.getNormalizedSQL(fFeedback, data, normalizedMaxSQLLength));
                }
            }
            return name;
        }


        /// <summary>
        /// Finds the connection by traced-object type: the connection itself, or a command's
        /// Connection. For a transaction, it uses the connection recorded by
        /// TransactionToConnectionMappingTracer, falling back to the transaction's own Connection
        /// when none was recorded. Any other type, or null, logs a debug message and returns null.
        /// </summary>
        private static IDbConnection getConnection(IModuleFeedbackChannel feedback, Object tracedObject)
        {
            if (tracedObject != null)
            {
                if (tracedObject is IDbConnection)
                {
                    return (IDbConnection)tracedObject;
                }
                if (tracedObject is IDbCommand)
                {
                    return ((IDbCommand)tracedObject).Connection;
                }
                if (tracedObject is IDbTransaction)
                {
                    IDbConnection cnn = TransactionToConnectionMappingTracer.getConnection((IDbTransaction)tracedObject);
                    if (cnn == null)
                    {
                        return ((IDbTransaction)tracedObject).Connection;
                    }
                    return cnn;
                }
                feedback.debug("[DatabaseNameFormatter] unexpected traced object type: " + tracedObject.GetType().ToString());
            }
            else
            {
                feedback.debug("[DatabaseNameFormatter] traced object is null");
            }
            return null;
        }

        public static String getDatabaseName(IModuleFeedbackChannel feedback, InvocationData data)
        {
            IDbConnection cnn = getConnection(feedback, data.getInvocationObject());
            return getDatabaseName(feedback, cnn);
        }


        private class ConnectionInfo
        {
            private readonly string servieName;
            private readonly string hostName;
            private readonly string SqlServerName;
            private readonly string SqlServerPort;
        }

        /// <summary>
        /// Scans the connection string for the service name, host and port, or else for the 
        /// data source, and builds a database name from them.
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        /// <returns>Database name</returns>
        private static string formatConnectionString(IModuleFeedbackChannel feedback, string connectionString)
        {
            #region Format Connection String

            // All parts start empty, so a part that is not found contributes an empty string to
            // the template.
            string servieName = string.Empty;
            string hostName = string.Empty;
            string SqlServerName = string.Empty;
            string SqlServerPort = string.Empty;
            string formattedConnectionStr = string.Empty;

            bool foundNewStrings = false;
            
            if (connectionString != null)
            {
                // Lowercased so the keyword searches match regardless of case; the extracted
                // values are therefore lowercase too.
                connectionString = connectionString.ToLower();

		        try {
                    #region Try to find database name using service name built from Host, Port & SID.
                    // service_name takes precedence over sid; only one of the two is read.
                    int iserviceName = connectionString.IndexOf("service_name");
                    int iserviceName_alt1 = connectionString.IndexOf("sid");

                    // Each part is the text after its keyword up to the next ")" or the end of the
                    // string, with every "=" removed and then trimmed. Example:
                    // "(host=db1)(port=1521)(service_name=orcl)" gives hostName "db1",
                    // SqlServerPort "1521" and servieName "orcl".
                    if (iserviceName >= 0)
                    {
                        int iNextParenthesis = connectionString.IndexOf(")", iserviceName);
                        if (iNextParenthesis < 0)
                        {
                            iNextParenthesis = connectionString.Length;
                        }
                        servieName = connectionString.Substring(iserviceName + "service_name".Length, iNextParenthesis - iserviceName - "service_name".Length);
                        servieName = servieName.Replace("=", string.Empty).Trim();

                        foundNewStrings = true;
                    }
                    else if (iserviceName_alt1 >= 0)
                    {
                        int iNextParenthesis_alt1 = connectionString.IndexOf(")", iserviceName_alt1);
                        if (iNextParenthesis_alt1 < 0)
                        {
                            iNextParenthesis_alt1 = connectionString.Length;
                        }
                        servieName = connectionString.Substring(iserviceName_alt1 + "sid".Length, iNextParenthesis_alt1 - iserviceName_alt1 - "sid".Length);
                        servieName = servieName.Replace("=", string.Empty).Trim();

                        foundNewStrings = true;
                    }

                    int ihostName = connectionString.IndexOf("host");
                    // Skips a "host" preceded by a letter or digit, so "localhost" or "myhost" is
                    // not taken as the keyword. The search moves on until a match starts a word,
                    // sits at index 0, or none remain (-1).
                    while (ihostName > 0 && char.IsLetterOrDigit(connectionString[ihostName - 1]))
                    {
                        ihostName = connectionString.IndexOf("host", ihostName + 1);
                    }
                    if (ihostName >= 0)
                    {
                        int iNextParenthesis = connectionString.IndexOf(")", ihostName);
                        if (iNextParenthesis < 0)
                        {
                            iNextParenthesis = connectionString.Length;
                        }
                        hostName = connectionString.Substring(ihostName + "host".Length, iNextParenthesis - ihostName - "host".Length);
                        hostName = hostName.Replace("=", string.Empty).Trim();

                        foundNewStrings = true;
                    }

                    int iport = connectionString.IndexOf("port");
                    if (iport >= 0)
                    {
                        int iNextParenthesis = connectionString.IndexOf(")", iport);
                        if (iNextParenthesis < 0)
                        {
                            iNextParenthesis = connectionString.Length;
                        }
                        SqlServerPort = connectionString.Substring(iport + "port".Length, iNextParenthesis - iport - "port".Length);
                        SqlServerPort = SqlServerPort.Replace("=", string.Empty).Trim();

                        foundNewStrings = true;
                    }

                    // The data source is used only when none of service_name, sid, host or port
                    // was found, so an Oracle descriptor given as the data source still takes the
                    // template path. Example: "data source=srv01;initial catalog=sales" gives
                    // "srv01".
                    if (!foundNewStrings)
                    {
                        int iDataSource = connectionString.IndexOf("data source");
                        if (iDataSource >= 0)
                        {
                            int iNextSemicolon = connectionString.IndexOf(";", iDataSource);
                            if (iNextSemicolon < 0)
                            {
                                iNextSemicolon = connectionString.Length;
                            }
                            string dsToParse = connectionString.Substring(iDataSource + "data source".Length, iNextSemicolon - iDataSource - "data source".Length);
                            dsToParse = dsToParse.Replace("=", string.Empty).Trim();

                          
                            formattedConnectionStr = dsToParse; 
                        }
                    }
                    else
                    {
                            // The three parts fill the localized template
                            // Agent_SQL_Backend_Dotnet_Default_Template, and any "=" left in the
                            // result is removed.
                            formattedConnectionStr = fLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_SQL_Backend_Dotnet_Default_Template", servieName.Trim(), hostName.Trim(), SqlServerPort.Trim());
                            formattedConnectionStr = formattedConnectionStr.Replace("=", string.Empty).Trim();
                    }
                        #endregion
                } 
                catch (ArgumentOutOfRangeException e)
                {
				    // A substring outside the string's bounds is logged, and an empty name is
				    // returned.
				    feedback.verbose("[DatabaseNameFormatter] ArgumentOutofRangeException occured while formatting connection string--> "+connectionString);
				    feedback.debug(e.StackTrace);
                    return string.Empty;
                }
            }
		        else
		        {
			        // A null connection string also yields an empty name, which getDatabaseName
			        // turns into "Unknown Database".
			        feedback.debug("[DatabaseNameFormatter] Connection.ConnectionString returned null. Unable to obtain database name");
			        return string.Empty;
		        }

            #endregion

            return formattedConnectionStr;
        }
        
        /// <summary>
        /// On a miss in both caches, parses connection.ConnectionString and passes the result
        /// through CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces. A
        /// non-null result is stored in both maps. An empty result is stored too, so such a
        /// connection keeps returning it from the cache.
        /// </summary>
        private static string GetCachedFormattedConnString(IModuleFeedbackChannel feedback, IDbConnection connection)
        {
            String formattedConnectionStr = Cast.As<string>(getConnectionStringCacheThreadLocal().get(connection));
            if (formattedConnectionStr == null)
            {
                lock (sConnectionStringCache)
                {
                    formattedConnectionStr = Cast.As<string>(sConnectionStringCache.get(connection));
                    if (formattedConnectionStr != null)
                    {
                        getConnectionStringCacheThreadLocal().put(connection, formattedConnectionStr);
                    }
                }
            }


            if (formattedConnectionStr == null)
            {
                string connStr = connection.ConnectionString;
                formattedConnectionStr = formatConnectionString(feedback, connStr);
                formattedConnectionStr = CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(formattedConnectionStr);
                if (formattedConnectionStr != null)
                {
                    getConnectionStringCacheThreadLocal().put(connection, formattedConnectionStr);
                    lock (sConnectionStringCache)
                    {
                        sConnectionStringCache.put(connection, formattedConnectionStr);
                    }
                }
            }

            return formattedConnectionStr;
        }


        /// <summary>
        /// Prefers the provider's Database property and parses the connection string only when that
        /// is null or empty. Every failure path returns "Unknown Database" rather than null.
        /// </summary>
        public static String getDatabaseName(IModuleFeedbackChannel feedback, IDbConnection connection)
        {
            if (connection != null)
            {
                try
                {
                    string dbName = connection.Database;

                    if (dbName != null && !dbName.Equals(String.Empty))
                        return CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(dbName);

                    //Connection object like Oracle.ManagedDataAccess.Client returns empty string
                    else
                    {
                        string formattedConnectionStr = GetCachedFormattedConnString(feedback, connection);

                        // An empty formatted string, from a null connection string or a parse
                        // failure, maps to "Unknown Database".
                        if (formattedConnectionStr == string.Empty)
                        {
                            feedback.debug("[DatabaseNameFormatter] Connection.ConnectionString was empty. Unable to obtain database name");
                            return "Unknown Database";
                        }
                        else
                        {
                            return formattedConnectionStr;
                        }
                    }
                }
                catch (InvalidOperationException e)
                {
                    feedback.warn("[DatabaseNameFormatter] System.InvalidOperationException occured while trying to obtain name from database connection. Default database name to Unknown Database");
                    feedback.debug(e.StackTrace);
                    return "Unknown Database";
                }
            }
            else
            {
                feedback.debug("[DatabaseNameFormatter] Connection object is null. Unable to obtain database name");
                return "Unknown Database";
            }
        }


        


        /// <summary>
        /// Returns null, after a debug message, when the traced object is null or not an
        /// IDbCommand.
        /// </summary>
        public static IDbCommand getCommand(IModuleFeedbackChannel feedback, InvocationData data)
        {
            Object invocationObject = data.getInvocationObject();
            if (invocationObject != null)
            {
                if (invocationObject is IDbCommand)
                {
                    return (IDbCommand)invocationObject;
                }
                feedback.debug("[DatabaseNameFormatter] traced object is not an instance of IDbCommand");
            }
            else
            {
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
        /// Maps CommandType to a label: StoredProcedure to "Stored Procedures" and TableDirect to
        /// "Table Access". Text becomes "Prepared" when PrepareCommandTracer.isPrepared reports the
        /// command as prepared, otherwise "Dynamic". A null command or any other value keeps
        /// "Unknown".
        /// </summary>
        public static String getCommandType(IModuleFeedbackChannel feedback, IDbCommand command)
        {
            String result = ("Unknown");
            if (command != null)
            {
                CommandType commandType = command.CommandType;
                if (System.Data.CommandType.StoredProcedure.Equals(commandType))
                {
                    result = ("Stored Procedures");
                }
                else if (System.Data.CommandType.TableDirect.Equals(commandType))
                {
                    result = ("Table Access");
                }
                else if (System.Data.CommandType.Text.Equals(commandType))
                {
                    if (PrepareCommandTracer.isPrepared(command))
                    {
                        result = ("Prepared");
                    }
                    else
                    {
                        result = ("Dynamic");
                    }
                }
                else
                {
                    feedback.debug("[DatabaseNameFormatter] unknown CommandType: " + commandType);
                }

            }
            else
            {
                feedback.debug("[DatabaseNameFormatter] command is null");
            }
            return (result);
        }

        public static String getNormalizedSQL(IModuleFeedbackChannel feedback, InvocationData data, int maxLength)
        {
            IDbCommand command = getCommand(feedback, data);
            return getNormalizedSQL(feedback, command, maxLength);
        }


        /**
         * Method gets the content of the agent SQL command property
         * and then normalizes.
         */
        public static String getNormalizedSQL(IModuleFeedbackChannel feedback, IDbCommand command, int maxLength)
        {

            if (command != null)
            {
                String cmd = command.CommandText;
                if (cmd != null)
                {
                    cmd = cmd.Trim();
                }
                if (cmd != null && !cmd.Equals(string.Empty))
                {
                    // check cache to see if this sql has already been formatted
                    String result = null;

                    // The lookup and the insert take the lock separately, so two threads missing
                    // on the same text can both normalize it; the later put replaces the earlier
                    // entry.
                    lock (fCacheLock)
                    {
                        result = Cast.As<string>(fSqlToNormalizedSqlCache.get(cmd));
                    }

                    if (result == null)
                    {
                        result = StatementNormalizer.normalizeSQL(cmd, maxLength);

                        // put normalized result in the cache, and return
                        lock (fCacheLock)
                        {
                            fSqlToNormalizedSqlCache.put(cmd, result);
                        }
                    }

                    return (result);
                }
                else
                {
                    feedback.debug("[DatabaseNameFormatter] IDbCommand.CommandText is null or empty");
                }
            }
            else
            {
                feedback.debug("[DatabaseNameFormatter] command is null");
            }
            return ("null");
        }


        /// <summary>
        /// Empties the shared SQL cache; following calls normalize again and refill it.
        /// </summary>
        public static void clearNonSyncLRUCache()
        {
            fSqlToNormalizedSqlCache.clear();
        }


        private class AnonymousClassIConfigurationListener : IConfigurationListener
        {
            private DatabaseNameFormatter parent;
            public AnonymousClassIConfigurationListener(DatabaseNameFormatter myParent)
            {
                parent = myParent;
            }


            /// <summary>
            /// Compares normalizer properties of the stored and new property sets in both
            /// directions. The second pass runs only if the first found nothing and covers keys
            /// present only in the new set. Either pass replaces the SQL cache on a difference, and
            /// the new set always becomes fProps.
            /// </summary>
            public void onChange(IndexedProperties props)
            {
                bool changed = checkForChange(parent.fProps, props);
                if (!changed)
                {
                    checkForChange(props, parent.fProps);
                }
                parent.fProps = props;
            }

            /// <summary>
            /// Walks the names in props1 and compares trimmed values with props2 for each name
            /// containing introscope.agent.sqlagent.normalizer. At the first difference it swaps in
            /// a new empty 1000-entry cache and returns true; a key whose value is null in both
            /// sets counts as unchanged.
            /// </summary>
            private bool checkForChange(IndexedProperties props1, IndexedProperties props2)
            {
                EnumerationGlue propNames = ((PropertiesGlue)props1).propertyNames();
                while (propNames.hasMoreElements())
                {
                    String key = (String)propNames.nextElement();
                    if (key.IndexOf("introscope.agent.sqlagent.normalizer") >= 0)
                    {
                        String prop1Val = props1.getTrimmedProperty(key);
                        String prop2Val = props2.getTrimmedProperty(key);
                        if (prop1Val != null)
                        {
                            if (!prop1Val.Equals(prop2Val))
                            {
                                // Create new cache
                                fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
                                return true;
                            }
                        }
                        else if (prop2Val != null)
                        {
                            // Create new cache
                            fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
                            return true;
                        }
                    }
                }
                return false;
            }

        }

        /// <summary>
        /// Adds ATTR_SqlServerFQDN, taken from the formatted connection string as the text after
        /// the first "_" up to the last ",". Example: "a_srv01,1521" gives indexOfId 2, a last
        /// comma at 7 and size 5, so the value is "srv01". With no comma after that point, the size
        /// is not positive and nothing is added. With no "_", IndexOf gives -1, so the text starts
        /// at 0.
        /// </summary>
        public void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {

            IDbConnection cnn = getConnection(fAgent.IAgent_getModuleFeedback(), data.getInvocationObject());
            // No connection for the traced object means no parameter is added.
            if (cnn == null)
            {
                return;
            }


            string formattedConnectionStr = GetCachedFormattedConnString(fAgent.IAgent_getModuleFeedback(), cnn);

            int indexOfLastComma = formattedConnectionStr.LastIndexOf(",");
            int indexOfId = formattedConnectionStr.IndexOf("_") + 1;

            int FQDNSize = indexOfLastComma - indexOfId;

            if (indexOfId >= 0 && FQDNSize > 0)
            {

                String FQDName = formattedConnectionStr.Substring(indexOfId, FQDNSize);

                parameters.put("ATTR_SqlServerFQDN", FQDName);

            }
           
        }
    }
}
