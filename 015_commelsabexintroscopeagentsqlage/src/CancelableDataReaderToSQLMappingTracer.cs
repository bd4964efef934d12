/*
 * Records, for each IDataReader returned by a traced command execution, the database name, command
 * type, normalized SQL and finish wall-clock time, keyed by the reader object itself. All of the
 * work happens in ITracer_finishTrace, because the reader exists only once the call has returned.
 * Each record is written to two places: one of 32 shared maps, picked from the reader's hash code
 * and locked on its own, and a per-thread map that needs no lock. The static getters read the
 * calling thread's map first. On a miss they fall back to the shared map and copy any hit into the
 * thread's map, so repeated lookups on one thread avoid locking.
 */
using System;
using com.melsabex.util.properties;
using com.melsabex.util.adt;
using com.melsabex.introscope.agent.trace;
using System.Data;
using com.melsabex.dotnetglue.java.lang;

using System.Reflection;

namespace com.melsabex.introscope.agent.sqlagent
{
    public sealed class CancelableDataReaderToSQLMappingTracer : ASingleInstanceTracerFactory
    {
        /// <summary>
        /// Number of shared map stripes; must stay a power of two so that kMapBitField can select a
        /// stripe by masking.
        /// </summary>
        private static int kMapCount = 32;
        /// <summary>
        /// Mask applied to a hash code to pick a stripe; it must equal kMapCount - 1 so that every
        /// result falls in 0..kMapCount-1.
        /// </summary>
        private static int kMapBitField = 31;

        /// <summary>
        /// Immutable snapshot of what was known about a command when it produced a reader; the
        /// public static getters return its fields.
        /// </summary>
        private class DataReaderCreationRecord
        {
            private readonly String fDatabaseName;
            private readonly String fCommandType;
            private readonly String fSQL;
            private readonly long fGeneratedTime;

            public DataReaderCreationRecord(String databaseName,
                                            String commandType,
                                            String sql,
                                            long generatedTime)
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

        /// <summary>
        /// Striped shared maps, one lock per stripe, so that threads recording different readers
        /// seldom contend; every slot is filled by the static constructor before any instance can
        /// use it.
        /// </summary>
        private static readonly WeakIdentityHashMap[] sDataReaderMaps = new WeakIdentityHashMap[kMapCount];

        static CancelableDataReaderToSQLMappingTracer()
        {
            for (int i = 0; i < kMapCount; ++i) {
                sDataReaderMaps[i] = new WeakIdentityHashMap();
            }
        }

        public CancelableDataReaderToSQLMappingTracer(IAgent agent,
                                                AttributeListing parameters,
                                                ProbeIdentification probe,
                                                Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
                // Configuration supplies the maximum normalized SQL length used when each record
                // is built.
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

        /// <summary>
        /// Nothing to do on entry: the reader to key by is the return value, which is only
        /// available in finishTrace.
        /// </summary>
        public override void ITracer_startTrace(int tracerIndex,
                                       InvocationData data)
        {
            // no-op
        }

        public override void ITracer_finishTrace(int tracerIndex,
                                        InvocationData data)
        {
            // The finish time becomes the record's generated time; getGeneratedTime later hands it
            // out, or 0 when no record exists.
            long wallTime = data.getWallClockFinishTime();

            IDbCommand command = null;
            IDataReader reader = null;
            // Get the command
            if (!(data.hasInvocationParametersAvailable()))
            {
                // Without parameter access the traced object and return value cannot be inspected,
                // so no record is made.
                getModuleFeedback().
                    debug("[CancelableDataReaderToSQLMappingTracer] This tracer requires parameter access");
                return;
            }

            Object tracedObject = data.getInvocationObject();
            // Both command and reader are set only when the traced object is a command and the
            // call returned a reader; any other non-null traced object is logged, and a null one
            // is ignored silently.
            if (tracedObject is IDbCommand)
            {

                Object retvalObj = data.getInvocationReturnValueAsObject();
                if (retvalObj is IDataReader)
                {
                    command = (IDbCommand)tracedObject;
                    reader = (IDataReader)retvalObj;
                }
            }
            else if (tracedObject != null)
            {
                getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] " +
                    "Applied to unexpected type: " +
                    tracedObject.GetType().ToString());
            }
            if ((command != null) && (reader != null))
            {
                // Read here and passed to the SQL normalizer, which limits the normalized text to
                // this length.
                int maxLength = fConfiguration.getNormalizedMaxSQLLength();
          //Using Reflection to obtain connection
             IDbConnection connection = null;
             // Reaches the connection through the private m_cmd field and then that object's
             // _activeConnection field; if either field is absent, GetField returns null and the
             // next GetValue throws NullReferenceException.
             try
             {
                System.Type commandObjectType = command.GetType();
                FieldInfo commandProperty = commandObjectType.GetField("m_cmd", BindingFlags.NonPublic | BindingFlags.Instance);
                object com = commandProperty.GetValue(command);
                System.Type activeConnectionType = com.GetType();
                FieldInfo fieldProperty = activeConnectionType.GetField("_activeConnection", BindingFlags.NonPublic | BindingFlags.Instance);
                connection = (IDbConnection)fieldProperty.GetValue(com);
             }
             catch (System.Reflection.TargetException)
             {
                 // When reflection fails the connection stays null, and the formatter then reports
                 // its fallback database name instead of aborting the record.
                 getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] Could not retrieve Connection Object");
             }
             catch (System.NullReferenceException)
             {
                getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] Could not retrieve Connection Object");
             }

