/*
 * Records the database name, command type and normalized SQL of an IDbCommand call that returned
 * an IDataReader, along with the call's finish time, and lets other code look these up by reader.
 * ITracer_finishTrace gathers the values, and putInMaps stores one immutable record in two places.
 * The first is a shared map chosen from 32 by the reader's hash, each map with its own lock; the
 * second is a map private to the current thread. The static lookups go through getFromMaps, which
 * reads the thread map first, falls back to the shared one and copies a hit into the thread map.
 */
using System;
using System.Data;
using System.Reflection;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.adt;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.stat;


namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	public sealed class CancelableDataReaderToSQLMappingTracer : ASingleInstanceTracerFactory
	{
		/// <summary>
		/// Number of shared maps. kMapBitField must stay kMapCount - 1, with kMapCount a power of
		/// two, so that hash &amp; kMapBitField always indexes inside the array.
		/// </summary>
		private static int kMapCount = 32;
		private static int kMapBitField = 31;


		/// <summary>
		/// Shared maps split by reader hash, so threads storing different readers usually lock
		/// different maps. They are filled once in the static constructor and never replaced.
		/// </summary>
		private static readonly WeakIdentityHashMapForDotnet[] sDataReaderMaps;

		readonly private SQLAgentConfiguration fConfiguration;

		static CancelableDataReaderToSQLMappingTracer()
		{
			sDataReaderMaps = new WeakIdentityHashMapForDotnet[kMapCount];
			for (int i = 0; i < kMapCount; i++)
			{
				sDataReaderMaps[i] = new WeakIdentityHashMapForDotnet();
			}
		}

		public CancelableDataReaderToSQLMappingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
			: base(agent, parameters, probe, sampleTracedObject)
		{
			fConfiguration = SQLAgentConfiguration.getInstance(agent);
		}

		/// <summary>
		/// No reentrancy level, and ITracerFactory_isShutoff returns false, so every traced call
		/// reaches finishTrace.
		/// </summary>
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}

		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}


		/// <summary>
		/// Nothing to do at start: the reader being mapped is the call's return value, which exists
		/// only once the call has finished.
		/// </summary>
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
		}


		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			long finishTime = data.getWallClockFinishTime();

			System.Data.IDbCommand command = null;

			System.Data.IDataReader reader = null;

			// Without parameter access the invocation object and return value cannot be read, so
			// nothing can be mapped.
			if (!data.hasInvocationParametersAvailable())
			{
				getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] This tracer requires parameter access");
				return;
			}

			object invocationObject = data.getInvocationObject();
			// Only a command whose call returned an IDataReader is mapped. A command returning
			// anything else leaves both locals null, and the method ends without storing.
			if (invocationObject is System.Data.IDbCommand)
			{
				object returnValue = data.getInvocationReturnValueAsObject();
				if (returnValue is System.Data.IDataReader)
				{
					command = (System.Data.IDbCommand)invocationObject;
					reader = (System.Data.IDataReader)returnValue;
				}
			}
			else if (invocationObject != null)
			{
				getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] Applied to unexpected type: " + invocationObject.GetType().ToString());
			}

			if (command != null && reader != null)
			{
				int normalizedMaxSQLLength = fConfiguration.getNormalizedMaxSQLLength();

				IDbConnection cnn = null;
				System.Type commandType;
				FieldInfo connFieldInfo;
				object connFieldValue;
				System.Type connFieldType;
				FieldInfo connFieldObject;

				try
				{
					commandType = command.GetType();
					// Reads the connection through non-public instance fields: m_cmd on the
					// command, then _activeConnection on that field's value. When a field is
					// absent, GetField returns null and the following GetValue throws
					// NullReferenceException, which is caught and leaves cnn null.
					connFieldInfo = commandType.GetField("m_cmd", (BindingFlags.NonPublic | BindingFlags.Instance));
					connFieldValue = connFieldInfo.GetValue(command);
					connFieldType = connFieldValue.GetType();
					connFieldObject = connFieldType.GetField("_activeConnection", (BindingFlags.NonPublic | BindingFlags.Instance));
					cnn = (IDbConnection)connFieldObject.GetValue(connFieldValue); ;

				}
				catch (TargetException)
				{
					getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] Could not retrieve Connection Object");
				}
				catch (NullReferenceException)
				{
					getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] Could not retrieve Connection Object");
				}

				// cnn may still be null here; it is passed to the formatter as is.
				string databaseName = CancelableDatabaseNameFormatter.getDatabaseName(getModuleFeedback(), cnn);
				string commandTypeStr = CancelableDatabaseNameFormatter.getCommandType(getModuleFeedback(), command);
				string normalizedSQL = CancelableDatabaseNameFormatter.getNormalizedSQL(getModuleFeedback(), command, normalizedMaxSQLLength);

				// A record is stored only when all three strings are present, so partial
				// information never reaches the maps.
				if (databaseName != null && commandTypeStr != null && normalizedSQL != null)
				{
					if (fConfiguration.isToLowercaseDBName())
					{
						databaseName = databaseName.ToLower();
					}

					putInMaps(reader, databaseName, commandTypeStr, normalizedSQL, finishTime);
				}

			}
		}


		/// <summary>
		/// Stores the same record object in the shared map and in the current thread's map, so a
		/// later lookup on this thread is answered without taking a lock.
		/// </summary>
		private void putInMaps(Object dataReader, String databaseName, String commandType, String sql, long generatedTime)
		{
			DataReaderCreationRecord record = new DataReaderCreationRecord(databaseName, commandType, sql, generatedTime);
			putInStaticMap(dataReader, record);
			WeakIdentityHashMapForDotnet map = (WeakIdentityHashMapForDotnet)threadLocalMap.getValue();
			map.put(dataReader, record);
		}

		/// <summary>
		/// Picks the shared map from the hash's low five bits. Example: hash 70 gives 70 &amp; 31 =
		/// 6, and a negative hash such as -1 gives 31, so the index is always 0 to 31.
		/// </summary>
		private static int getIndex(Object key)
		{
			int hashCode = key.GetHashCode();
			return (hashCode & kMapBitField);
		}

		private static void putInStaticMap(Object key, Object value)
		{
			WeakIdentityHashMapForDotnet dataReaderMap = sDataReaderMaps[getIndex(key)];

			// Locks on the chosen map itself; getFromStaticMap takes the same lock, so puts and
			// gets on one map never overlap.
			lock (dataReaderMap)
			{
				dataReaderMap.put(key, value);
			}
		}

		private static Object getFromStaticMap(Object key)
		{
			WeakIdentityHashMapForDotnet map = sDataReaderMaps[getIndex(key)];

			lock (map)
			{
				return map.get_Renamed(key);
			}
		}

		/// <summary>
		/// On a thread-map miss, the shared map is read under its lock, and a hit is copied into
		/// the thread map so the next lookup on this thread skips the lock. A miss in both returns
		/// null and caches nothing.
		/// </summary>
		private static DataReaderCreationRecord getFromMaps(Object key)
		{
			WeakIdentityHashMapForDotnet localThreadMap = (WeakIdentityHashMapForDotnet)threadLocalMap.getValue();
			Object result = localThreadMap.get_Renamed(key);
			if (result == null)
			{
				result = getFromStaticMap(key);
				if (result != null)
				{
					localThreadMap.put(key, result);
				}
			}
			return (DataReaderCreationRecord)result;
		}

		private static DataReaderCreationRecord getRecord(IDataReader reader)
		{
			return getFromMaps(reader);
		}

		/// <summary>
		/// True only for a non-null reader that has a stored record.
		/// </summary>
		public static bool hasReader(IDataReader reader)
		{
			return (reader != null && getRecord(reader) != null);
		}

		public static String getDatabaseName(IDataReader reader)
		{
			if (reader != null)
			{
				DataReaderCreationRecord record = getRecord(reader);
				if (record != null)
				{
					return record.getDatabaseName();
				}
			}
			return null;
		}


		public static String getCommandType(IDataReader reader)
		{
			if (reader != null)
			{
				DataReaderCreationRecord record = getRecord(reader);
				if (record != null)
				{
					return record.getCommandType();
				}
			}
			return null;
		}

		public static String getSQL(IDataReader reader)
		{
			if (reader != null)
			{
				DataReaderCreationRecord record = getRecord(reader);
				if (record != null)
				{
					return record.getSQL();
				}
			}
			return null;
		}

		/// <summary>
		/// Returns the wall-clock finish time of the execute call that produced the reader, or 0
		/// when the reader is null or has no record.
		/// </summary>
		public static long getGeneratedTime(IDataReader reader)
		{
			if (reader != null)
			{
				DataReaderCreationRecord record = getRecord(reader);
				if (record != null)
				{
					return record.getGeneratedTime();
				}
			}
			return 0;
		}

		private class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return new WeakIdentityHashMapForDotnet();
			}
		}

		/// <summary>
		/// Each thread gets its own empty map on first use, through initialValue.
		/// </summary>
		private static ThreadLocalGlue threadLocalMap = new AnonymousClassThreadLocal();

		/// <summary>
		/// Immutable once built, so one instance can sit in the shared map and in several thread
		/// maps at once.
		/// </summary>
		private class DataReaderCreationRecord
		{
			readonly private string fDatabaseName;
			readonly private string fCommandType;
			readonly private string fSQL;

			readonly private long fGeneratedTime;

			public DataReaderCreationRecord(String databaseName, String commandType, String sql, long generatedTime)
			{
				fDatabaseName = databaseName;
				fCommandType = commandType;
				fSQL = sql;
				fGeneratedTime = generatedTime;
			}

			public String getDatabaseName()
			{
				return fDatabaseName;
			}

			public String getCommandType()
			{
				return fCommandType;
			}

			public String getSQL()
			{
				return fSQL;
			}

			public long getGeneratedTime()
			{
				return fGeneratedTime;
			}
		}


	}
}
