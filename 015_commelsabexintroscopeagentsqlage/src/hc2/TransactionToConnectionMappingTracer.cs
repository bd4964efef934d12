using System.Data;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.adt;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	/// <summary>
	/// Runs after a connection returns a transaction and records transaction-to-connection pairs so
	/// later tracers can find the connection.
	/// </summary>
	public sealed class TransactionToConnectionMappingTracer : ASingleInstanceTracerFactory
	{

		private readonly SQLAgentConfiguration fConfiguration;
		private static int kMapCount;
		private static int kMapBitField;
		private static readonly WeakIdentityHashMapForDotnet[] sTransactionMaps;
		private static ThreadLocalGlue threadLocalMap;


		private class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return new WeakIdentityHashMapForDotnet();
			}

		}


		public TransactionToConnectionMappingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
		: base(agent, parameters, probe, sampleTracedObject)
		{
			fConfiguration = SQLAgentConfiguration.getInstance(agent);

		}

		static TransactionToConnectionMappingTracer()
		{
			// Must stay a power of two so kMapBitField works as a mask in getIndex.
			kMapCount = 32; // Secondary hash of transaction objects for buckets.
			kMapBitField = kMapCount - 1;

			threadLocalMap = new AnonymousClassThreadLocal();
			sTransactionMaps = new WeakIdentityHashMapForDotnet[kMapCount];
			for (int i = 0; i <= kMapBitField; i++)
			{
				sTransactionMaps[i] = new WeakIdentityHashMapForDotnet();
			}
		}

		// Overridden
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}
		
		// Overridden
		public override bool ITracerFactory_isShutoff()
		{
			return false;
		}

		// Overridden
		public override void ITracer_startTrace(int tracerIndex, InvocationData data)
		{
			// Nothing to do here
		}
				
		// Overridden
		public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
		{
            // Without parameter access the return value, which is the transaction, cannot be read.
            if (!data.hasInvocationParametersAvailable())
            {
                getModuleFeedback().debug("[TransactionToConnectionMappingTracer] This tracer requires parameter access");
                return;
            }
			object invocationObject = data.getInvocationObject();
			IDbConnection connectionObject = invocationObject as IDbConnection;
			if (connectionObject != null)
			{
				object result = data.getInvocationReturnValueAsObject();
				IDbTransaction transactionObject = result as IDbTransaction;
				if (transactionObject != null)
				{
					this.mapIt(transactionObject, connectionObject);
				}
			}
			else if (invocationObject != null) 
			{
				getModuleFeedback().debug("[TransactionToConnectionMappingTracer] Applied to unexpected type: " + invocationObject.GetType().ToString());
			}
		}
		
		private void mapIt(IDbTransaction transaction, IDbConnection connection)
		{
			// Store in thread local map and global map for bespoke transaction-connection relationships.
			WeakIdentityHashMapForDotnet localMap = (WeakIdentityHashMapForDotnet) threadLocalMap.getValue();
			// The thread-local map is used by only one thread, so it is filled without a lock.
			localMap.put(transaction, connection);
			putInStaticMap(transaction, connection);
		}

		private static int getIndex(object key)
		{
			// Masks the hash to a bucket 0-31; for example, hash 100 gives 100 & 31 = 4. A
			// negative hash still lands in range.
			return key.GetHashCode() & kMapBitField;
		}

		// Store IDbConnection in bucketed, weakmap by IDbTransaction in static variable.
		private static void putInStaticMap(IDbTransaction key, IDbConnection value)
		{
			WeakIdentityHashMapForDotnet map = sTransactionMaps[getIndex(key)];
			// Each bucket is locked on its own, so threads only contend when their keys share a
			// bucket.
			lock (map)
			{
				map.put(key, value);
			}
		}

		// Lookup static bucketed weak map for connection from transaction.
		private static object getFromStaticMap(IDbTransaction key)
		{
			WeakIdentityHashMapForDotnet map = sTransactionMaps[getIndex(key)];
			lock (map)
			{
				return map.get_Renamed(key);
			}
		}

		/// <summary>
		/// Returns null for a null key or an unknown transaction.
		/// </summary>
		public static IDbConnection getConnection(IDbTransaction key)
		{
			if (key != null)
			{
				// First try and get the value from the thread local map
				WeakIdentityHashMapForDotnet localMap = (WeakIdentityHashMapForDotnet) threadLocalMap.getValue();
				object conn = localMap.get_Renamed(key);
				if (null == conn)
				{
					// If it isn't in the thread local map then look
					// for it in the primary weak iVarMap.
					conn = getFromStaticMap(key);
					if (conn != null)
					{
						// If it is in the global weak iVarMap then put it into
						// the thread local map.
						localMap.put(key, conn);
					}
				}

				return (IDbConnection) conn;
			}
			return null;
		}
	}
}
