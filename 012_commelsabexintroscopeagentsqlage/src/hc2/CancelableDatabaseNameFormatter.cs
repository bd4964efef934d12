/*
 * Fills the "{database}", "{commandtype}" and "{sql}" placeholders in a metric name from the
 * traced invocation. Its static helpers are also called directly by the data reader tracer. The
 * database name comes from IDbConnection.Database, or failing that from parsing the connection
 * string; the parsed result is cached per connection in a thread-local map and a shared weak map.
 * Command type and SQL text are read by reflection from the command's private m_cmd object.
 * Normalized SQL is cached in a 1000-entry LRU, which the configuration listener replaces whenever
 * a normalizer property changes. fLocalizer is static and set only by the constructor, so parsing
 * a service-style connection string needs a constructed instance.
 */
using System;
using System.Data;
using System.Reflection;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.parameter;
using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	public sealed class CancelableDatabaseNameFormatter : INameFormatter
	{
		public const String kDatabasePlaceHolder = "{database}";
		public const String kCommandTypePlaceHolder = "{commandtype}";
		public const String kNormalizedSQLPlaceHolder = "{sql}";

		private readonly IModuleFeedbackChannel fFeedback;
		private readonly SQLAgentConfiguration fConfiguration;

		/// <summary>
		/// Maps trimmed raw SQL to its normalized form. Every access holds fCacheLock, and
		/// checkForChange swaps in a fresh cache rather than clearing this one.
		/// </summary>
		private static NonSyncLRUCache fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
		private static readonly Object fCacheLock = new Object();

		/// <summary>
		/// Static but assigned by each constructor. formatConnectionString reads it when building a
		/// service-style name.
		/// </summary>
		private static IStringLocalizer fLocalizer;

		/// <summary>
		/// Key names are lowercase because formatConnectionString lowercases the connection string
		/// before searching.
		/// </summary>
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
		/// Shared map from connection to its parsed database name, guarded by locking on the map
		/// itself.
		/// </summary>
		private static readonly WeakIdentityHashMapForDotnet sConnectionStringCache = new WeakIdentityHashMapForDotnet();
		/// <summary>
		/// Per-thread copy of the connection name cache, read without locking before the shared
		/// map.
		/// </summary>
		public static ThreadLocalGlue sConnectionStringCacheThreadLocal = new AnonymousThreadLocalGlue();

		/// <summary>
		/// The last properties seen. onChange compares the new set against this one and then
		/// replaces it.
		/// </summary>
		private IndexedProperties fProps;

		private static WeakIdentityHashMapForDotnet getConnectionStringCacheThreadLocal()
		{
			return (WeakIdentityHashMapForDotnet)sConnectionStringCacheThreadLocal.getValue();
		}

		public CancelableDatabaseNameFormatter(IAgent agent)
		{
			fFeedback = agent.IAgent_getModuleFeedback();
			fConfiguration = SQLAgentConfiguration.getInstance(agent);
			fLocalizer = agent.IAgent_getStringLocalizer();
			fAgent = agent;
			fProps = fAgent.IAgent_getIndexedProperties();
			// The listener keeps a reference back to this formatter so it can read and replace
			// fProps.
			fListener = new AnonymousClassIConfigurationListener(this);
			agent.addConfigurationListener(fListener);
		}

		private class AnonymousClassIConfigurationListener : IConfigurationListener
		{
			public void onChange(IndexedProperties props)
			{
				// The first pass catches normalizer properties that were removed or changed in the
				// new set. The reverse pass, run only if the first found nothing, catches ones
				// that were newly added.
				bool result = checkForChange(parent.fProps, props);
				if (!result)
				{
					checkForChange(props, parent.fProps);
				}
				// The new properties are stored whether or not a change was found, so the next
				// comparison starts from them.
				parent.fProps = props;
			}

			private CancelableDatabaseNameFormatter parent;
			public AnonymousClassIConfigurationListener(CancelableDatabaseNameFormatter myParent)
			{
				parent = myParent;
			}
			/// <summary>
			/// Stops at the first normalizer-related property whose trimmed values differ, after
			/// installing an empty cache. A property that is null in both sets counts as unchanged.
			/// For example, a normalizer value changing from "a" to "b" resets the cache and
			/// returns true.
			/// </summary>
			private bool checkForChange(IndexedProperties props1, IndexedProperties props2)
			{
				EnumerationGlue e = props1.propertyNames();
				while (e.hasMoreElements())
				{
					String name = (String)e.nextElement();
					// Any property whose name contains this text at any position counts as a
					// normalizer setting.
					if (name.IndexOf("introscope.agent.sqlagent.normalizer") >= 0)
					{
						String string1 = props1.getTrimmedProperty(name);
						String string2 = props2.getTrimmedProperty(name);
						if (string1 != null)
						{
							if (!string1.Equals(string2))
							{
								fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
								return true;
							}
						}
						else if (string2 != null)
						{
							fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
							return true;
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Each placeholder is replaced only if present, in the order database, command type, SQL.
		/// A null name is returned as null.
		/// </summary>
		public String INameFormatter_format(String name, InvocationData data)
		{
			if (name != null)
			{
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
					int sqlLength = fConfiguration.getNormalizedMaxSQLLength();
					name = StringUtils.replace(name, kNormalizedSQLPlaceHolder, getNormalizedSQL(fFeedback, data, sqlLength));
				}
			}
			return name;
		}

		/// <summary>
		/// Resolves the connection from the traced object in one of three ways. A connection is
		/// used as is; a command is read through its private m_cmd._activeConnection fields; a
		/// transaction is first looked up in the transaction mapping, then taken from its
		/// Connection property. Anything else gives null.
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
						Type tInvocationObject_type = tracedObject.GetType();
						FieldInfo tInvocationObject_m_cmd_fieldInfo = tInvocationObject_type.GetField("m_cmd", BindingFlags.NonPublic | BindingFlags.Instance);
						Object tInvocationObject_m_cmd_value;
						tInvocationObject_m_cmd_value = tInvocationObject_m_cmd_fieldInfo.GetValue(tracedObject);
						Type tInvocationObject_m_cmd__value_type = tInvocationObject_m_cmd_value.GetType();
						FieldInfo tInvocationObject_m_cmd__value_activeConnection_fieldInfo = tInvocationObject_m_cmd__value_type.GetField("_activeConnection", BindingFlags.NonPublic | BindingFlags.Instance);
						return (IDbConnection)tInvocationObject_m_cmd__value_activeConnection_fieldInfo.GetValue(tInvocationObject_m_cmd_value);
					}
					catch (TargetException) 
					{
						feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Connection Object");
						return null;
					}
					catch (NullReferenceException) 
					{
						feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Connection Object");
						return null;
					}
				}
				else if (tracedObject is IDbTransaction)
				{
					IDbConnection connection = TransactionToConnectionMappingTracer.getConnection((IDbTransaction) tracedObject);
					if (connection == null)
						return ((IDbTransaction) tracedObject).Connection;
					else
						return connection;
				}
				else
				{
					feedback.debug("[CancelableDatabaseNameFormatter] unexpected traced object type: " + tracedObject.GetType().ToString());
				}
			}
			else
			{
				feedback.debug("[CancelableDatabaseNameFormatter] traced object is null");
			}
			return null;
		}

		public static String getDatabaseName(IModuleFeedbackChannel feedback, InvocationData data)
		{
			IDbConnection connection = getConnection(feedback, data.getInvocationObject());
			return getDatabaseName(feedback, connection);
		}

		/// <summary>
		/// Finds key as a whole word followed by optional whitespace and '='. For example, in
		/// "ghost=1" the match is rejected because 'g' precedes it. In "hostname=x" it is rejected
		/// because 'n' follows it. In "(host = db1" it is accepted. After a rejected hit the search
		/// restarts one character later.
		/// </summary>
		private static int indexOfKey(String s, String key)
		{
			int index = s.IndexOf(key);
			while (index >= 0)
			{
				int end = index + key.Length;
				while (end < s.Length && Char.IsWhiteSpace(s[end]))
				{
					end++;
				}
				if ((index == 0 || !Char.IsLetterOrDigit(s[index - 1])) && end < s.Length && s[end] == '=')
				{
					return index;
				}
				index = s.IndexOf(key, index + 1);
			}
			return -1;
		}

		/// <summary>
		/// Builds a database name from a connection string. It looks for service_name (or else
		/// sid), host and port, each taken from after the key up to the next ")" or the end of the
		/// string, with "=" removed and spaces trimmed. If any of these is found, the values go
		/// into a localized template. Otherwise it uses the value after "data source" up to the
		/// next ";". Only host uses the whole-word search; the other keys use plain IndexOf.
		/// </summary>
		private static String formatConnectionString(IModuleFeedbackChannel feedback, String connectionString)
		{
			String serviceName = String.Empty;
			String hostName = String.Empty;
			String port = String.Empty;
			String databaseName = String.Empty;
			// The null-conditional keeps a null connection string null, so it reaches the else
			// branch below, which logs and returns an empty string.
			connectionString = connectionString?.ToLower();
			bool isServiceName = false;

			if (connectionString != null)
				try
				{
					int tempIndex = -1, tempStopMarkerIndex;
					int serviceNameIndex = connectionString.IndexOf(kServiceName);
					int serviceNameIndex1 = connectionString.IndexOf(kServiceNameAlt1);
					int hostNameIndex = indexOfKey(connectionString, kHostName);
					int portNameIndex = connectionString.IndexOf(kPort);

					if (serviceNameIndex >= 0)
					{
						if ((tempStopMarkerIndex = connectionString.IndexOf(kStopMarker, serviceNameIndex)) < 0)
						{
							tempStopMarkerIndex = connectionString.Length;
						}
						// Example: "(host=db1)(port=1521))(connect_data=(service_name=orcl)))"
						// yields "=orcl" here, which becomes "orcl" once "=" is removed. Host and
						// port likewise give "db1" and "1521".
						serviceName = connectionString.Substring(serviceNameIndex + kServiceName.Length,
							tempStopMarkerIndex - (serviceNameIndex + kServiceName.Length));
						serviceName = serviceName.Replace(kEqualsChar, String.Empty).Trim();
						isServiceName = true;
					}
					else if (serviceNameIndex1 >= 0)
					{
						if ((tempStopMarkerIndex = connectionString.IndexOf(kStopMarker, serviceNameIndex1)) < 0)
						{
							tempStopMarkerIndex = connectionString.Length;
						}
						serviceName = connectionString.Substring(serviceNameIndex1 + kServiceNameAlt1.Length,
							tempStopMarkerIndex - (serviceNameIndex1 + kServiceNameAlt1.Length));
						serviceName = serviceName.Replace(kEqualsChar, String.Empty).Trim();
						isServiceName = true;
					}

					if (hostNameIndex >= 0)
					{
						if ((tempStopMarkerIndex = connectionString.IndexOf(kStopMarker, hostNameIndex)) < 0)
						{
							tempStopMarkerIndex = connectionString.Length;
						}
						hostName = connectionString.Substring(hostNameIndex + kHostName.Length,
							tempStopMarkerIndex - (hostNameIndex + kHostName.Length));
						hostName = hostName.Replace(kEqualsChar, String.Empty).Trim();
						isServiceName = true;
					}

					if (portNameIndex >= 0)
					{
						if ((tempStopMarkerIndex = connectionString.IndexOf(kStopMarker, portNameIndex)) < 0)
						{
							tempStopMarkerIndex = connectionString.Length;
						}
						port = connectionString.Substring(portNameIndex + kPort.Length,
							tempStopMarkerIndex - (portNameIndex + kPort.Length));
						port = port.Replace(kEqualsChar, String.Empty).Trim();
						isServiceName = true;
					}

					if (!isServiceName)
					{
						// Example: "Data Source=srv1;Initial Catalog=x" is lowercased, finds none
						// of the service keys, and takes "=srv1", which becomes "srv1".
						int dataSourceIndex = connectionString.IndexOf(kDatasource);
						if (dataSourceIndex >= 0)
						{
							if ((tempIndex = connectionString.IndexOf(kSemiColonChar, dataSourceIndex)) < 0)
							{
								tempIndex = connectionString.Length;
							}
							String temp = connectionString.Substring(dataSourceIndex + kDatasource.Length,
								tempIndex - (dataSourceIndex + kDatasource.Length));
							temp = temp.Replace(kEqualsChar, String.Empty).Trim();
							databaseName = temp;
						}
					}
					else
					{
						databaseName = fLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_SQL_Backend_Dotnet_Default_Template",
							serviceName.Trim(), hostName.Trim(), port.Trim());
						// Any "=" left in the filled template is removed as well.
						databaseName = databaseName.Replace(kEqualsChar, String.Empty).Trim();
					}
				}
				catch (ArgumentOutOfRangeException argex)
				{
					feedback.verbose("[CancelableDatabaseNameFormatter] ArgumentOutofRangeException occured while formatting connection string");
					feedback.debug(argex.StackTrace);
					// An empty result becomes "Unknown Database" in getDatabaseName.
					return String.Empty;
				}
			else
			{
				feedback.debug("[CancelableDatabaseNameFormatter] Connection.ConnectionString returned null. Unable to obtain database name");
				return String.Empty;
			}

			return databaseName;
		}

		/// <summary>
		/// Tries connection.Database first; a non-empty value is sanitized and returned without
		/// caching. Next come the thread cache, then the shared cache under lock, where a hit is
		/// copied into the thread cache. Only on a miss in both is the connection string parsed,
		/// and the sanitized result is stored in both caches. A null connection or an empty result
		/// gives "Unknown Database".
		/// </summary>
		public static String getDatabaseName(IModuleFeedbackChannel feedback, IDbConnection connection)
		{
			const String unknownName = "Unknown Database";
			if (connection != null)
			{
				String retVal, tempRetVal;
				retVal = connection.Database;
				if (retVal != null && !retVal.Equals(String.Empty))
					return CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(retVal);

				retVal = (String)getConnectionStringCacheThreadLocal().get(connection);
				if (retVal == null)
				{
					lock (sConnectionStringCache)
					{
						retVal = (String)sConnectionStringCache.get(connection);
						if (retVal != null)
						{
							getConnectionStringCacheThreadLocal().put(connection, retVal);
						}
					}
				}
				if (retVal == null)
				{
					retVal = connection.ConnectionString;
					tempRetVal = formatConnectionString(feedback, retVal);
					retVal = CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(tempRetVal);
					if (retVal != null)
					{
						getConnectionStringCacheThreadLocal().put(connection, retVal);
						lock (sConnectionStringCache)
						{
							sConnectionStringCache.put(connection, retVal);
						}
					}
				}

				// An empty name cached earlier also ends here, so such a connection reports
				// "Unknown Database" on every call.
				if (retVal == String.Empty)
				{
					feedback.debug("[CancelableDatabaseNameFormatter] Connection.ConnectionString was empty. Unable to obtain database name");
					return unknownName;
				}
				return retVal;
			}
			else
			{
				feedback.debug("[CancelableDatabaseNameFormatter] Connection object is null. Unable to obtain database name");
				return unknownName;
			}
		}

		/// <summary>
		/// Returns null, after a debug message, unless the traced object is an IDbCommand.
		/// </summary>
		private static IDbCommand getCommand(IModuleFeedbackChannel feedback, InvocationData data)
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
					feedback.debug("[CancelableDatabaseNameFormatter] traced object is not an instance of IDbCommand");
				}
			}
			else
			{
				feedback.debug("[CancelableDatabaseNameFormatter] traced object is null");
			}
			return null;
		}

		public static String getCommandType(IModuleFeedbackChannel feedback, InvocationData data)
		{
			IDbCommand command = getCommand(feedback, data);
			return getCommandType(feedback, command);
		}

		/// <summary>
		/// Maps the reflected _commandType as follows: StoredProcedure becomes "Stored Procedures",
		/// TableDirect becomes "Table Access", and Text becomes "Prepared" or "Dynamic" depending
		/// on PrepareCommandTracer. A null command, a reflection failure or any other value gives
		/// "Unknown".
		/// </summary>
		public static String getCommandType(IModuleFeedbackChannel feedback, IDbCommand command)
		{
			String commandType = "Unknown";
			if (command != null)
			{
				CommandType type;
				try
				{
					Type tInvocationObject_type = command.GetType();
					// Same reflection path as the connection lookup, but reading
					// m_cmd._commandType. A missing field surfaces as the caught
					// NullReferenceException.
					FieldInfo tInvocationObject_m_cmd_fieldInfo = tInvocationObject_type.GetField("m_cmd", BindingFlags.NonPublic | BindingFlags.Instance);
					Object tInvocationObject_m_cmd_value;
					tInvocationObject_m_cmd_value = tInvocationObject_m_cmd_fieldInfo.GetValue(command);
					Type tInvocationObject_m_cmd__value_type = tInvocationObject_m_cmd_value.GetType();
					FieldInfo tInvocationObject_m_cmd__value_commandType_fieldInfo = tInvocationObject_m_cmd__value_type.GetField("_commandType", BindingFlags.NonPublic | BindingFlags.Instance);
					type = (CommandType)tInvocationObject_m_cmd__value_commandType_fieldInfo.GetValue(tInvocationObject_m_cmd_value);
				}
				catch (TargetException) 
				{
					feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Command Type");
					return commandType;
				}
				catch (NullReferenceException) 
				{
					feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Command Type");
					return commandType;
				}

				if (CommandType.StoredProcedure.Equals(type))
				{
					commandType = "Stored Procedures";
				}
				else if (CommandType.TableDirect.Equals(type))
				{
					commandType = "Table Access";
				}
				else if (CommandType.Text.Equals(type))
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
					feedback.debug("[CancelableDatabaseNameFormatter] unknown CommandType: " + type.ToString());
				}
			}
			else
			{
				feedback.debug("[CancelableDatabaseNameFormatter] command is null");
			}
			return commandType;
		}

		public static String getNormalizedSQL(IModuleFeedbackChannel feedback, InvocationData data, int maxLength)
		{
			IDbCommand command = getCommand(feedback, data);
			return getNormalizedSQL(feedback, command, maxLength);
		}

		/// <summary>
		/// Reads m_cmd._commandText by reflection and trims it. A null or empty text, a null
		/// command or a reflection failure gives the literal string "null".
		/// </summary>
		public static String getNormalizedSQL(IModuleFeedbackChannel feedback, IDbCommand command, int maxLength)
		{
			String sql = null;
			if (command != null)
			{
				try
				{
					Type tInvocationObject_type = command.GetType();
					FieldInfo tInvocationObject_m_cmd_fieldInfo = tInvocationObject_type.GetField("m_cmd", BindingFlags.NonPublic | BindingFlags.Instance);
					Object tInvocationObject_m_cmd_value;
					tInvocationObject_m_cmd_value = tInvocationObject_m_cmd_fieldInfo.GetValue(command);
					Type tInvocationObject_m_cmd__value_type = tInvocationObject_m_cmd_value.GetType();
					FieldInfo tInvocationObject_m_cmd__value_commandText_fieldInfo = tInvocationObject_m_cmd__value_type.GetField("_commandText", BindingFlags.NonPublic | BindingFlags.Instance);
					sql = (String)tInvocationObject_m_cmd__value_commandText_fieldInfo.GetValue(tInvocationObject_m_cmd_value);
				}
				catch (TargetException) 
				{
					feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Command Text");
					return "null";
				}
				catch (NullReferenceException) 
				{
					feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Command Text");
					return "null";
				}

				if (sql != null)
				{
					sql = sql.Trim();
				}

				if (sql != null && !sql.Equals(String.Empty))
				{
					String retVal = null;
					// The cache is locked only for the get and the put. Normalization runs outside
					// the lock, so two threads may normalize the same SQL and the later put wins.
					lock (fCacheLock)
					{
						retVal = (String)fSqlToNormalizedSqlCache.get(sql);
					}
					if (retVal == null)
					{
						retVal = StatementNormalizer.normalizeSQL(sql, maxLength);
						lock (fCacheLock)
						{
							fSqlToNormalizedSqlCache.put(sql, retVal);
						}
					}
					return retVal;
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
			return "null";
		}

		/// <summary>
		/// Supplies each thread's initial connection name cache for
		/// sConnectionStringCacheThreadLocal.
		/// </summary>
		internal class AnonymousThreadLocalGlue : ThreadLocalGlue
		{
			protected override Object initialValue()
			{
				return new WeakIdentityHashMapForDotnet();
			}
		}
	}
}
