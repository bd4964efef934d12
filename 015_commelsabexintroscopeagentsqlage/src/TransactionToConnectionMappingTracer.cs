/*
 * Remembers which connection created each transaction, so that code holding only an IDbTransaction
 * can find its connection through getConnection. When a traced call on an IDbConnection returns an
 * IDbTransaction, ITracer_finishTrace records the pair in two places. One is the calling thread's
 * map; the other is one of 32 static stripes chosen by the transaction's hash and locked on its
 * own. getConnection looks in the thread map first, then in the stripe, and copies a stripe hit
 * into the thread map.
 */
using System;
using System.Data;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.dotnetglue.java.lang;


namespace com.melsabex.introscope.agent.sqlagent
{
    public sealed class TransactionToConnectionMappingTracer : ASingleInstanceTracerFactory
    {
        /// <summary>
        /// kMapBitField is kMapCount - 1, so masking a hash with it gives a stripe index from 0 to
        /// 31.
        /// </summary>
        private static int kMapCount = 32;
        private static int kMapBitField = 31;

        private static readonly WeakWeakIdentityHashMap[] sTransactionMaps;

        private readonly SQLAgentConfiguration fConfiguration;

        public TransactionToConnectionMappingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {

            fConfiguration = SQLAgentConfiguration.getInstance(agent);
        }

        private static ThreadLocalGlue threadLocalMap = new AnonymousClassThreadLocal();

        private class AnonymousClassThreadLocal : ThreadLocalGlue
        {
            protected override System.Object initialValue()
            {
                return new WeakWeakIdentityHashMap();
            }
        }

        static TransactionToConnectionMappingTracer()
        {
            //Create the maps:
            sTransactionMaps = new WeakWeakIdentityHashMap[kMapCount];
            // Counting up to kMapBitField inclusive fills indexes 0 to 31, the same 32 entries
            // that kMapCount allocates.
            for (int i = 0; i <= kMapBitField; i++)
            {
                sTransactionMaps[i] = new WeakWeakIdentityHashMap();
            }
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
            //nothing to do
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            // The return value is read below, so without parameter access the tracer only logs and
            // records nothing.
            if (!data.hasInvocationParametersAvailable())
            {
                getModuleFeedback().debug("[TransactionToConnectionMappingTracer] This tracer requires parameter access");
                return;
            }

            System.Object tracedObject = data.getInvocationObject();

            // Only a connection target whose call returned a transaction is mapped. Any other
            // return value from a connection is ignored without a message, a non-connection target
            // is logged, and a null target is ignored.
            if (tracedObject is IDbConnection)
            {
                IDbConnection conn = (IDbConnection)tracedObject;
                System.Object returnedVal = data.getInvocationReturnValueAsObject();
                if (returnedVal is IDbTransaction)
                {
                    IDbTransaction trans = (IDbTransaction)returnedVal;
                    mapIt(trans, conn);
                    return;
                }
            }
            else if (tracedObject != null)
            {
                IModuleFeedbackChannel feedback = getModuleFeedback();
                feedback.debug("[TransactionToConnectionMappingTracer] Applied to unexpected type: " + tracedObject.GetType().ToString());
            }
        }

        private void mapIt(IDbTransaction transaction, IDbConnection connection)
        {
            // The thread map is written without a lock; the static stripe is shared across threads
            // and is written under its own lock.
            WeakWeakIdentityHashMap threadMap = (WeakWeakIdentityHashMap)threadLocalMap.getValue();
            threadMap.put(transaction, connection);
            putInStaticMap(transaction, connection);
        }

        private static int getIndex(object key)
        {
            // For example, a hash of 97 gives 97 & 31 = 1; negative hashes still give 0 to 31,
            // because only the low five bits remain.
            return key.GetHashCode() & kMapBitField;
        }

        private static void putInStaticMap(IDbTransaction key, IDbConnection value)
        {
            WeakWeakIdentityHashMap map = sTransactionMaps[getIndex(key)];
            lock (map)
            {
                map.put(key, value);
            }
        }

        private static object getFromStaticMap(IDbTransaction key)
        {
            WeakWeakIdentityHashMap map = sTransactionMaps[getIndex(key)];
            lock (map)
            {
                return map.get_Renamed(key);
            }
        }

        public static IDbConnection getConnection(IDbTransaction key)
        {
            // A null transaction returns null without touching any map, so getIndex never calls
            // GetHashCode on null.
            if (key != null)
            {
                WeakWeakIdentityHashMap map = (WeakWeakIdentityHashMap)threadLocalMap.getValue();
                System.Object value = map.get_Renamed(key);
                if (value == null)
                {
                    value = getFromStaticMap(key);
                    if (value != null)
                    {
                        // Caching the stripe hit per thread means repeated lookups of the same
                        // transaction on one thread take no lock.
                        map.put(key, value);
                    }
                }
                return (IDbConnection)value;
            }
            return null;
        }
    }
}
