/*
 * Fills the {database}, {commandtype} and {sql} placeholders of a metric name from the traced
 * ADO.NET object. The database name comes from a connection, found either directly, through
 * private fields of a command, or through TransactionToConnectionMappingTracer for a transaction.
 * When Connection.Database is empty, the connection string is parsed and the result is cached per
 * connection. The command type is read from private command fields, with PrepareCommandTracer
 * telling prepared text from dynamic text. The SQL text is normalized through a shared LRU cache,
 * which a configuration listener replaces when normalizer properties change.
 */
using System;
using System.Reflection;
using System.Data;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.parameter;
using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.text;
using System.Diagnostics;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;


namespace com.melsabex.introscope.agent.sqlagent.hc2
{
		public sealed class CancelableDatabaseNameFormatter : INameFormatter
		{
				/// <summary>
				/// Each placeholder is replaced only when it appears in the name, so the lookups
				/// behind an absent placeholder never run.
				/// </summary>
				public const string kDatabasePlaceHolder = "{database}";
				public const string kCommandTypePlaceHolder = "{commandtype}";
				public const string kNormalizedSQLPlaceHolder = "{sql}";

				//Constants for Connection Parsing
				private const String kServiceName = "service_name";
				/// <summary>
				/// Keys are matched against a lowercased copy of the connection string, so these
				/// constants must stay lowercase; each value found runs from the end of its key to
				/// the next kStopMarker, or to the end of the string.
				/// </summary>
				private const String kServiceNameAlt1 = "sid";
				private const String kHostName = "host";
				private const String kPort = "port";
				private const String kStopMarker = ")";
				private const String kEqualsChar = "=";
		        private const String kDatasource = "data source";
				private const String kSemiColonChar = ";";

				private readonly IModuleFeedbackChannel fFeedback;
				private readonly SQLAgentConfiguration fConfiguration;
				/// <summary>
				/// Keyed by trimmed command text and sized for 1000 normalized results. Reads and
				/// writes go through fCacheLock, and the configuration listener replaces the whole
				/// cache when normalizer settings change.
				/// </summary>
				private static NonSyncLRUCache fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
				private static readonly Object fCacheLock = new Object(); //really could be any static object.
				/// <summary>
				/// The field is static but assigned by every constructor; the static
				/// formatConnectionString reads it for its template, so an instance must exist
				/// before that path runs.
				/// </summary>
				private static IStringLocalizer fLocalizer;
				private String fSqlNormalizerName;
				
				private IAgent fAgent;
				private IConfigurationListener fListener;
				#region Cache for ConnectionString
				/// <summary>
				/// Shared cache from connection to parsed name, guarded by locking on itself;
				/// sConnectionStringCacheThreadLocal supplies a per-thread copy that is read
				/// without a lock.
				/// </summary>
				private static readonly WeakIdentityHashMapForDotnet sConnectionStringCache = new WeakIdentityHashMapForDotnet();

				public static ThreadLocalGlue sConnectionStringCacheThreadLocal = new AnonymousThreadLocalGlue();
						
				internal class AnonymousThreadLocalGlue : ThreadLocalGlue
				{
						protected override System.Object initialValue()
						{
								return new WeakIdentityHashMapForDotnet();
						}
				}

				private static WeakIdentityHashMapForDotnet getConnectionStringCacheThreadLocal()
				{
						return (WeakIdentityHashMapForDotnet) sConnectionStringCacheThreadLocal.getValue();
				}
				#endregion //End of Cache for ConnectionString                

				public CancelableDatabaseNameFormatter(IAgent agent)
				{
						fFeedback = agent.IAgent_getModuleFeedback();
						fConfiguration = SQLAgentConfiguration.getInstance(agent);
						fLocalizer = agent.IAgent_getStringLocalizer();
						fAgent = agent;
						// fProps is the baseline the listener compares against, so it has to be
						// set before the listener is registered on the next lines.
						fProps = fAgent.IAgent_getIndexedProperties();

						fListener = new AnonymousClassIConfigurationListener(this);
						agent.addConfigurationListener(fListener);
				}

