/*
 * Records, for each data reader returned by a traced command execution, the database name, command
 * type, normalized SQL and finish time of the call that produced it, so other code can look them
 * up later from the reader alone. ITracer_finishTrace takes the command from the invocation object
 * and the reader from the return value, builds the three strings through
 * CancelableDatabaseNameFormatter and passes them to putInMaps. Each record is written both to one
 * of 32 shared maps, chosen from the reader's hash code and locked separately, and to the current
 * thread's own map. The public static getters read the thread's map first, then fall back to the
 * shared map and copy any hit into the thread's map.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.adt;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.sqlagent
{

    public sealed class CancelableDataReaderToSQLMappingTracer : ASingleInstanceTracerFactory
    {

        /// <summary>
        /// Number of shared map stripes, used to size sDataReaderMaps when the type initializes. It
        /// must stay a power of two equal to kMapBitField + 1; otherwise getIndex can produce an
        /// index outside the array, or some stripes go unused.
        /// </summary>
        private static int kMapCount = 32;
        /// <summary>
        /// Mask applied to the hash code in getIndex. With 31 (binary 11111) the result is always 0
        /// to 31, even for negative hash codes, because the mask also clears the sign bit.
        /// </summary>
        private static int kMapBitField = 31;
        /// <summary>
        /// Striped shared store of reader records. putInStaticMap and getFromStaticMap lock only
        /// the one stripe they use, so threads that hit different stripes do not wait on each
        /// other.
        /// </summary>
        private static readonly WeakIdentityHashMap[] sDataReaderMaps = new WeakIdentityHashMap[kMapCount];

        /// <summary>
        /// Fills every slot before any lookup can run, so getIndex never selects a null map.
        /// </summary>
        static CancelableDataReaderToSQLMappingTracer()
        {
            for (int i = 0; i < kMapCount; i++)
            {
                sDataReaderMaps[i] = new WeakIdentityHashMap();
            }
        }

        private readonly SQLAgentConfiguration fConfiguration;

        public CancelableDataReaderToSQLMappingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            this.fConfiguration = SQLAgentConfiguration.getInstance(agent);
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
        /// Does nothing on entry, because the data reader only exists as the call's return value,
        /// and that is read in ITracer_finishTrace.
        /// </summary>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // The wall-clock finish time becomes the record's generated time, which
            // getGeneratedTime returns later.
            long time = data.getWallClockFinishTime();

            System.Data.IDbCommand command = null;
            System.Data.IDataReader dataReader = null;

            if (!data.hasInvocationParametersAvailable())
            {
                getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] This tracer requires parameter access");
                return;
            }

            object com = data.getInvocationObject();
            // A record is made only when an IDbCommand returned an IDataReader. A command call
            // that returns anything else is ignored without a message, while a non-command
            // invocation object is logged.
            if (com is System.Data.IDbCommand)
            {

                object reader = data.getInvocationReturnValueAsObject();
                if (reader is System.Data.IDataReader)
                {
                    command = (System.Data.IDbCommand)com;
                    dataReader = (System.Data.IDataReader)reader;
                }
            }
            else if (com != null)
            {
                getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] Applied to unexpected type: " + com.GetType().ToString());
            }

            if (command != null && dataReader != null)
            {
                // Passed to getNormalizedSQL as the maximum length of the normalized text.
                int a = fConfiguration.getNormalizedMaxSQLLength();
                System.Data.IDbConnection conn = null;
                try
                {
                    // Reaches the connection through the private fields m_cmd and then
                    // _activeConnection, the same path used by
                    // CancelableDatabaseNameFormatter.getConnection. If a field is missing,
                    // GetField returns null and the next GetValue throws NullReferenceException.
                    // That exception is caught, as is TargetException, and conn stays null.
                    var cls = command.GetType();
                    var fld = cls.GetField("m_cmd", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    var value = fld.GetValue(command);
                    var cls2 = value.GetType();
                    var fld2 = cls2.GetField("_activeConnection", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                    conn = (System.Data.IDbConnection)fld2.GetValue(value);
                }
                catch (System.Reflection.TargetException)
                {
                    getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] Could not retrieve Connection Object");
                }
                catch (System.NullReferenceException)
                {
                    getModuleFeedback().debug("[CancelableDataReaderToSQLMappingTracer] Could not retrieve Connection Object");
                }

                // A null conn gives "Unknown Database", and failed reflection in the formatter
                // gives "Unknown" or the text "null". The record is therefore still stored,
                // holding those fallback values.
                String databaseName = CancelableDatabaseNameFormatter.getDatabaseName(getModuleFeedback(), conn);
                String commandType = CancelableDatabaseNameFormatter.getCommandType(getModuleFeedback(), command);
                String sql = CancelableDatabaseNameFormatter.getNormalizedSQL(getModuleFeedback(), command, a);
                if (databaseName != null && commandType != null && sql != null)
                {
                    putInMaps(dataReader, databaseName, commandType, sql, time);
                }
            }
        }

        /// <summary>
        /// Supplies a new empty WeakIdentityHashMap as the initial value of threadLocalMap.
        /// putInMaps and getFromMaps cast and use that value with no null check.
        /// </summary>
        private class AnonymousClassThreadLocal : ThreadLocalGlue
        {
            protected override System.Object initialValue()
            {
                return new WeakIdentityHashMap();
            }
        }

        /// <summary>
        /// Holds what was known when one reader was created. Every field is set once in the
        /// constructor and is read-only afterwards.
        /// </summary>
        private class DataReaderCreationRecord
        {
            private readonly string fDatabaseName;
            private readonly string fCommandType;
            private readonly string fSQL;
            private readonly long fGeneratedTime;

            public DataReaderCreationRecord(String databaseName, String commandType, String sql, long generatedTime)
            {
                this.fDatabaseName = databaseName;
                this.fCommandType = commandType;
                this.fSQL = sql;
                this.fGeneratedTime = generatedTime;
            }

            public string getDatabaseName()
            {
                return fDatabaseName;
            }
            public string getCommandType()
            {
                return fCommandType;
            }
            public string getSQL()
            {
                return fSQL;
            }

            public long getGeneratedTime()
            {
                return fGeneratedTime;
            }
        }

        /// <summary>
        /// Static, so every instance of this tracer shares the same per-thread maps.
        /// </summary>
        private static ThreadLocalGlue threadLocalMap = new AnonymousClassThreadLocal();

        /// <summary>
        /// Writing to the shared stripe lets lookups on other threads find the record. Writing to
        /// the thread's own map lets the same thread find it later without taking a lock.
        /// </summary>
        private void putInMaps(object dataReader, String databaseName, String commandType, String sql, long generatedTime)
        {
            DataReaderCreationRecord record = new DataReaderCreationRecord(databaseName, commandType, sql, generatedTime);
            putInStaticMap(dataReader, record);
            WeakIdentityHashMap map = (WeakIdentityHashMap)threadLocalMap.getValue();
            map.put(dataReader, record);
        }

        /// <summary>
        /// Example: a hash code of 70 gives 70 &amp; 31 = 6; a hash code of -1 gives 31.
        /// </summary>
        private static int getIndex(object key)
        {
            return key.GetHashCode() & kMapBitField;
        }

        private static void putInStaticMap(object key, object value)
        {
            WeakIdentityHashMap map = sDataReaderMaps[getIndex(key)];
            lock (map)
            {
                map.put(key, value);
            }
        }

        private static object getFromStaticMap(object key)
        {
            WeakIdentityHashMap map = sDataReaderMaps[getIndex(key)];
            lock (map)
            {
                return map.get_Renamed(key);
            }
        }

        /// <summary>
        /// The thread's own map is read without a lock because only the current thread uses it. On
        /// a miss, the shared stripe is consulted under its lock, and a hit is copied into the
        /// thread's map so that later lookups of that reader on this thread skip the lock. An
        /// unknown reader returns null and nothing is cached.
        /// </summary>
        private static DataReaderCreationRecord getFromMaps(object key)
        {
            WeakIdentityHashMap map = (WeakIdentityHashMap)threadLocalMap.getValue();
            DataReaderCreationRecord obj = (DataReaderCreationRecord)map.get_Renamed(key);
            if (obj == null)
            {
                obj = (DataReaderCreationRecord)getFromStaticMap(key);
                if (obj != null)
                {
                    map.put(key, obj);
                }
            }
            return obj;
        }

        private static DataReaderCreationRecord getRecord(System.Data.IDataReader reader)
        {
            return getFromMaps(reader);
        }

        /// <summary>
        /// This null check, and the same check in the getters below, keeps getIndex from calling
        /// GetHashCode on a null reader.
        /// </summary>
        public static bool hasReader(System.Data.IDataReader reader)
        {
            return (reader != null) && (getRecord(reader) != null);
        }

        public static string getDatabaseName(System.Data.IDataReader reader)
        {
            if (reader != null)
            {
                DataReaderCreationRecord rec = getRecord(reader);
                if (rec != null)
                {
                    return rec.getDatabaseName();
                }
            }
            return null;
        }

        public static string getCommandType(System.Data.IDataReader reader)
        {
            if (reader != null)
            {
                DataReaderCreationRecord rec = getRecord(reader);
                if (rec != null)
                {
                    return rec.getCommandType();
                }
            }
            return null;
        }

        public static string getSQL(System.Data.IDataReader reader)
        {
            if (reader != null)
            {
                DataReaderCreationRecord rec = getRecord(reader);
                if (rec != null)
                {
                    return rec.getSQL();
                }
            }
            return null;
        }

        public static long getGeneratedTime(System.Data.IDataReader reader)
        {
            if (reader != null)
            {
                DataReaderCreationRecord rec = getRecord(reader);
                if (rec != null)
                {
                    return rec.getGeneratedTime();
                }
            }
            // Also returned when no record exists, so a missing record cannot be told apart from a
            // stored time of 0.
            return 0L;
        }
    }
}