             //Extract the necessary info (DB, Command Type, SQL)
                String database = CancelableDatabaseNameFormatter.getDatabaseName(getModuleFeedback(), connection);
                String commandType = CancelableDatabaseNameFormatter.getCommandType(getModuleFeedback(), command);
                String sql = CancelableDatabaseNameFormatter.getNormalizedSQL(getModuleFeedback(), command, maxLength);
                // A record is stored only when all three values are non-null; otherwise the reader
                // stays unknown and the getters return null or 0.
                if ((database != null) && (commandType != null) && (sql != null))
                {
                    putInMaps(reader, database, commandType, sql,
                              wallTime);
                }
            }
        }

        /// <summary>
        /// Builds one record and stores it in the shared stripe first, then in the calling thread's
        /// map, so that a reader handed to another thread can still be resolved through the shared
        /// map.
        /// </summary>
        private void putInMaps(Object dataReader,
                               String databaseName,
                               String commandType,
                               String sql,
                               long generatedTime)
        {
            DataReaderCreationRecord record =
                new DataReaderCreationRecord(databaseName, commandType,
                                             sql, generatedTime);
            putInStaticMap(dataReader, record);
            // The per-thread map is used only by its own thread, which is why it is updated
            // without a lock.
            WeakIdentityHashMap map = (WeakIdentityHashMap)threadLocalMap.getValue();
            map.put(dataReader, record);
        }

        /// <summary>
        /// Keeps the low five bits of the hash; for example, hash 70 (binary 1000110) &amp; 31
        /// gives stripe 6, and a negative hash such as -1 gives 31, so the index is never negative.
        /// </summary>
        private static int getIndex(Object key)
        {
            return (key.GetHashCode() & kMapBitField);
        }

        private static void putInStaticMap(Object key, Object value)
        {
            WeakIdentityHashMap map = sDataReaderMaps[getIndex(key)];
            // Locks only the selected stripe, because the map itself is not synchronized.
            lock (map)
            {
                map.put(key, value);
            }
        }

        private static Object getFromStaticMap(Object key)
        {
            WeakIdentityHashMap map = sDataReaderMaps[getIndex(key)];
            Object retval;
            lock (map)
            {
                retval = map.get_Renamed(key);
            }
            return retval;
        }

        /// <summary>
        /// Checks the thread's map first; on a miss it checks the shared stripe and caches the hit
        /// locally, so the next lookup of the same reader on this thread takes no lock.
        /// </summary>
        private static DataReaderCreationRecord getFromMaps(Object key)
        {
            WeakIdentityHashMap map = (WeakIdentityHashMap)threadLocalMap.getValue();
            Object possibleDataReaderRecord = map.get_Renamed(key);
            if (possibleDataReaderRecord == null)
            {
                possibleDataReaderRecord = getFromStaticMap(key);
                if (possibleDataReaderRecord != null)
                {
                    map.put(key, possibleDataReaderRecord);
                }
            }
            return (DataReaderCreationRecord)possibleDataReaderRecord;
        }

        /// <summary>
        /// Each thread lazily gets its own empty map through initialValue on its first access.
        /// </summary>
        private static readonly ThreadLocalGlue threadLocalMap = new AnonymousClassThreadLocal();

        private readonly SQLAgentConfiguration fConfiguration;
        private class AnonymousClassThreadLocal : ThreadLocalGlue
        {
            protected override Object initialValue()
            {
                return new WeakIdentityHashMap();
            }

        }

        private static DataReaderCreationRecord getRecord(IDataReader reader)
        {
            return getFromMaps(reader);
        }

      /**
       * Indicates if SQL info is available for a particular IDataReader.
       *
       * @return true if data is available, false if it is not.
       */
      public static bool hasReader(IDataReader reader)
      {
	     // Short-circuits on null, so getRecord is never called with a null reader, since getIndex
	     // would dereference it.
	     return (reader != null && getRecord(reader) != null);
      }

      /**
       * Gets the associated database name for a particular IDataReader.
       *
       * @return the associated database name or null if the info cannot
       *         be found
       */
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

      /*
       * Gets the associated comand type for a particular IDataReader.
       *
       * @return the associated command type or null if the info cannot
       *         be found
       */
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

      /**
       * Gets the associated normalized SQL for a particular IDataReader.
       *
       * @return the normalized SQL or null if the info cannot
       *         be found
       */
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

      /*
       * Returns the wall time for when the reader was generated.
       * 
       * @return the wall time for when the reader was generated or 0 if
       * the info cannot be found.
       */
      public static long getGeneratedTime(IDataReader reader)
      {
	     // The same null and missing-record checks as the other getters, but the fallback is 0, so
	     // callers cannot tell a missing record apart from a stored time of 0.
	     if (reader != null)
         {
	        DataReaderCreationRecord record = getRecord(reader);
	        if (record != null)
            {
	            return record.getGeneratedTime();
	        }
	     }
	     return (long)0;
      }
    }
}
