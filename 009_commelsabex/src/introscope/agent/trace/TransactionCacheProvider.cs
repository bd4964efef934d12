/*
 * Gives each thread its own transaction cache through a static thread-local that getCurrentCache
 * reads. The cache it hands out keeps no transaction data: its getters return null, zero or false,
 * and its setters and notifications do nothing. It also reports every transaction as aborted. Its
 * only working member is an InvocationDataThreadLocal created with each cache. getTopOfStack never
 * returns a stack element.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.spec.server.transactiontrace;
using System;
using System.Runtime.CompilerServices;
namespace com.melsabex.introscope.agent.trace
{
    
	using InvocationDataThreadLocal = InvocationData.InvocationDataThreadLocal;
	
	public class TransactionCacheProvider:ITransactionCacheProvider
	{
        
        /// <summary>
        /// Static, so every provider instance reads the same per-thread caches; it is assigned once
        /// in the static constructor.
        /// </summary>
        internal static readonly ThreadLocalGlue stack;
        
        public virtual ITransactionCache getCurrentCache()
        {
            // The cast relies on the initial value supplied by AnonymousClassThreadLocal.
            return (ITransactionCache) stack.getValue();
        }
        
        public virtual IStackElement getTopOfStack()
        {
            // Always null: this provider keeps no stack elements.
            return null;
        }
        /// <summary>
        /// Runs once before the class is first used, so stack is set before any getCurrentCache
        /// call.
        /// </summary>
        static TransactionCacheProvider() {
            stack = new AnonymousClassThreadLocal();
        }

        internal class AnonymousClassThreadLocal : ThreadLocalGlue
        {
            /// <summary>
            /// Supplies a fresh MyTransactionCache as the thread-local's initial value, so threads
            /// do not share one cache object.
            /// </summary>
            protected override object initialValue()
            {
                return new MyTransactionCache();
            }
        }

        /// <summary>
        /// Stores nothing. putInCache and getFromCache return null, and the filter, boundary and
        /// status setters have no effect on what the getters return.
        /// </summary>
        private class MyTransactionCache:ITransactionCache
		{
			public virtual ListGlue getTransactionInstanceList()
			{
				return null;
			}
			public virtual bool isTransactionAborted()
			{
				// Always true, regardless of anything set earlier.
				return true;
			}
			public virtual object putInCache(System.Object key, System.Object value_Renamed)
			{
				return null;
			}
			public virtual object getFromCache(System.Object key)
			{
				return null;
			}
			public virtual TransactionCollectStatus getTransactionCollectionStatus()
			{
				return null;
			}
			public virtual void  setTransactionCollectStatus(TransactionCollectStatus tcs)
			{
			}
			public virtual ITransactionElement getStartTransactionElement()
			{
				return null;
			}
			public virtual void  setStartTransactionElement(ITransactionElement element)
			{
			}
			public virtual MapEntryGlue[] getfPendingFilterArray()
			{
				return null;
			}
			public virtual void  setfPendingFilterArray(MapEntryGlue[] fPendingFilterArray)
			{
                    
			}
            
			public virtual ITransactionTraceFilter[] getfTailFilterArray()
			{
				return null;
			}
			public virtual void  setfTailFilterArray(ITransactionTraceFilter[] fTailFilterArray)
			{
			}
			public virtual IStallPoint getStallPoint()
			{
				return null;
			}
			public virtual int getThreadHashCode()
			{
				return 0;
			}
			
			public virtual HashSetGlue getErrorsSeenInThisTxn()
			{
				return null;
			}
			public virtual void  setFrontBoundary(System.String frontend)
			{
			}
			public virtual string getFrontend()
			{
				return null;
			}
			public virtual string getBackend()
			{
				return null;
			}
			public virtual void  setEndBoundary(System.String backend)
			{
			}
			public virtual void  incrementErrorMetric()
			{
			}
			public virtual void  unsetFrontBoundary(System.String frontend)
			{
			}
			public virtual void  unsetEndBoundary(System.String backend)
			{
			}
            
			/// <summary>
			/// Created together with the cache, so each cache owns a separate
			/// InvocationDataThreadLocal. getInvocationDataThreadLocal returns that same instance
			/// every time.
			/// </summary>
			private InvocationDataThreadLocal fInvocationDataThreadLocal = new InvocationData.InvocationDataThreadLocal();
			
			public virtual InvocationData.InvocationDataThreadLocal getInvocationDataThreadLocal()
			{
				return fInvocationDataThreadLocal;
			}

			public virtual MapEntryGlue[] getPendingFilterArray()
			{
				return null;
			}
		
			public virtual object[] getPendingFilterStatusArray()
			{
				return null;
			}

			public virtual void setPendingFilterArray(MapEntryGlue[] pendingFilterArray, object[] pendingFilterStatusArray)
			{
				return ;
			}

			public virtual void notifyStackElementOfNewCrossCorrelation(object key)
			{
				return ;
			}

			public virtual void addStackElementForNotificationOnCrossCorrelation(InvocationData data)
			{
				return ;
			}

			public virtual bool isCorrelationIdWasInvoked()
			{
				return false;
			}
        }
	}
}
