/*
 * Records which connection produced each transaction by reading the return value of a traced
 * connection method once the call finishes. Other code reads this mapping back through the static
 * getConnection method. Entries live in two places: a per-thread WeakWeakIdentityHashMap cache,
 * and 32 shared maps that each have their own lock. Writes go to both, and reads try the thread
 * cache first. startTrace does nothing, so all the work happens at finish.
 */
using System;
using System.Data;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.sqlagent
{
	public sealed class TransactionToConnectionMappingTracer : ASingleInstanceTracerFactory
	{
		/// <summary>
		/// kMapCount must stay a power of two, so that masking with kMapBitField (31) picks every
		/// stripe from 0 to 31.
		/// </summary>
		private static readonly int kMapCount = 32;
		private static readonly int kMapBitField = kMapCount - 1;
		/// <summary>
		/// Each shared stripe is locked on its own, so threads storing different transactions
		/// usually take different locks.
		/// </summary>
		private static readonly WeakWeakIdentityHashMap[] sTransactionMaps = new WeakWeakIdentityHashMap[kMapCount];
		private readonly SQLAgentConfiguration fConfiguration;
		/// <summary>
		/// Each thread gets its own map from AnonymousClassThreadLocal.initialValue, which is read
		/// and written without locking.
		/// </summary>
		private static ThreadLocalGlue threadLocalMap = new AnonymousClassThreadLocal();

		public TransactionToConnectionMappingTracer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, Object sampleTracedObject)
			: base(agent, parameters, probe, sampleTracedObject)
		{
			fConfiguration = SQLAgentConfiguration.getInstance(agent);
		}

		static TransactionToConnectionMappingTracer()
		{
			// The bound i <= kMapBitField covers all 32 slots, from 0 to 31.
			for (int i = 0; i <= kMapBitField; i++)
				sTransactionMaps[i] = new WeakWeakIdentityHashMap();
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
			// Without parameter access, no mapping is recorded and the call only logs at debug
			// level.
			if (!data.hasInvocationParametersAvailable())
			{
				getModuleFeedback().debug("[TransactionToConnectionMappingTracer] This tracer requires parameter access");
				return ;
			}

			Object tracedObject = data.getInvocationObject();

			IDbConnection connection = tracedObject as IDbConnection;

			//If the traced class is not a connection then inform the user
			if (connection != null)
			{
				Object returnValue = data.getInvocationReturnValueAsObject();
				// Only IDbTransaction return values are mapped. Any other return value is ignored
				// without logging.
				IDbTransaction reader = returnValue as IDbTransaction;
				if (reader != null)
				{
					mapIt(reader, connection);
				}
			}
			else if (tracedObject != null)
			{
				getModuleFeedback().debug("[TransactionToConnectionMappingTracer] Applied to unexpected type: " + tracedObject.GetType().ToString());
			}
		}

		private void mapIt(IDbTransaction transaction, IDbConnection connection)
		{
			// The calling thread's cache is updated first, then the shared stripe, so this thread
			// sees the entry without locking.
			WeakWeakIdentityHashMap cachedMap = (WeakWeakIdentityHashMap) threadLocalMap.getValue();
			cachedMap.put(transaction, connection);
			putInStaticMap(transaction, connection);
		}

		private static int getIndex(Object key)
		{
			// The mask clears every bit above the low five. For example, a hash of 70 gives 70 &
			// 31 = 6, and a hash of -1 gives 31, so negative hash codes still land in range.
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

		private static Object getFromStaticMap(IDbTransaction key)
		{
			WeakWeakIdentityHashMap map = sTransactionMaps[getIndex(key)];
			lock (map)
			{
				return map.get(key);
			}
		}

		/// <summary>
		/// Returns null for a null key or for a transaction never mapped. A hit in the shared
		/// stripe is copied into the caller's thread cache, so later lookups on that thread skip
		/// the lock.
		/// </summary>
		public static IDbConnection getConnection(IDbTransaction key)
		{
			if (key != null)
			{
				WeakWeakIdentityHashMap cachedMap = (WeakWeakIdentityHashMap) threadLocalMap.getValue();
				Object value = cachedMap.get(key);
				if (value == null)
				{
					value = getFromStaticMap(key);
					if (value != null)
					{
						cachedMap.put(key, value);
					}
				}
				return (IDbConnection) value;
			}
			return null;
		}

		private class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			protected override Object initialValue()
			{
				return new WeakWeakIdentityHashMap();
			}
		}
	}
}
