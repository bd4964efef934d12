/*
 * Remembers, for each data reader returned by a traced command call, the database name, command
 * type, normalized SQL and finish time of that call, so other code can later look them up from the
 * reader alone. ITracer_finishTrace builds a DataReaderCreationRecord, and putInMaps stores it
 * twice: once in one of 32 lock-guarded shared maps chosen from the reader's hash code, and once
 * in a per-thread map. The public static getters go through getFromMaps. It checks the calling
 * thread's map first without locking, then falls back to the shared map and copies any hit into
 * the thread's map. A reader used on a thread other than the one that created it is therefore
 * still found.
 */
using System; 
using System.Runtime.CompilerServices;
using System.Data;

using com.melsabex.introscope.agent.sqlagent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.properties;
using com.melsabex.introscope.agent;
using com.melsabex.util.feedback;
using com.melsabex.util.adt;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	public sealed class DataReaderToSQLMappingTracer : ASingleInstanceTracerFactory
	{
		public DataReaderToSQLMappingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject) : base(agent,parameters,probe,sampleTracedObject)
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
		    // The finish time is read before any checks, so the record carries the moment the call
		    // returned rather than the moment the record was built.
		    long generatedTime = data.getWallClockFinishTime();
			
			IDbCommand command = null;
			IDataReader returnValue = null;
			// Without parameter access nothing is recorded, and the call is only noted in the
			// debug log.
			if(! data.hasInvocationParametersAvailable())
			{
				getModuleFeedback().debug("[DataReaderToSQLMappingTracer] This tracer requires parameter access");
				return;
			}

			Object invocationObject = data.getInvocationObject();	
			// A pair is recorded only when the invocation object is an IDbCommand and its return
			// value is an IDataReader. A command returning anything else is skipped silently, and
			// so is a null invocation object. Any other non-null type is logged.
			if(invocationObject is IDbCommand)
			{
				Object returnValueAsObject = data.getInvocationReturnValueAsObject();
				if(returnValueAsObject is IDataReader)
				{
					command = (IDbCommand)invocationObject;
					returnValue = (IDataReader)returnValueAsObject;
				}
			}
			else if(invocationObject != null)
			{
				getModuleFeedback().debug("[DataReaderToSQLMappingTracer] Applied to unexpected type: " + invocationObject.GetType().ToString());
			}

			if(command != null && returnValue != null)
			{
			    int normalizedMaxSQLLength = fConfiguration.getNormalizedMaxSQLLength();
				
			    String dbName = DatabaseNameFormatter.getDatabaseName(getModuleFeedback(), command.Connection);
			    String commandType =  DatabaseNameFormatter.getCommandType(getModuleFeedback(), command);
			    String SQL = DatabaseNameFormatter.getNormalizedSQL(getModuleFeedback(), command, normalizedMaxSQLLength);

				// A record is made only when all three strings are available. A null from any
				// formatter leaves the reader unrecorded, so every getter then returns null or 0L
				// for it.
				if(dbName != null && commandType != null && SQL != null)
				{
				    // Lowercasing happens before storage, so the getters return the lowered name;
				    // for example "SalesDB" is stored as "salesdb".
				    if(fConfiguration.isToLowercaseDBName())
				        dbName = dbName.ToLower();

					putInMaps(returnValue, dbName, commandType, SQL, generatedTime);
				}
			}
		}

		/// <summary>
		/// Writing the shared map lets a reader created on one thread be found on another. Writing
		/// the thread map as well saves the creating thread a locked lookup later.
		/// </summary>
		private void putInMaps(Object dataReader, String databaseName, String commandType, String sql, long generatedTime)
		{
			DataReaderCreationRecord crRecord = new DataReaderCreationRecord(databaseName, commandType, sql, generatedTime);
			putInStaticMap(dataReader, crRecord);

			WeakIdentityHashMapForDotnet threadLocalMap_subject = (WeakIdentityHashMapForDotnet)threadLocalMap.getValue();
			threadLocalMap_subject.put(dataReader, crRecord);
		}

		/// <summary>
		/// kMapCount must stay a power of two so that kMapBitField, one less than it, works as a
		/// mask. These initializers run before the static constructor body, which reads kMapCount.
		/// </summary>
		private static int kMapCount = 32;
		private static int kMapBitField = kMapCount - 1;

		private static readonly WeakIdentityHashMapForDotnet[] sDataReaderMaps;
	
		static DataReaderToSQLMappingTracer()
		{
			sDataReaderMaps = new WeakIdentityHashMapForDotnet[kMapCount];
			for(int i = 0; i < kMapCount; ++i)
			{
				sDataReaderMaps[i] = new WeakIdentityHashMapForDotnet();
			}
		}

		/// <summary>
		/// Masking keeps the index in 0..31 even for a negative hash code, where % would give a
		/// negative index; for example 70 &amp; 31 = 6. Put and get must land on the same stripe,
		/// so a key's hash code must not change while it is stored.
		/// </summary>
		private static int getIndex(Object key)
		{
			return key.GetHashCode() & kMapBitField;
		}

		private static void putInStaticMap(Object key, Object value)
		{
			WeakIdentityHashMapForDotnet m = sDataReaderMaps[getIndex(key)];
			// Only the chosen stripe is locked, so threads storing readers in different stripes do
			// not wait on each other.
			lock(m)
			{
				m.put(key, value);
			}
		}
		
		private static Object getFromStaticMap(Object key)
		{
			WeakIdentityHashMapForDotnet m = sDataReaderMaps[getIndex(key)];
			lock(m)
			{
				return m.get(key);
			}
		}
		
		private static ThreadLocalGlue threadLocalMap = new AnonymousClassThreadLocal();
		
		class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			override protected Object initialValue()
			{
				return new WeakIdentityHashMapForDotnet();
			}
		}
		
		/// <summary>
		/// A miss in both maps returns null. Misses are not cached, so each later lookup of an
		/// unrecorded reader takes the stripe lock again.
		/// </summary>
		private static DataReaderCreationRecord getFromMaps(Object key)
		{
			
			WeakIdentityHashMapForDotnet threadLocalMap_subject = (WeakIdentityHashMapForDotnet)threadLocalMap.getValue();
			Object record = threadLocalMap_subject.get(key);
			if(record == null)
			{
				record = getFromStaticMap(key);
				if(record != null)
				{
					threadLocalMap_subject.put(key, record);
				}
			}
			return (DataReaderCreationRecord)record;
		}
		
		private static DataReaderCreationRecord getRecord(IDataReader reader)
		{
			return getFromMaps(reader);
		}

		/// <summary>
		/// The getters treat a null reader like an unknown one, giving null strings, false or 0L.
		/// </summary>
		public static bool hasReader(IDataReader reader)
		{
			return reader != null && getRecord(reader) != null;
		}
		
		public static String getDatabaseName(IDataReader reader)
		{
			if(reader != null)
			{
				DataReaderCreationRecord record = getRecord(reader);
				if(record != null)
				{
					return record.getDatabaseName();
				}
			}
			return null;
		}

		public static String getCommandType(IDataReader reader)
		{
			if(reader != null)
			{
				DataReaderCreationRecord record = getRecord(reader);
				if(record != null)
				{
					return record.getCommandType();
				}
			}
			return null;
		}

		public static String getSQL(IDataReader reader)
		{
			if(reader != null)
			{
				DataReaderCreationRecord record = getRecord(reader);
				if(record != null)
				{
					return record.getSQL();
				}
			}
			return null;
		}

		public static long getGeneratedTime(IDataReader reader)
		{
			if(reader != null)
			{
				DataReaderCreationRecord record = getRecord(reader);
				if(record != null)
				{
					return record.getGeneratedTime();
				}
			}
			// A 0L result here can also be a stored time of zero; callers who must tell the two
			// apart can use hasReader.
			return 0L;
		}

		private readonly SQLAgentConfiguration fConfiguration;

		/// <summary>
		/// Fields are readonly and set once in the constructor, so one instance can sit in the
		/// shared map and in any number of thread maps without locking.
		/// </summary>
		class DataReaderCreationRecord
		{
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

			private readonly String fDatabaseName;
			private readonly String fCommandType;
			private readonly String fSQL;
			private readonly long fGeneratedTime;
		}
	}
}
