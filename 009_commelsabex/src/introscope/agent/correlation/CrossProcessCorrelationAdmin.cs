using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.correlation
{
	/// <summary>
	/// Holds each thread's cross-process correlation cache: the correlation id, sequence id and
	/// parameters that travel with the calls a transaction makes to other processes. The cache is
	/// made on first use, so getCrossProcessCorrelationCache never returns null, and is replaced by
	/// a fresh one when the thread's transaction ends.
	/// </summary>
	public sealed class CrossProcessCorrelationAdmin
	{
		/// <summary>
		/// Source of the globally unique keys of outgoing trace ids.
		/// </summary>
		public static readonly GUIDGenerator sGuidGenerator = GUIDGenerator.getInstance();

		private static readonly ThreadLocalGlue sCrossProcessCache = new CrossProcessCacheThreadLocal();

		private CrossProcessCorrelationAdmin()
		{
		}

		/// <summary>
		/// The current thread's cache, made when the thread first asks.
		/// </summary>
		public static SharedCrossProcessData getCrossProcessCorrelationCache()
		{
			return (SharedCrossProcessData) sCrossProcessCache.getValue();
		}

		/// <summary>
		/// Drops the current thread's cache, so the next transaction on the thread starts with an
		/// empty one. The old object is not cleared, as work handed on from it may still read it.
		/// </summary>
		public static void invalidateCrossProcessDataCache()
		{
			sCrossProcessCache.setValue(new SharedCrossProcessData());
		}

		/// <summary>
		/// Makes the structure drop the thread's cache after each of its transactions ends.
		/// </summary>
		public static void registerEventListenerToTxnStructure(ITransactionStructure structure)
		{
			structure.registerTxnEventListener(new CacheInvalidatingListener());
		}

		private class CrossProcessCacheThreadLocal : ThreadLocalGlue
		{
			protected override object initialValue()
			{
				return new SharedCrossProcessData();
			}
		}

		/// <summary>
		/// Invalidates the cache once the last component of a transaction is gone; the other
		/// events leave it alone.
		/// </summary>
		private class CacheInvalidatingListener : ITransactionEventListener
		{
			public virtual void transactionComponentAddCallback(IAgent agent, IStackElement data)
			{
			}

			public virtual void transactionComponentRemoveCallback(IAgent agent, IStackElement data)
			{
			}

			public virtual void transactionStartedCallback(IAgent agent, IStackElement firstAddedComponent)
			{
			}

			public virtual void preTransactionEndCallback(IAgent agent, IStackElement lastRemoveComponent)
			{
			}

			public virtual void postTransactionEndCallback(IAgent agent, IStackElement lastRemoveComponent)
			{
				invalidateCrossProcessDataCache();
			}
		}
	}
}
