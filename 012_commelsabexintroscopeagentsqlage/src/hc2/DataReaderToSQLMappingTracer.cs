using System;
using System.Data;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.adt;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	
	/// <summary>
	/// The DataReaderToSQLMappingTracer needs to be attached to the IDBCommand.Execute*** family of methods.
	/// It will take the InvocationData Object returned by these methods and map it to a record of the database,
	/// commandType, sql, and generation-time of that DataReader.  This is later used in conjunction
	/// with the DataReaderCloseTimer.
	/// </summary>
	public sealed class DataReaderToSQLMappingTracer : ASingleInstanceTracerFactory
	{
		
		private readonly SQLAgentConfiguration fConfiguration;
		
		public DataReaderToSQLMappingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
		{
			fConfiguration = SQLAgentConfiguration.getInstance(agent);
		}
		
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			// kNone lets every nested Execute call be mapped, not just the outermost one.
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
			// This finish time is stored as the reader's generation time, the start point used by
			// DataReaderCloseTimer.
			long finishTime = data.getWallClockFinishTime();
			
			IDbCommand command = null;
			IDataReader reader = null;
			
			// All of the methods that we sample need to have accessible parameters
			if (!data.hasInvocationParametersAvailable())
			{
				getModuleFeedback().debug("[DataReaderToSQLMappingTracer] This tracer requires parameter access");
				return ;
			}
			
			
			Object tracedObject = data.getInvocationObject();
			if (tracedObject is IDbCommand)
			{
				Object rtn = data.getInvocationReturnValueAsObject();
				if (rtn is IDataReader)
				{
					command = (IDbCommand) tracedObject;
					reader = (IDataReader) rtn;
				} // End all good
			}
			else if (tracedObject != null)
			{
				getModuleFeedback().debug("[DataReaderToSQLMappingTracer] Applied to unexpected type: " + tracedObject.GetType().ToString());
			}
			
			if (command != null && reader != null)
			{
				int maxLength = fConfiguration.getNormalizedMaxSQLLength();
				String databaseName = DatabaseNameFormatter.getDatabaseName(getModuleFeedback(), command.Connection);
				String commandType = DatabaseNameFormatter.getCommandType(getModuleFeedback(), command);
				String normalizedSQL = DatabaseNameFormatter.getNormalizedSQL(getModuleFeedback(), command, maxLength);
				
				// The record is stored only when all three strings are non-null. The formatter
				// helpers return placeholders rather than null, so this normally holds.
				if (databaseName != null && commandType != null && normalizedSQL != null)
				{
					if (fConfiguration.isToLowercaseDBName())
					{
						databaseName = databaseName.ToLower();
					}
					putInMaps(reader, databaseName, commandType, normalizedSQL, finishTime);
				} // End Sanity Check
			} // End all valid input check
		}
		
		// Placing the generation record into both the cache and the maps themselves.
		private void  putInMaps(Object dataReader, String databaseName, String commandType, String sql, long generatedTime)
		{   
			// The record goes into the shared striped map for readers closed on another thread. It
			// also goes into the thread-local map so that lookups on the same thread skip locking.
			DataReaderCreationRecord record = new DataReaderCreationRecord(databaseName, commandType, sql, generatedTime);
			// Place the record in the static array to be accessible cross-thread
			putInStaticMap(dataReader, record);
			// and place the record in the thread-local map as well
			WeakIdentityHashMapForDotnet docMap = (WeakIdentityHashMapForDotnet) threadLocalMap.getValue();
			docMap.put(dataReader, record);
		}
		
		internal class DataReaderCreationRecord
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
			
		}  // End class DataReaderCreationRecord
		/// <summary>
		/// Static Methods that provide the DataReader Mapper Logic around
		/// finding and retrieving records from both a local and static map.
		/// The static map is split into kMapCount buckets, selected by masking
		/// the key's hash code with kMapBitField.
		/// </summary>
		private static int kMapCount = 32;
		
		/// <summary>
		/// The mask works only because kMapCount is a power of two. With 32 maps, a hash of 70
		/// selects map 70 &amp; 31 = 6.
		/// </summary>
		private static int kMapBitField = kMapCount - 1;
		
		private static readonly WeakIdentityHashMapForDotnet[] sDataReaderMaps = new WeakIdentityHashMapForDotnet[kMapCount];
		
		static DataReaderToSQLMappingTracer()
		{
			for (int i = 0; i < kMapCount; i++)
				sDataReaderMaps[i] = (new WeakIdentityHashMapForDotnet());
		}
		
		private static int getIndex(Object key)
		{
			// The bucket depends on GetHashCode. A type that overrides it with a value that
			// changes over the reader's lifetime would look in the wrong bucket.
			return key.GetHashCode() & kMapBitField;
		}
		
		private static void  putInStaticMap(Object key, Object value)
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
					return map.get_Renamed(key);
			}
		}
		
		private static readonly ThreadLocalGlue threadLocalMap = new AnonymousClassThreadLocal();

		private class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			/// <summary> Creates and returns an instance of WeakHashMap to the ThreadLocalGlue as per
			/// the ThreadLocalGlue declaration.This resolves a class-cast exception and is
			/// available at loadtime, before the first instantiation of DataReaderToSQLMappingTracer,
			/// existing prior to the use of this is WeakIdentityHashMapForDotnet.
			/// </summary>
			protected override Object initialValue()
			{
				return new WeakIdentityHashMapForDotnet();
			}
		}
		
		private static DataReaderCreationRecord getFromMaps(Object key)
		{
			WeakIdentityHashMapForDotnet map = (WeakIdentityHashMapForDotnet) threadLocalMap.getValue();
			Object rtn = map.get_Renamed(key);
			
			
			// Records found in the shared map are copied into this thread's map, so repeat lookups
			// avoid the lock.
			if (rtn == null)
			{
				rtn = getFromStaticMap(key);
				if (rtn != null)
				{
					// Put in the threadlocal map as well
					map.put(key, rtn);
				}
			} 
			
			return (DataReaderCreationRecord) rtn;
		}
		
		/* Static Map retrieval methods */
		
		private static DataReaderCreationRecord getRecord(IDataReader reader)
		{
			return getFromMaps(reader);
		}
		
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
			// 0 means no record was found for the reader.
			return 0;
		}
		
	}
}
