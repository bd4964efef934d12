/*
 * Remembers, for each IDataReader that a traced command method returns, which database it came
 * from, its command type, its normalized SQL and a timestamp. The static accessors let other code
 * look these up by reader. The connection is found by reflection through the command's private
 * m_cmd._activeConnection fields. The three strings come from CancelableDatabaseNameFormatter's
 * static helpers. Records are kept in a per-thread cache plus 32 shared maps with one lock each,
 * and every lookup goes through getFromMaps.
 */
using System;
using System.Data;
using System.Reflection;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.adt;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	public sealed class CancelableDataReaderToSQLMappingTracer : ASingleInstanceTracerFactory
	{
		private static readonly int kMapCount = 32;
		private static readonly int kMapBitField = kMapCount - 1;
		/// <summary>
		/// These are shared stripes keyed by reader; getIndex picks the stripe from the reader's
		/// hash code.
		/// </summary>
		private static readonly WeakIdentityHashMapForDotnet[] sDataReaderMaps = new WeakIdentityHashMapForDotnet[kMapCount];
		private readonly SQLAgentConfiguration fConfiguration;

		private static ThreadLocalGlue threadLocalMap = new AnonymousClassThreadLocal();

		static CancelableDataReaderToSQLMappingTracer()
		{
			for (int i = 0; i < kMapCount; i++)
				sDataReaderMaps[i] = new WeakIdentityHashMapForDotnet();
		}

		public CancelableDataReaderToSQLMappingTracer(IAgent agent, AttributeListing parameters,
			ProbeIdentification probe, Object sampleTracedObject)
			: base(agent, parameters, probe, sampleTracedObject)
		{
			fConfiguration = SQLAgentConfiguration.getInstance(agent);
		}

		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}

		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}

		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
		}

		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
			// The value kept as the record's generated time is the wall-clock finish time of the
			// command call.
			long wallClockStartTime = data.getWallClockFinishTime();

			IDbCommand command = null;
			IDataReader reader = null;

			if (!data.hasInvocationParametersAvailable())
			{
				getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] This tracer requires parameter access");
				return ;
			}

			Object tracedObject = data.getInvocationObject();
			//If the traced class is not a command then inform the user
			if (tracedObject is IDbCommand)
			{
				Object returnValue = data.getInvocationReturnValueAsObject();
				// Both command and reader are set only when a command returned a reader. Otherwise
				// they stay null and nothing is stored.
				if (returnValue is IDataReader)
				{
					command = (IDbCommand)tracedObject;
					reader = (IDataReader)returnValue;
				}
			}
			else if (tracedObject != null)
			{
				getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] Applied to unexpected type: " +
				                          tracedObject.GetType().ToString());
			}

			if (command != null && reader != null)
			{
				int maxSqlLength = fConfiguration.getNormalizedMaxSQLLength();
				// This stays null if reflection fails, in which case getDatabaseName reports
				// "Unknown Database".
				IDbConnection tInvocationObject_m_cmd__value_activeConnection_value = null;
				try
				{
					Type tInvocationObject_type = command.GetType();
					// If either private field does not exist, GetField returns null. The following
					// GetValue then throws the NullReferenceException that is caught below.
					FieldInfo tInvocationObject_m_cmd_fieldInfo = tInvocationObject_type.GetField("m_cmd",
						BindingFlags.NonPublic | BindingFlags.Instance);
					Object tInvocationObject_m_cmd_value;
					tInvocationObject_m_cmd_value = tInvocationObject_m_cmd_fieldInfo.GetValue(command);
					Type tInvocationObject_m_cmd__value_type = tInvocationObject_m_cmd_value.GetType();
					FieldInfo tInvocationObject_m_cmd__value_activeConnection_fieldInfo =
						tInvocationObject_m_cmd__value_type.GetField("_activeConnection",
							BindingFlags.NonPublic | BindingFlags.Instance);
					tInvocationObject_m_cmd__value_activeConnection_value =
						(IDbConnection)tInvocationObject_m_cmd__value_activeConnection_fieldInfo.GetValue(
							tInvocationObject_m_cmd_value);
				}
				catch (TargetException) 
				{
					getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] Could not retrieve Connection Object");
				}
				catch (NullReferenceException) 
				{
					getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] Could not retrieve Connection Object");
				}


				// These helpers return fallback strings on failure. getCommandType gives "Unknown"
				// and getNormalizedSQL gives the text "null".
				String databaseName = CancelableDatabaseNameFormatter.getDatabaseName(getModuleFeedback(),
					tInvocationObject_m_cmd__value_activeConnection_value);
				String commandType = CancelableDatabaseNameFormatter.getCommandType(getModuleFeedback(), command);
				String sql = CancelableDatabaseNameFormatter.getNormalizedSQL(getModuleFeedback(),
					command, maxSqlLength);

				// A record is stored only when all three strings are non-null.
				if (databaseName != null && commandType != null && sql != null)
				{
					// Lowercasing follows the same configuration switch that the formatter uses
					// for the {database} placeholder.
					if (fConfiguration.isToLowercaseDBName())
						databaseName = databaseName.ToLower();
					putInMaps(reader, databaseName, commandType, sql, wallClockStartTime);
				}
			}
		}

		private void putInMaps(Object dataReader, String databaseName, String commandType, String sql, long generatedTime)
		{
			// One record object is placed in both the shared stripe and the thread cache. Its
			// fields are readonly, so sharing it across threads does not expose later changes.
			DataReaderCreationRecord dataReaderParameters = new DataReaderCreationRecord(databaseName, commandType, sql, generatedTime);
			putInStaticMap(dataReader, dataReaderParameters);
			WeakIdentityHashMapForDotnet cachedMap = (WeakIdentityHashMapForDotnet)threadLocalMap.getValue();
			cachedMap.put(dataReader, dataReaderParameters);
		}

		private static int getIndex(Object key)
		{
			return key.GetHashCode() & kMapBitField;
		}

		private static void putInStaticMap(Object key, Object value)
		{
			WeakIdentityHashMapForDotnet map = sDataReaderMaps[getIndex(key)];

			lock (map)
			{
					map.put(key, value);
			}
		}

		private static Object getFromStaticMap(Object key)
		{
			WeakIdentityHashMapForDotnet map = sDataReaderMaps[getIndex(key)];
			lock (map)
			{
				return map.get(key);
			}
		}

		/// <summary>
		/// The thread cache is tried first, then the locked shared stripe. A shared hit is copied
		/// into the thread cache, and null means the reader was never recorded.
		/// </summary>
		private static DataReaderCreationRecord getFromMaps(Object key)
		{
			WeakIdentityHashMapForDotnet cachedMap = (WeakIdentityHashMapForDotnet)threadLocalMap.getValue();
			Object value = cachedMap.get(key);
			if (value == null)
			{
				value = getFromStaticMap(key);
				if (value != null)
				{
					cachedMap.put(key, value);
				}
			}
			return (DataReaderCreationRecord)value;
		}

		private class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			protected override Object initialValue()
			{
				return new WeakIdentityHashMapForDotnet();
			}
		}

		/// <summary>
		/// Holds the four values captured when the reader was returned. It is never modified after
		/// construction.
		/// </summary>
		private class DataReaderCreationRecord
		{
			private readonly String fDatabaseName;
			private readonly String fCommandType;
			private readonly String fSQL;
			private readonly long fGeneratedTime;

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

		private static DataReaderCreationRecord getRecord(IDataReader reader)
		{
			return getFromMaps(reader);
		}

		/// <summary>
		/// False for a null reader or one with no record.
		/// </summary>
		public static bool hasReader(IDataReader reader)
		{
			return reader != null && getRecord(reader) != null;
		}

		/// <summary>
		/// This accessor and the ones below return null for a null or unrecorded reader.
		/// </summary>
		public static String getDatabaseName(IDataReader reader)
		{
			if (reader != null)
			{
				DataReaderCreationRecord record = getRecord(reader);
				if (record != null)
					return record.getDatabaseName();
			}
			return null;
		}

		public static String getCommandType(IDataReader reader)
		{
			if (reader != null)
			{
				DataReaderCreationRecord record = getRecord(reader);
				if (record != null)
					return record.getCommandType();
			}
			return null;
		}

		public static String getSQL(IDataReader reader)
		{
			if (reader != null)
			{
				DataReaderCreationRecord record = getRecord(reader);
				if (record != null)
					return record.getSQL();
			}
			return null;
		}

		/// <summary>
		/// Returns 0 when the reader is null or has no record.
		/// </summary>
		public static long getGeneratedTime(IDataReader reader)
		{
			if (reader != null)
			{
				DataReaderCreationRecord record = getRecord(reader);
				if (record != null)
					return record.getGeneratedTime();
			}
			return 0;
		}
	}
}
