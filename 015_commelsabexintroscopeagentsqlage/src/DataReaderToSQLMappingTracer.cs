/*
 * When a command call returns a data reader, captures the database name, command type, normalized
 * SQL and finish time, and keeps them keyed by the reader object for later calls on that reader.
 * finishTrace computes the values through DatabaseNameFormatter and stores one immutable record in
 * two places: a shared map picked by hash from 32 separately locked stripes, and a map private to
 * the current thread. The static getters, used by DataReaderNameFormatter and
 * DataReaderCloseTimer, read the thread map first and fall back to the shared stripe, copying hits
 * into the thread map.
 */
using System;
using System.Data;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.adt;
using com.melsabex.util.properties;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.sqlagent
{
    /**
     * Creates mappings from a DataReader to its associated database name,
     * command type, normalized SQL statement and SQL generated time.
     *
     * This is meant to be used in conjunction with a naming DataReaderNameFormatter to
     * use in naming metrics
     *
     */

    public sealed class DataReaderToSQLMappingTracer : ASingleInstanceTracerFactory
    {
        private readonly SQLAgentConfiguration fConfiguration;

        public DataReaderToSQLMappingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe,
            Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            fConfiguration = SQLAgentConfiguration.getInstance(agent);
        }

        /// <summary>
        /// No reentrancy level is applied, and the factory never reports itself shut off, so
        /// readers keep being recorded for the metrics built on them.
        /// </summary>
        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kNone;
        }

        public override Boolean ITracerFactory_isShutoff()
        {
            return false;
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
        }

        /// <summary>
        /// The wall-clock finish time of the command call becomes the reader's creation time, later
        /// returned by getGeneratedTime.
        /// </summary>
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // get the time the data reader was generated
            Int64 generatedTime = data.getWallClockFinishTime();

            IDbCommand command = null;
            IDataReader reader = null;

            // Without parameter access the returned reader cannot be read, so nothing is recorded.
            if (!data.hasInvocationParametersAvailable())
            {
                // return reader is the only item.
                getModuleFeedback().debug("[DataReaderToSQLMappingTracer] This tracer requires parameter access");
                return;
            }

            Object invocationObject = data.getInvocationObject();
            // Only an IDbCommand call whose return value is an IDataReader is recorded. A command
            // returning anything else, or a null traced object, passes silently; other traced
            // types are only logged.
            if (invocationObject is IDbCommand)
            {
                Object returnValue = data.getInvocationReturnValueAsObject();
                if (returnValue is IDataReader)
                {
                    command = (IDbCommand) invocationObject;
                    reader = (IDataReader) returnValue;
                }
            }
            else if (invocationObject != null)
            {
                // unexpected type...this can occur since name format string may bleed through to
                // other instrumentation.
                getModuleFeedback().debug( "[DataReaderToSQLMappingTracer] Applied to unexpected type: " + 
                    invocationObject.GetType().ToString() );
            }

            if (command != null && reader != null)
            {
                // find the SQL metadata
                int maxLength = fConfiguration.getNormalizedMaxSQLLength();

                // get values for metric naming tokens
                String databaseName = DatabaseNameFormatter.getDatabaseName(getModuleFeedback(), command.Connection);
                String commandType = DatabaseNameFormatter.getCommandType(getModuleFeedback(), command);
                String normalizedSQL = DatabaseNameFormatter.getNormalizedSQL(getModuleFeedback(), command, maxLength);

                // A record is stored only when all three values are non-null, so hasReader stays
                // false for readers whose metadata could not be built.
                if (databaseName != null && commandType != null && normalizedSQL != null)
                {
                    putInMaps(reader, databaseName, commandType, normalizedSQL, generatedTime);
                }
            }
        }

        /// <summary>
        /// Writing the thread map as well lets later lookups on the same thread skip the stripe
        /// lock. Other threads still find the record through the shared stripe.
        /// </summary>
        private void putInMaps(Object dataReader, String databaseName, String commandType, String sql, Int64 generatedTime)
        {
            DataReaderCreationRecord record = new DataReaderCreationRecord(databaseName, commandType, sql, generatedTime);
            putInStaticMap(dataReader, record);
            WeakIdentityHashMap map = (WeakIdentityHashMap) threadLocalMap.getValue();
            map.put(dataReader, record);
        }

        // The static Maps are chosen amongst a collection to reduce contention.

        // cannot be odd
        private static int kMapCount = 32;
        /// <summary>
        /// Masking with 31 keeps the low five bits of a hash, giving 0 to 31, one index per stripe.
        /// Changing kMapCount needs a matching mask of kMapCount - 1 over a power of two.
        /// </summary>
        private static int kMapBitField = 31;
        private static readonly WeakIdentityHashMap[] sDataReaderMaps = new WeakIdentityHashMap[kMapCount];
        /// <summary>
        /// Per-thread map, created by initialValue on a thread's first access. Only its owning
        /// thread touches it, so it is used without a lock.
        /// </summary>
        private static ThreadLocalGlue threadLocalMap = new AnonymousClassThreadLocal();

        /// <summary>
        /// Fills every stripe before first use, so an indexed entry of sDataReaderMaps is never
        /// null.
        /// </summary>
        static DataReaderToSQLMappingTracer()
        {
            for (int i = 0; i < kMapCount; i++)
            {
                sDataReaderMaps[i] = new WeakIdentityHashMap();
            }
        }

        private class AnonymousClassThreadLocal : ThreadLocalGlue
        {
            protected override Object initialValue()
            {
                return new WeakIdentityHashMap();
            }
        }

        /// <summary>
        /// Immutable, so one instance can sit in the shared stripe and in several thread maps at
        /// once.
        /// </summary>
        private class DataReaderCreationRecord
        {
            private readonly String fDatabaseName;

            private readonly String fCommandType;

            private readonly String fSQL;

            private readonly Int64 fGeneratedTime;

            public DataReaderCreationRecord(String databaseName, String commandType, String sql, Int64 generatedTime)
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

            public Int64 getGeneratedTime()
            {
                return fGeneratedTime;
            }
        }

        /// <summary>
        /// Example: hash 70 gives 70 &amp; 31 = 6, and a negative hash -5 gives 27, so the index is
        /// always 0 to 31. The key must be non-null: finishTrace stores only non-null readers, and
        /// each public getter checks for null first.
        /// </summary>
        private static int getIndex(Object key)
        {
            return key.GetHashCode() & kMapBitField;
        }

        // store
        // NOTE THIS CAN BE CACHE DIRTYING
        private static void putInStaticMap(Object key, Object value)
        {
            // Locks only the chosen stripe, so threads storing readers that hash to different
            // stripes do not wait on each other.
            WeakIdentityHashMap map = sDataReaderMaps[getIndex(key)];
            lock(map) {
                map.put(key, value);
            }
        }

        // retrieve
        // NOTE THIS CAN BE CACHE DIRTYING
        private static Object getFromStaticMap(Object key)
        {
            WeakIdentityHashMap map = sDataReaderMaps[getIndex(key)];
            Object returnValue;
            lock(map) {
                returnValue = map.get_Renamed(key);
            }
            return returnValue;
        }

        /// <summary>
        /// A hit in the shared stripe is copied into this thread's map. A miss in both maps is not
        /// remembered, so each later lookup for that reader takes the stripe lock again.
        /// </summary>
        private static DataReaderCreationRecord getFromMaps(Object key)
        {
            WeakIdentityHashMap map = (WeakIdentityHashMap) threadLocalMap.getValue();
            Object returnValue = map.get_Renamed(key);
            if (returnValue == null)
            {
                returnValue = getFromStaticMap(key);
                if (returnValue != null)
                {
                    map.put(key, returnValue);
                }
            }
            return (DataReaderCreationRecord) returnValue;
        }

        private static DataReaderCreationRecord getRecord(IDataReader reader)
        {
            return getFromMaps(reader);
        }

        public static Boolean hasReader(IDataReader reader)
        {
            return (reader != null && getRecord(reader) != null);
        }

        /// <summary>
        /// Each getter does its own full lookup and returns null for a null or unmapped reader.
        /// </summary>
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
        /// Returns 0 when the reader is null or has no record.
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
    }
}
