using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.adt;
using System.Data;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
    /// <summary>
    /// This is the tracer that will map the ADO.NET DataProvider's Transaction back to the 
    /// connection object that created it.  This tracer requires parameter access.
    /// The tracer is also responsible for reporting that a transaction has dirty work if one is committed.
    /// 
    /// Also note that you could use end trace for a Begin..(), but you would be unnecessarily coupling the
    /// tracer with the structure of the Transaction.
    /// </summary>
    public sealed class TransactionToConnectionMappingTracer : ASingleInstanceTracerFactory
    {
        // Must be a power of 2.
        private static int kMapCount = 32;
        private static int kMapBitField = kMapCount - 1;

        private static readonly WeakIdentityHashMapForDotnet[] sTransactionMaps;

        private readonly SQLAgentConfiguration fConfiguration;

        public TransactionToConnectionMappingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) : base(agent, parameters, probe, sampleTracedObject)
        {
            this.fConfiguration = SQLAgentConfiguration.getInstance(agent);
        }

        private static ThreadLocalGlue threadLocalMap = new AnonymousClassThreadLocal();

        static TransactionToConnectionMappingTracer()
        {
            // Build the array of hashmaps to be a little less contentious.
            sTransactionMaps = new WeakIdentityHashMapForDotnet[32];
            for (int i = 0; i <= kMapBitField; i++)
            {
                sTransactionMaps[i] = new WeakIdentityHashMapForDotnet();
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
            // nothing here
        }

        /// <summary>
        /// Only Begin-style calls on a connection that return an IDbTransaction are mapped; other
        /// return values are ignored.
        /// </summary>
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            if (!data.hasInvocationParametersAvailable())
            {
                getModuleFeedback().debug("[TransactionToConnectionMappingTracer] This tracer requires parameter access");
                return;
            }

            object target = data.getInvocationObject();
            IDbConnection connection = target as IDbConnection;
            if (connection != null)
            {
                object retVal = data.getInvocationReturnValueAsObject();
                IDbTransaction transaction = retVal as IDbTransaction;
                if (transaction != null)
                {
                    mapIt(transaction, connection);
                }
            }
            else
            if (target != null)
            {
                getModuleFeedback().debug("[TransactionToConnectionMappingTracer] Applied to unexpected type: " + target.GetType().ToString());
            }
        }

        /// <summary>
        /// The thread-local map is filled as well as the static one, so the same thread finds it
        /// without locking.
        /// </summary>
        private void mapIt(IDbTransaction transaction, IDbConnection connection)
        {
            WeakIdentityHashMapForDotnet map = (WeakIdentityHashMapForDotnet)threadLocalMap.getValue();
            map.put(transaction, connection);   // Map has null protection.
            putInStaticMap(transaction, connection);
        }

        private static int getIndex(object key)
        {
            // Note that if I used the IdentityHashMap here, this bit twiddling hack would be unnecessary.
            // Some access to the Identity hashCode will need to be exposed in .NORT.
            return key.GetHashCode() & kMapBitField;
        }

        private static void putInStaticMap(IDbTransaction key, IDbConnection value)
        {
            WeakIdentityHashMapForDotnet map = sTransactionMaps[getIndex(key)];

            // Synchronize on the map for thou shalt not access without synchronization
            lock (map)
            {
                map.put(key, value);
            }
        }

        private static object getFromStaticMap(IDbTransaction key)
        {
            WeakIdentityHashMapForDotnet map = sTransactionMaps[getIndex(key)];

            // Synchronize on the map for thou shalt not access without synchronization
            lock (map)
            {
                return map.get(key);
            }
        }

        /// <summary>
        /// Null transaction gives null. A static-map hit is cached in this thread's map for later
        /// lookups.
        /// </summary>
        public static IDbConnection getConnection(IDbTransaction key)
        {
            if (key != null)
            {
                // See if I know the transaction and it is the same one I thought it was...
                WeakIdentityHashMapForDotnet transactionsMap = (WeakIdentityHashMapForDotnet)threadLocalMap.getValue();
                object ret = transactionsMap.get(key);
                if (ret == null)
                {
                    ret = getFromStaticMap(key);
                    if (ret != null)
                    {
                        transactionsMap.put(key, ret);
                    }
                }

                return (IDbConnection)ret;
            }

            return null;
        }

        private class AnonymousClassThreadLocal : ThreadLocalGlue
        {
            protected override object initialValue()
            {
                return new WeakIdentityHashMapForDotnet();
            }
        }
    }
}
