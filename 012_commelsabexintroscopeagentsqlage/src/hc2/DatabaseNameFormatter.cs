using System;
using System.Data;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.parameter;
using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent.sqlagent.hc2 {
	/// <summary>
	/// The DatabaseNameFormatter is a name formatter Object that can be given to a Tracer Object
	/// to produce 3rd tier database metric names. If the InvocationData Object being sampled
	/// has a parameter that extends DbCommand, I guess this will still work. If not I don't think so.
	/// As with other NameFormatter Objects, the char sequence {family.version} can be found in the metric
	/// name given. 
	/// In addition to the normal replacement values found in NameFormatter, we add these
	/// sequneces in a full database metric name template string "XXX|{database}:{commandType}:{sql}:XXX" to
	/// the name of the database involved, the name of the command type (prepared, dynamic, storedProcedure, or tableAccess)
	/// and the normalized SQL.
	/// <p/>
	/// <seealso cref="melsabex.introscope.agent.trace.NameFormatter"/>
	/// </summary>
	public sealed class DatabaseNameFormatter : INameFormatter, IInvocationDataParameterCallback
	{

		private readonly IModuleFeedbackChannel fFeedback;
		private readonly SQLAgentConfiguration fConfiguration;

		/// <summary>
		/// This cache is shared by every instance and every thread. Each read and write goes
		/// through fCacheLock, apart from clear and the swap done by the configuration listener.
		/// </summary>
		private static NonSyncLRUCache fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
		private static readonly Object fCacheLock = new Object();
		/// <summary>
		/// This is static but set by each constructor, so the last formatter built decides which
		/// localizer formatConnectionString uses.
		/// </summary>
		private static IStringLocalizer fLocalizer;

		private const String kServiceName = "service_name";
		private const String kServiceNameAlt1 = "sid";
		private const String kHostName = "host";
		private const String kPort = "port";
		private const String kStopMarker = ")";
		private const String kEqualsChar = "=";
		private const String kDatasource = "data source";
		private const String kSemiColonChar = ";";
		private String fSqlNormalizerName;

		private IAgent fAgent;
		private IConfigurationListener fListener;
		/// <summary>
		/// Formatted connection strings are keyed by connection identity. A thread-local copy in
		/// front of it lets repeat lookups on the same thread skip the lock.
		/// </summary>
		private static readonly WeakIdentityHashMapForDotnet sConnectionStringCache = new WeakIdentityHashMapForDotnet();
		public static ThreadLocalGlue sConnectionStringCacheThreadLocal = new AnonymousThreadLocalGlue();

		private static WeakIdentityHashMapForDotnet getConnectionStringCacheThreadLocal()
		{
			return (WeakIdentityHashMapForDotnet) sConnectionStringCacheThreadLocal.getValue();
		}
		
		public const String kDatabasePlaceHolder = "{database}";
		private Object DUMMY = new Object();
		
		public const String kCommandTypePlaceHolder = "{commandtype}";
		public const String kNormalizedSQLPlaceHolder = "{sql}";

		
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
		
		public String INameFormatter_format(String name, InvocationData data)
		{
			// The marker makes sure this formatter registers itself as the parameter callback only
			// once per invocation, even when several names are formatted.
			Object s = data.get_Renamed("DataBaseNameformatter_parameter_callbackKey");
			if (s == null)
			{
				data.setParameterCallback(this);
				data.put("DataBaseNameformatter_parameter_callbackKey", DUMMY);
			}
			
			
			if (name != null)
			{

				// Each placeholder is resolved only when it appears in the template, so templates
				// that lack {sql} never pay for normalization.
				if (name.IndexOf(kDatabasePlaceHolder, 0) >= 0)
				{
					if (fConfiguration.isToLowercaseDBName())
					{
						name = StringUtils.replace(name, kDatabasePlaceHolder, getDatabaseName(fFeedback, data).ToLower());
					}
					else
					{
						name = StringUtils.replace(name, kDatabasePlaceHolder, getDatabaseName(fFeedback, data));
					}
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
			
			}
			
			return name;
		}

		private static IDbConnection getConnection(IModuleFeedbackChannel feedback, Object tracedObject)
		{
			if (tracedObject != null)
			{
				if (tracedObject is IDbConnection)
				{
					return (IDbConnection)tracedObject;
				} // End if ...

				else if (tracedObject is IDbCommand)
				{
					return ((IDbCommand)tracedObject).Connection;
				} // End if ...

				else if (tracedObject is IDbTransaction)
				{
					// A transaction's recorded connection is used first, falling back to the
					// Connection property when there is no mapping.
					IDbConnection conn = TransactionToConnectionMappingTracer.getConnection((IDbTransaction)tracedObject);
					if (conn == null)
					{
						return ((IDbTransaction)tracedObject).Connection;
					} // End if...
					else
					{
						return conn;
					} // End else...
				} // End if...
				else
				{
					feedback.debug("[DatabaseNameFormatter] unexpected traced object type: " + tracedObject.GetType().ToString());
				}
				
			} // End if...
			else
			{
				feedback.debug("[DatabaseNameFormatter] traced object is null");
			} // End if ....
			
			return null;
		}

		public static String getDatabaseName(IModuleFeedbackChannel feedback, InvocationData data)
		{
			IDbConnection conn = getConnection(feedback, data.getInvocationObject());
			return getDatabaseName(feedback, conn);
		}

		private static int indexOfKeyword(String s, String keyword)
		{
			int i = s.IndexOf(keyword);
			while (i >= 0)
			{
				int end = i + keyword.Length;
				while (end < s.Length && Char.IsWhiteSpace(s[end]))
				{
					end++;
				}
				bool before = i == 0 || !(Char.IsLetterOrDigit(s[i - 1]) || s[i - 1] == '_');
				bool after = end < s.Length && s[end] == '=';
				if (before && after)
				{
					return i;
				}
				i = s.IndexOf(keyword, i + 1);
			}
			return -1;
		}
		
		/// <summary>
		/// Builds a short backend name from a connection string that has been lowercased first. If
		/// any of service_name, sid, host or port is present, the TNS values from the localized
		/// template are used. Otherwise the value of "data source" up to the next ';' is used.
		/// Returns "" when the string is null, when it cannot be parsed, or when neither form
		/// matches.
		/// </summary>
		private static String formatConnectionString(IModuleFeedbackChannel feedback, String connectionString)
		{

			String serviceName = String.Empty;
			String hostName = String.Empty;
			String port = String.Empty;
			String connectionStr = String.Empty;

			connectionString = connectionString?.ToLower();
			bool tnsString = false;

			if (connectionString != null)
			{
				try
				{
					// Search for keyword service_name and sid
					int serviceNameIndex = indexOfKeyword(connectionString, kServiceName);
					int serviceNameAlt1Index = indexOfKeyword(connectionString, kServiceNameAlt1);
					int serviceNameLen = 0;
					int serviceNameAlt1Len = 0;
					// Search for keyword hostName
					int hostNameIndex = indexOfKeyword(connectionString, kHostName);
					int hostNameLen = 0;

					// Search for keyword port
					int portIndex = indexOfKeyword(connectionString, kPort);
					int portLen = 0;

					if (serviceNameIndex >= 0)
					{
						// A value runs from just after the keyword to the next ')', or to the end
						// of the string. For "(host=db1)(port=1521)" the host value is "=db1",
						// which becomes "db1" once the '=' is removed.
						if ((serviceNameLen = connectionString.IndexOf(kStopMarker, serviceNameIndex)) < 0)
						{
							serviceNameLen = connectionString.Length;
						}
						serviceName = connectionString.Substring(serviceNameIndex + kServiceName.Length, (serviceNameLen - serviceNameIndex - kServiceName.Length));

						// remove the =
						serviceName = serviceName.Replace(kEqualsChar, String.Empty).Trim();
						tnsString = true; // Signifies that a Net Service Name was parsed out of connection string
					} // End if ...

					else if (serviceNameAlt1Index >= 0)
					{
						// CONNECT_DATA=(SID=orcl)"
						if ((serviceNameAlt1Len = connectionString.IndexOf(kStopMarker, serviceNameAlt1Index)) < 0)
						{
							serviceNameAlt1Len = connectionString.Length;
						}
						serviceName = connectionString.Substring(serviceNameAlt1Index + kServiceNameAlt1.Length, (serviceNameAlt1Len - serviceNameAlt1Index - kServiceNameAlt1.Length));

						// remove the =
						serviceName = serviceName.Replace(kEqualsChar, String.Empty).Trim();
						tnsString = true; // Signifies that a Net Service Name was parsed out of connection string

					} // End if ...

					// get hostname
					if (hostNameIndex >= 0)
					{
						if ((hostNameLen = connectionString.IndexOf(kStopMarker, hostNameIndex)) < 0)
						{
							hostNameLen = connectionString.Length;
						}
						hostName = connectionString.Substring(hostNameIndex + kHostName.Length, (hostNameLen - hostNameIndex - kHostName.Length));

						// remove the =
						hostName = hostName.Replace(kEqualsChar, String.Empty).Trim();
						tnsString = true; // Signifies that a Net Service Name was parsed out of connection string
					} // End host
					// get port
					if (portIndex >= 0)
					{
						if ((portLen = connectionString.IndexOf(kStopMarker, portIndex)) < 0)
						{
							portLen = connectionString.Length;
						}
						port = connectionString.Substring(portIndex + kPort.Length, (portLen - portIndex - kPort.Length));

						// remove the =
						port = port.Replace(kEqualsChar, String.Empty).Trim();
						tnsString = true; // Signifies that a Net Service Name was parsed out of connection string
					} // End port
					// The data source form is used only when no TNS keyword was found anywhere in
					// the string.
					if (!tnsString)
					{
						int sqlServerNameIndex = connectionString.IndexOf(kDatasource);
						if (sqlServerNameIndex >= 0)
						{
							int sqlServerNameLen;
							if ((sqlServerNameLen = connectionString.IndexOf(kSemiColonChar, sqlServerNameIndex)) < 0)
							{
								sqlServerNameLen = connectionString.Length;
							}
							string sqlServerName = connectionString.Substring(sqlServerNameIndex + kDatasource.Length, (sqlServerNameLen - sqlServerNameIndex - kDatasource.Length));

							// remove the =
							sqlServerName = sqlServerName.Replace(kEqualsChar, String.Empty).Trim();
							connectionStr = sqlServerName;
						} // End data source
					} // End decision between tns and plain connection string formatting                        

					else
					{
						connectionStr = fLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_SQL_Backend_Dotnet_Default_Template", serviceName.Trim(), hostName.Trim(), port.Trim());
						// remove the =
						connectionStr = connectionStr.Replace(kEqualsChar, String.Empty).Trim();
					} 
				}
				catch (ArgumentOutOfRangeException exp)
				{
					feedback.verbose("[DatabaseNameFormatter] ArgumentOutofRangeException occured while formatting connection string--> " + connectionString);
					feedback.debug(exp.StackTrace);
					return "";
				}
			}
			else
			{
				feedback.debug("[DatabaseNameFormatter] Connection.ConnectionString returned null. Unable to obtain database name");
				return "";
			}
			
			return connectionStr;
 
		}


		

		/// <summary>
		/// Checks the thread-local map first, then the shared map under its lock, and only then
		/// formats the string again. A found or newly computed value is copied into both maps.
		/// </summary>
		private static String GetCachedFormattedConnString(IModuleFeedbackChannel feedback, IDbConnection connection)
		{
			String connStr = (String) getConnectionStringCacheThreadLocal().get_Renamed(connection);
			if (connStr == null)
			{
				lock (sConnectionStringCache)
				{
						connStr = (String) sConnectionStringCache.get_Renamed(connection);
						if (connStr != null)
						{
							getConnectionStringCacheThreadLocal().put(connection, connStr);
						}
				}
			}

			if (connStr == null)
			{
				connStr = connection.ConnectionString;
				connStr = formatConnectionString(feedback, connStr);
				connStr = CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(connStr);

				if (connStr != null)
				{
					getConnectionStringCacheThreadLocal().put(connection, connStr);
					lock (sConnectionStringCache)
					{
							sConnectionStringCache.put(connection, connStr);
					}
				}
            }

			return connStr;
		}

		public static String getDatabaseName(IModuleFeedbackChannel feedback, IDbConnection connection)
		{

			if (connection != null)
			{
				try
				{
					String dbName = connection.Database;
					// The value from Connection.Database wins. The connection string is consulted
					// only when it is null or empty.
					if (dbName != null && !dbName.Equals(String.Empty))
					{
						return com.melsabex.introscope.agent.trace.parameter.CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(dbName);
					} // End if valid databaseName from Get Database Name
					else
					{
                        String str = GetCachedFormattedConnString(feedback, connection);
						// A blank formatted string, which covers unparseable and unmatched
						// strings, is reported as "Unknown Database".
						if (str == String.Empty)
						{
							feedback.debug("[DatabaseNameFormatter] Connection.ConnectionString was empty. Unable to obtain database name");
							return "Unknown Database";
						}
                        else
                        {
                            return str;
                        }
					}
				}
				catch (System.InvalidOperationException dbExp)
				{
					feedback.warn("[DatabaseNameFormatter] System.InvalidOperationException occured while trying to obtain name from database connection. Default database name to Unknown Database");
					feedback.debug(dbExp.StackTrace);
					return "Unknown Database";
				}
			} // End null connection object ...
			else
			{
				feedback.debug("[DatabaseNameFormatter] Connection object is null. Unable to obtain database name");
				return "Unknown Database";
			} // End else ...
		}

		public static IDbCommand getCommand(IModuleFeedbackChannel feedback, InvocationData data)
		{
			Object tracedObject = data.getInvocationObject();
			if (tracedObject != null)
			{
				if (tracedObject is IDbCommand)
				{
					return (IDbCommand)tracedObject;
				} // End if ...
				else
				{
					feedback.debug("[DatabaseNameFormatter] traced object is not an instance of IDbCommand");
				}
				
			} // End if ...
			else
			{
				feedback.debug("[DatabaseNameFormatter] traced object is null");
			} // End if....
			
			return null;
		}

		public static String getCommandType(IModuleFeedbackChannel feedback, InvocationData data)
		{
			IDbCommand command = getCommand(feedback, data);
			return getCommandType(feedback, command);
		}

		public static String getCommandType(IModuleFeedbackChannel feedback, IDbCommand command)
		{
			// Any CommandType other than StoredProcedure, TableDirect and Text leaves "Unknown".
			String toReturn = "Unknown";
			if (command != null)
			{
				CommandType cmdType = command.CommandType;
				if (CommandType.StoredProcedure.Equals(cmdType))
				{
					toReturn = "Stored Procedures";
				} // End if ...commandType == CommandType.StoredProcedure
				else if (CommandType.TableDirect.Equals(cmdType))
				{
					toReturn = "Table Access";
				} // End else if ...commandType == CommandType.TableDirect
				else if (CommandType.Text.Equals(cmdType))
				{
					// Text commands are split by whether PrepareCommandTracer recorded the command
					// as prepared.
					if (PrepareCommandTracer.isPrepared(command))
					{
						toReturn = "Prepared";
					} // End if ...prepared command
					else
					{
						toReturn = "Dynamic";
					}
				} // End else if ...commandType == CommandType.Text
				else
				{
					feedback.debug("[DatabaseNameFormatter] unknown CommandType: " + cmdType.ToString());
				}
				
			} // End if ...
			else
			{
				feedback.debug("[DatabaseNameFormatter] command is null");
			}
			
			
			return toReturn;

		}


		public static String getNormalizedSQL(IModuleFeedbackChannel feedback, InvocationData data, int maxLength)
		{
			IDbCommand command = getCommand(feedback, data);
			return getNormalizedSQL(feedback, command, maxLength);
		}
		/// <summary>
		/// The cache is keyed by the trimmed command text. The first maxLength seen for a given
		/// text is the one cached, so a later call with a different length still gets the earlier
		/// result.
		/// </summary>
		public static String getNormalizedSQL(IModuleFeedbackChannel feedback, IDbCommand command, int maxLength)
		{
			if (command != null)
			{
				String commandText = command.CommandText;
				if (commandText != null)
				{
					commandText = commandText.Trim();
				} // End if ..
				if (commandText != null && !commandText.Equals(String.Empty))
				{
					String normalizedSQL = null;

					lock (fCacheLock)
					{
							normalizedSQL = (String) fSqlToNormalizedSqlCache.get_Renamed(commandText);
					}
					if (normalizedSQL == null)
					{
						normalizedSQL = StatementNormalizer.normalizeSQL(commandText, maxLength);

						lock (fCacheLock)
						{
								fSqlToNormalizedSqlCache.put(commandText, normalizedSQL);
						}
					}

					return normalizedSQL;

				} // End if ...command text exists
				else
				{
					feedback.debug("[DatabaseNameFormatter] IDbCommand.CommandText is null or empty");
				}
				
			} // End if ...
			else
			{
				feedback.debug("[DatabaseNameFormatter] command is null");
			}
			

			// Failover position ...
			return "null";
		}

		public static void clearNonSyncLRUCache()
		{
			fSqlToNormalizedSqlCache.clear();
		}

		public void IInvocationDataParameterCallback_addParameters(InvocationData data, com.melsabex.dotnetglue.java.util.MapGlue parameters)
		{
			IModuleFeedbackChannel feedback = fAgent.IAgent_getModuleFeedback();
			IDbConnection conn = getConnection(feedback, data.getInvocationObject());
			if (conn == null)
			{
				return;
			}
			String connStr = GetCachedFormattedConnString(feedback, conn);
			// Takes the text between the first '_' and the last ',' of the formatted connection
			// string. For "x_srv1,1433" this gives "srv1". The attribute is skipped when either
			// character is missing or they are out of order.
			int lastIndex = connStr.LastIndexOf(",");
			int firstIndex = connStr.IndexOf("_") + 1;
			int substrlen = lastIndex - firstIndex;
			if (firstIndex >= 0 && substrlen > 0)
			{
				String sqlservername = connStr.Substring(firstIndex, substrlen);
				parameters.put("ATTR_SqlServerFQDN", sqlservername);
			}
		}
		
		private IndexedProperties fProps;
		
		
		
		

		/// <summary>
		/// The sole purpose of this class is to clear the SQLNormalizers cache every time an attempt to change
		/// the normalizer is made.  If the normalizer is to remain the same, as indicated by case differences etc,
		/// the subsequent calls should be ignored.
		/// </summary>
		private sealed class AnonymousClassIConfigurationListener : IConfigurationListener
		{
			private void InitBlock(DatabaseNameFormatter enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			private DatabaseNameFormatter enclosingInstance;
			public DatabaseNameFormatter Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}
			internal AnonymousClassIConfigurationListener(DatabaseNameFormatter enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			/// <summary>
			/// This onChange() implementation ensures that a change in config props will result in the SQLNormalizer
			/// cache being cleared.
			/// </summary>
			/// <param name="props">The new properties, compared against the previously known ones for
			/// introscope.agent.sqlagent.normalizer keys</param>
			public void onChange(IndexedProperties props)
			{
				// Short-circiut "OR" logic in order to invoke both checkForChange
				bool oldAndNewDiffer = checkForChange(Enclosing_Instance.fProps, props);
				if (!oldAndNewDiffer)
				{
					checkForChange(props, Enclosing_Instance.fProps);
				}
				Enclosing_Instance.fProps = props;

			}

			private bool checkForChange(IndexedProperties props1, IndexedProperties props2)
			{
				EnumerationGlue aKeys = ((PropertiesGlue)props1).propertyNames();
				while (aKeys.hasMoreElements())
				{
					String currentKey = (String)aKeys.nextElement();
					if (currentKey.IndexOf("introscope.agent.sqlagent.normalizer") >= 0)
					{
						String value1 = props1.getTrimmedProperty(currentKey);
						String value2 = props2.getTrimmedProperty(currentKey);
						if (value1 != null)
						{
							if (!value1.Equals(value2))
							{
								// The static cache is replaced with a new, empty instance rather
								// than cleared, so threads already holding the old one keep a
								// consistent map.
								fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
						
								return true;
							} // End if value1 != value2
						} // End if value1 not null
						else if (value2 != null)
						{
							fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
							
							return true;

						} // End if value2 != null
					}
				}
				return false;
			}

		}

		/// <summary>
		/// Creates and returns an instance of WeakHashMap to the ThreadLocalGlue as per 
		/// the ThreadLocalGlue declaration.  This resolves a class-cast exceptin and is available
		/// at loadtime, before the first instantiation of DatabaseNameFormatter, existing prior
		/// to the use of the thisis WeakIdentityHashMapForDotnet.
		/// </summary>
		internal class AnonymousThreadLocalGlue : ThreadLocalGlue
		{
			protected override Object initialValue()
			{
				return new WeakIdentityHashMapForDotnet();
			}
		}
		
		
		/// <summary>
		/// Holds Info about database connection, where sql gets executed
		/// </summary>
		private class ConnectionInfo
		{

			/// <summary>
			/// Stores service name/database name
			/// </summary>
			private readonly String servieName;

			/// <summary>
			/// SQL Server Name where DB is residing
			/// </summary>
			private readonly String hostName;

			/// <summary>
			/// Stores SQL Server name
			/// </summary>
			private readonly String SqlServerName;

			/// <summary>
			/// Stores SQL server port
			/// </summary>
			private readonly String SqlServerPort;

		}

	}
}