				public String INameFormatter_format(String name, InvocationData data)
				{
						if (name != null)
						{
								if (name.IndexOf(kDatabasePlaceHolder, 0) >= 0)
								{
										// Lowercasing applies to whatever getDatabaseName returns,
										// including the "Unknown Database" fallback.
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
										int maxSqlLength = fConfiguration.getNormalizedMaxSQLLength();
										name = StringUtils.replace(name, kNormalizedSQLPlaceHolder, getNormalizedSQL(fFeedback, data, maxSqlLength));
								}
						}
						return name;
				}

				private static IDbConnection getConnection(IModuleFeedbackChannel feedback, System.Object tracedObject)
				{
						if (tracedObject != null)
						{
								if (tracedObject is IDbConnection)
								{
										return (IDbConnection)tracedObject;
								}
								else if (tracedObject is IDbCommand)
								{ //SqlCommand
										// The connection is read from the private field m_cmd and
										// then from _activeConnection. If either field is missing,
										// GetField returns null, and the resulting
										// NullReferenceException leads to a debug message and a
										// null result.
										try
										{
												Type cmdType = tracedObject.GetType();
												FieldInfo cmdRef = cmdType.GetField("m_cmd", BindingFlags.NonPublic | BindingFlags.Instance);
												System.Object cmdImplV = cmdRef.GetValue(tracedObject);
												Type cmdImplType = cmdImplV.GetType();
												FieldInfo connectionRef = cmdImplType.GetField("_activeConnection", BindingFlags.NonPublic | BindingFlags.Instance);
												return (IDbConnection)connectionRef.GetValue(cmdImplV);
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
								{ //SqlTransaction
										// A mapping recorded by
										// TransactionToConnectionMappingTracer is preferred; the
										// transaction's own Connection property is the fallback
										// when no mapping was recorded.
										IDbConnection connection = TransactionToConnectionMappingTracer.getConnection((IDbTransaction)tracedObject);
										if (connection == null)
										{
												return ((IDbTransaction)tracedObject).Connection;
										}
										else
										{
												return connection;
										}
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

				private static String formatConnectionString(IModuleFeedbackChannel feedback, String connectionString)
				{
						String serviceName = String.Empty;
						String hostName = String.Empty;
						String port = String.Empty;
						String dataSource = String.Empty;
				
						if (connectionString != null)
						{
								// Lowercasing lets the lowercase key constants match whatever
								// letter case the application used.
								connectionString = connectionString.ToLower();
						}
						// Set once any of service_name, sid, host or port is found; in that case
						// the localized template is used instead of the data source value.
						bool oldformat = false;
				
						if (connectionString != null)
						{
								try
								{
										/*
										 *Get location in the connectionString which indicates the start of the field we are
					   interested in and store it in "start". Get the required field value in "value"
					   after removing "=" and trailing spaces, if any
										 */
										int start = connectionString.IndexOf(kServiceName);
										// sid is only used when service_name is absent, because of
										// the else-if below.
										int startAlt1 = connectionString.IndexOf(kServiceNameAlt1); //search for alt1, if didn't find ServiceName

										int stop;
										int stop1;
										int start2 = com.melsabex.introscope.agent.sqlagent.CancelableDatabaseNameFormatter.indexOfKey(connectionString, kHostName);
										int stop2;
										int start3 = connectionString.IndexOf(kPort);

										if (start >= 0)
										{
												if ((stop = connectionString.IndexOf(kStopMarker, start)) < 0)
												{
														stop = connectionString.Length;
												}
												// The value spans from the end of the key to the
												// next ")" or the end of the string:
												// "(service_name=orcl)" gives "=orcl", which becomes
												// "orcl" once the equals signs are removed and the
												// text is trimmed.
												serviceName = connectionString.Substring(start + kServiceName.Length, stop - start - kServiceName.Length);
												serviceName = (serviceName.Replace(kEqualsChar, String.Empty)).Trim();
												oldformat = true; //which is broken,go with basic formatting  
										}
										else if (startAlt1 >= 0)
										{

												if ((stop1 = connectionString.IndexOf(kStopMarker, startAlt1)) < 0)
												{
														stop1 = connectionString.Length;
												}
												serviceName = connectionString.Substring(startAlt1 + kServiceNameAlt1.Length, stop1 - startAlt1 - kServiceNameAlt1.Length);
												serviceName = (serviceName.Replace(kEqualsChar, String.Empty)).Trim();
												oldformat = true; //which is broken,go with basic formatting  
										}

										if (start2 >= 0)
										{
												if ((stop2 = connectionString.IndexOf(kStopMarker, start2)) < 0)
												{
														stop2 = connectionString.Length;
												}
												hostName = connectionString.Substring(start2 + kHostName.Length, stop2 - start2 - kHostName.Length);
												hostName = (hostName.Replace(kEqualsChar, String.Empty)).Trim();
												oldformat = true; //which is broken, go with basic formatting hack
										}

										if (start3 >= 0)
										{
												int stop3;
												if ((stop3 = connectionString.IndexOf(kStopMarker, start3)) < 0)
												{
														stop3 = connectionString.Length;
												}
												port = connectionString.Substring(start3 + kPort.Length, stop3 - start3 - kPort.Length);
												port = (port.Replace(kEqualsChar, String.Empty)).Trim();
												oldformat = true; //which is broken, go with basic formatting hack
										}

										if (!oldformat)
										{
												// Worked example: "data source=srv1;initial
												// catalog=db" has none of the earlier keys, its key
												// is at 0 and ";" is at 16, so Substring(11, 5)
												// gives "=srv1", which becomes "srv1".
												int start4 = connectionString.IndexOf(kDatasource);
												if (start4 >= 0)
												{
														int stop4;
														if ((stop4 = connectionString.IndexOf(kSemiColonChar, start4)) < 0)
														{
																stop4 = connectionString.Length;
														}
														String tempDataSource = connectionString.Substring(start4 + kDatasource.Length, stop4 - start4 - kDatasource.Length);
														tempDataSource = (tempDataSource.Replace(kEqualsChar, String.Empty)).Trim();
														dataSource = tempDataSource;
												}
										}
										else
										{

												// Service name, host and port fill the localized
												// template in that order; any equals signs in the
												// filled text are then removed and it is trimmed.
												dataSource = (fLocalizer.IStringLocalizer_getFormattedLocalizedString("Agent_SQL_Backend_Dotnet_Default_Template", serviceName.Trim(), hostName.Trim(), port.Trim()));
												dataSource = (dataSource.Replace(kEqualsChar, String.Empty)).Trim();
										}

								}
								catch (ArgumentOutOfRangeException e)
								{
										// A parse that goes out of range gives an empty name,
										// which getDatabaseName turns into "Unknown Database".
										feedback.verbose("[CancelableDatabaseNameFormatter] ArgumentOutofRangeException occured while formatting connection string--> " + connectionString);
										feedback.debug(e.StackTrace);
										return String.Empty;
								}
						}
						else
						{
								feedback.debug("[CancelableDatabaseNameFormatter] Connection.ConnectionString returned null. Unable to obtain database name");
								return String.Empty;
						}
						return (dataSource);
				}

				public static String getDatabaseName(IModuleFeedbackChannel feedback, IDbConnection connection)
				{
						if (connection != null)
						{
								String database = connection.Database;
								// A non-empty Database property wins, and the connection string is
								// then neither parsed nor cached.
								if ((database != null) && (!database.Equals(String.Empty)))
								{
										return CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(database);
								}

								/*
								 * Connection.Database fails to give proper database when parsing
									 the configured connectionstring having extra fields
									 like timeout etc, Hence, formatting the connectionString.
								 */
								String dbName = (String)getConnectionStringCacheThreadLocal().get_Renamed(connection);
								// Lookup order is the thread's map, then the shared map under its
								// lock; a shared hit is copied into the thread map, so the next
								// lookup on this thread takes no lock.
								if (dbName == null)
								{
										lock (sConnectionStringCache)
										{
												dbName = (String)sConnectionStringCache.get_Renamed(connection);
												if (dbName != null)
												{
														getConnectionStringCacheThreadLocal().put(connection, dbName);
												}
										}
								}
								if (dbName == null)
								{
										dbName = connection.ConnectionString;
										// Parsing runs outside the shared lock; if two threads
										// miss at once, both parse and both store, and the later
										// put is the one that remains.
										dbName = formatConnectionString(feedback, dbName);
										dbName = CoreParameters.replacePipesColonsWithUnderscoreAndRemoveTrailingSpaces(dbName);
										// A cleaned result that is empty but not null is still
										// cached, so that connection keeps getting "Unknown
										// Database" without being parsed again.
										if (dbName != null)
										{
												getConnectionStringCacheThreadLocal().put(connection, dbName);
												lock (sConnectionStringCache)
												{
														sConnectionStringCache.put(connection, dbName);
												}
										}
								}

								// This compares contents, since both sides are typed String and C#
								// string equality is by value.
								if (dbName == String.Empty)
								{
										feedback.debug("[CancelableDatabaseNameFormatter] Connection.ConnectionString was empty. Unable to obtain database name");
										return "Unknown Database";
								}
								return dbName;
						}
						feedback.debug("[CancelableDatabaseNameFormatter] Connection object is null. Unable to obtain database name");
						return "Unknown Database";
				}

				/// <summary>
				/// Only an IDbCommand target yields a command; a connection or transaction target
				/// gives null, which the callers turn into "Unknown" or "null".
				/// </summary>
				private static IDbCommand getCommand(IModuleFeedbackChannel feedback, InvocationData data)
				{
						System.Object tracedObject = data.getInvocationObject();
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

				public static String getCommandType(IModuleFeedbackChannel feedback, IDbCommand command)
				{
						String commandType = "Unknown";
						if (command != null)
						{
								CommandType type;
								try
								{
										// Reads the private _commandType through m_cmd; a missing
										// field ends in the NullReferenceException handler and the
										// "Unknown" result.
										Type cmdType = command.GetType();
										FieldInfo cmdRef = cmdType.GetField("m_cmd", BindingFlags.NonPublic | BindingFlags.Instance);
										System.Object cmdImplV = cmdRef.GetValue(command);
										Type cmdImplType = cmdImplV.GetType();
										FieldInfo commandTypeRef = cmdImplType.GetField("_commandType", BindingFlags.NonPublic | BindingFlags.Instance);
										type = (CommandType)commandTypeRef.GetValue(cmdImplV);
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

								if ((CommandType.StoredProcedure).Equals(type))
								{
										commandType = "Stored Procedures";
								}
								else if ((CommandType.TableDirect).Equals(type))
								{
										commandType = "Table Access";
								}
								else if ((CommandType.Text).Equals(type))
								{
										// A Text command counts as Prepared only if
										// PrepareCommandTracer recorded this command earlier, on
										// any thread.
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
										// Any other CommandType value leaves the result as
										// "Unknown".
										feedback.debug("[CancelableDatabaseNameFormatter] unknown CommandType: " + type);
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

				public static String getNormalizedSQL(IModuleFeedbackChannel feedback, IDbCommand command, int maxLength)
				{
						String sqlEnt = null;
						if (command != null)
						{
								try
								{
										Type cmdType = command.GetType();
										FieldInfo cmdRef = cmdType.GetField("m_cmd", BindingFlags.NonPublic | BindingFlags.Instance);
										System.Object cmdImplV = cmdRef.GetValue(command);
										Type cmdImplType = cmdImplV.GetType();
										FieldInfo sqlEntRef = cmdImplType.GetField("_commandText", BindingFlags.NonPublic | BindingFlags.Instance);
										sqlEnt = (String)sqlEntRef.GetValue(cmdImplV);
								}
								catch (TargetException)
								{
										feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Command Text");
										// Failures return the literal text "null", not a null
										// reference, so the result can be placed into the name
										// directly.
										return "null";
								}
								catch (NullReferenceException)
								{
										feedback.debug("[CancelableDatabaseNameFormatter] Could not retrieve Command Text");
										return "null";
								}

								if (sqlEnt != null)
								{
										// Trimming before the cache lookup makes texts that differ
										// only in outer whitespace share one entry.
										sqlEnt = sqlEnt.Trim();
								}
        
								if ((sqlEnt != null) && (!sqlEnt.Equals(string.Empty)))
								{
										String cachedNormalizedSql = null;
										lock (fCacheLock)
										{ //likely that this just needs to lock the cache, but I didn't want concurrency issues in the cache.
												cachedNormalizedSql = (String)fSqlToNormalizedSqlCache.get_Renamed(sqlEnt);
										}
										if (cachedNormalizedSql == null)
										{
												// Normalization runs outside fCacheLock, so other
												// threads are not held up while it works; misses on
												// the same text at the same time each normalize and
												// each put.
												cachedNormalizedSql = StatementNormalizer.normalizeSQL(sqlEnt, maxLength);
												lock (fCacheLock)
												{
														fSqlToNormalizedSqlCache.put(sqlEnt, cachedNormalizedSql);
												}
										}
										return cachedNormalizedSql;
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
		        private IndexedProperties fProps;

				private class AnonymousClassIConfigurationListener : IConfigurationListener
				{
						public AnonymousClassIConfigurationListener(CancelableDatabaseNameFormatter myParent)
						{
								parent = myParent;
						}
						private CancelableDatabaseNameFormatter parent;

						/// <summary>
						/// Compares normalizer properties new against old and, if none differ, old
						/// against new. Keys that are added, changed or removed therefore all
						/// replace the cache. The new properties then become the baseline.
						/// </summary>
						public void onChange(IndexedProperties props)
						{

								// check new props to see if any normalizer props added or changed.
								// if so, reset the sql normalized Cache
								bool result = checkForChange(parent.fProps, props);

								// check old props to see if any normalizer props removed or changed.
								// if so, reset the sql normalized Cache
								if (result)
								{
										//we need to reset anyway so no need to keep checking.
								}
								else
								{
										// The result is not needed here, because checkForChange
										// replaces the cache itself when it finds a difference.
										checkForChange(props, parent.fProps);
								}
								parent.fProps = props; // reset the props to the new props
						}

						private bool checkForChange(IndexedProperties props1, IndexedProperties props2)
						{
								EnumerationGlue propNames = ((PropertiesGlue)props1).propertyNames();
								while (propNames.hasMoreElements())
								{
										String propName = (String)propNames.nextElement();
										// Only names containing the normalizer prefix matter. For
										// example, if the old value is "a" and the new one is
										// missing, the old-against-new pass sees prop1Val "a" and
										// prop2Val null and replaces the cache.
										if (propName.IndexOf("introscope.agent.sqlagent.normalizer") >= 0)
										{
												//have found at least 1 sql normalizer prop
												// see if this sql normalizer prop is new/changed in the props given
												// if so, reset the sql normalized Cache and stop checking
												String prop1Val = props1.getTrimmedProperty(propName);
												String prop2Val = props2.getTrimmedProperty(propName);
												if (prop1Val != null)
												{
														if (!prop1Val.Equals(prop2Val))
														{
																// Replacing the cache drops every normalized entry,
																// so later calls normalize their text again.
																fSqlToNormalizedSqlCache = new NonSyncLRUCache(1000);
																return true;
														}
												}
												else
												{
														// A key present in props1 with no value still counts
														// as changed when props2 has a value for it.
														if (prop2Val != null)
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
		}
}
