using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.transactiontrace
{
	/// <summary>
	/// A class used to hold status of Transaction Collection during a single transaction
	/// </summary>
	public class TransactionCollectStatus
	{
		/* ************************************************************ */
		/*
		* constructors
		*/
		public TransactionCollectStatus()
		{
			InitBlock();
		}
		private void  InitBlock()
		{
			this.cache = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
		}

		/* ************************************************************ */
		/*
		* Getting and setting the status flags
		*/
		
		public virtual bool getStopTracingFlag()
		{
			return stopTracingFlag;
		}
		
		public virtual bool getStopCheckingFlag()
		{
			return stopCheckingFlag;
		}
		
		public virtual bool getStartedTrackingOnStartTransaction()
		{
			return startedTrackingOnStartTransaction;
		}
		/* ************************************************************ */
		/*
		* Getting and setting the calculated statii
		*/
		public bool doTraceFlag;

		// this is useful in the async case, where we detect a transaction trace trigger but cannot immediately act upon it.
		// instead, we save it and then act on it later.
		public static System.Threading.AsyncLocal<bool> asyncDoTraceFlag = new System.Threading.AsyncLocal<bool>();
		
		public virtual bool getDoTraceFlag()
		{
			return doTraceFlag || asyncDoTraceFlag.Value;
		}

		public virtual void setDoTraceFlag(bool doTraceFlag)
		{
			this.doTraceFlag = doTraceFlag;
			// Setting false also clears the async value for the current execution context.
			asyncDoTraceFlag.Value = doTraceFlag;
		}

		public virtual bool isPickedTrace()
		{
			return pickedTrace;
		}
		
		public virtual void  setPickedTrace(bool picked)
		{
			pickedTrace = picked;
		}
		
		public virtual void  setTriggerCriterion(System.String criterion)
		{
			triggerCriterion = criterion;
		}
		
		public virtual System.String getTriggerCriterion()
		{
			return triggerCriterion;
		}
		
		public virtual int getHeadComponentCount()
		{
			return headComponentCount;
		}
		
		public virtual void incrementHeadComponentCount()
		{
			headComponentCount++;
		}
		
		
		public virtual void  setStopTracingFlag(bool state)
		{
			stopTracingFlag = state;
		}
		
		public virtual void  setStopCheckingFlag(bool state)
		{
			stopCheckingFlag = state;
		}
		
		public virtual void  setStartedTrakingOnStartTransaction()
		{
			startedTrackingOnStartTransaction = true;
		}
		
		/* ************************************************************ */
		/*
		* Filter parameters
		*/
		
		internal MapGlue filterParameters = new HashMapGlue();
		
		public virtual MapGlue getFilterParameters()
		{
			return filterParameters;
		}
		
		/* ************************************************************ */
		/*
		* Sampling
		*/
		internal bool isSampled_Renamed_Field;
		
		public virtual bool isSampled()
		{
			return isSampled_Renamed_Field;
		}
		
		public virtual void  setSampled(bool isSampled)
		{
			isSampled_Renamed_Field = isSampled;
		}
		
		
		/* ************************************************************ */
		/*
		* additional parameters
		*/
		public virtual MapGlue getParameters(IStackElement data)
		{
			MapGlue parameters = getFilterParameters();
			MapGlue parameters2 = data.getParameterCallbacks(parameters);
			
			// Callbacks may return a different map. Keeping it means the next call starts from
			// that map. The object casts make this a reference comparison.
			if ((object)parameters2 != (object)parameters)
			{
				filterParameters = parameters2;
			}
			return parameters2;
		}
		
		
		/* ************************************************************ */
		/*
		* extra filters that have been evaluated, and that need to now be re-checked, for the tail filtering use case.
		*/
		public virtual void  addFilterForTailCheck(ITransactionTraceFilter filter)
		{
			// No bounds check: addPendingFilters must run first, and the array only holds as many
			// entries as it sized it for (at least the pending filter count). Adding more throws
			// IndexOutOfRangeException.
			pendingTailFilters[pendingTailFilterCount++] = filter;
		}
		
		public virtual void  addFilterForTailCheckIfMissing(ITransactionTraceFilter filter)
		{
			for (int i = 0; i < pendingTailFilterCount; i++)
			{
				// Duplicates are detected by reference identity, in a linear scan up to the
				// current count.
				if (pendingTailFilters[i] == filter)
				{
					return ;
				}
			}

			pendingTailFilters[pendingTailFilterCount++] = filter;
		}
		
		/// <summary>
		/// The whole backing array is returned. It can hold null slots from removePendingTailFilter
		/// and unused slots past the count.
		/// </summary>
		public virtual ITransactionTraceFilter[] getFiltersForTailCheck()
		{
			return pendingTailFilters;
		}
		
		public virtual bool anyPendingTailFilters()
		{
			return pendingTailFilterCount != 0;
		}
		/* ************************************************************ */
		/*
		* additional filters that are triggered by end-of-transaction processing
		*/
		

		public virtual void  addPendingFilters(CollectionGlue filterEntries)
		{
			// An empty collection sets the count to 0 and returns early. The filter arrays and the
			// tail filter count keep their earlier values.
			pendingFilterCount = filterEntries.size();
			if (pendingFilterCount == 0)
			{
				return ;
			}
			MapEntryGlue[] lastPendingFilters = null;
			object[] lastPendingStatus = null;
			ITransactionTraceFilter[] lastPendingTailFilters = null;
			if (transactionCache != null)
			{
				lastPendingFilters = transactionCache.getPendingFilterArray();
				lastPendingStatus = transactionCache.getPendingFilterStatusArray();
				lastPendingTailFilters = transactionCache.getfTailFilterArray();
			}
			if (lastPendingFilters != null)
			{
				// Clearing first means slots past the new entries hold null rather than filters
				// left from an earlier use of the cached array.
				SupportClass.ArraySupport.Fill(lastPendingFilters, null);
				pendingFilters = (MapEntryGlue[]) filterEntries.toArray(lastPendingFilters);
			}
			else
			{
				pendingFilters = (MapEntryGlue[]) filterEntries.toArray(kEmptyEntryArray);
			}
			// The cached status array is reused only on an exact length match. For example, a
			// cached length of 3 with 2 filters allocates a new array of 2.
			if ((lastPendingStatus != null) && (lastPendingStatus.Length == pendingFilterCount))
			{
				pendingFilterStatus = lastPendingStatus;
			}
			else
			{
				pendingFilterStatus = new object[pendingFilterCount];
			}
			// The per-transaction cache is updated only when toArray or the status allocation
			// produced an array other than the cached one.
			if ((transactionCache != null) && ((pendingFilters != lastPendingFilters) || (pendingFilterStatus != lastPendingStatus)))
			{
				transactionCache.setPendingFilterArray(pendingFilters, pendingFilterStatus);
			}
			// The tail array is reused when it is at least as long as needed. A cached length of 5
			// with 3 filters is cleared and kept, so its length can exceed the count.
			if ((lastPendingTailFilters == null) || (lastPendingTailFilters.Length < pendingFilterCount))
			{
				pendingTailFilters = new ITransactionTraceFilter[pendingFilterCount];
				if (transactionCache != null)
				{
					transactionCache.setfTailFilterArray(pendingTailFilters);
				}
			}
			else
			{
				SupportClass.ArraySupport.Fill(lastPendingTailFilters, null);
				pendingTailFilters = lastPendingTailFilters;
			}
			pendingTailFilterCount = 0;
		}
		
		public virtual MapEntryGlue[] getPendingFilters()
		{
			return pendingFilters;
		}
		
		public virtual object[] getPendingFilterStatus()
		{
			return pendingFilterStatus;
		}
		
		public virtual void  clearPendingFilters()
		{
			// Only head filters are cleared here; the tail filter array and its count are
			// untouched.
			pendingFilterCount = 0;
			pendingFilters = null;
			pendingFilterStatus = null;
		}
		
		public virtual bool anyPendingHeadFilters()
		{
			return pendingFilterCount != 0;
		}
		
		public virtual void  removePendingHeadFilter(int index)
		{
			// The slot is nulled without compacting, so the indexes of the other pending filters
			// stay valid. anyPendingHeadFilters goes by the count, not by scanning slots.
			pendingFilterCount--;
			pendingFilters[index] = null;
		}
		
		public virtual void  removePendingTailFilter(int index)
		{
			pendingTailFilterCount--;
			pendingTailFilters[index] = null;
		}
		
		private static readonly MapEntryGlue[] kEmptyEntryArray = new MapEntryGlue[0];

		public SharedCrossProcessData cache;
		public System.Boolean stopTracingFlag;
		public System.Boolean stopCheckingFlag;
		public bool pickedTrace;
		public System.String triggerCriterion;
		public int headComponentCount;
		public bool startedTrackingOnStartTransaction;
		public bool fTriggerHeadFilterPass;
		private MapEntryGlue[] pendingFilters;
		private object[] pendingFilterStatus;
		private int pendingFilterCount = 0;
		private ITransactionTraceFilter[] pendingTailFilters;
		private int pendingTailFilterCount = 0;
		
		/* ************************************************************ */
		/*
		* Per transaction data, store in a non-volatile VM array, to avoid dealing with ThreadLocal expense
		*/
		internal ITransactionCache transactionCache = null;
		
		/* ************************************************************ */
		/*
		* Limiting the amount of components capturable per Trace
		* Assuming a Component is a method or socket call
		*/
		public int fComponentCountInTT = 0;
		public bool fComponentClampAlreadyHitForTT = false;
		public int fComponentClampAfterCount = 0;
		
		/// <summary> Increment and return component count. The method should be called before adding new component trace to Transaction Trace.
		/// It returns number of components in Transaction Trace after adding the new component.
		/// </summary>
		public virtual int incrementAndGetTxnTraceComponentCount()
		{
			return ++fComponentCountInTT;
		}
		
		
		/// <summary> Decrement component count and return.
		/// </summary>
		public virtual int decrementAndGetTxnTraceComponentCount()
		{
			return --fComponentCountInTT;
		}
		
		
		/// <summary> Sets internal flag saying the component count exceeded clamp limit, we will capture only
		/// first 'n' components for this transaction trace.
		/// </summary>
		public virtual void  markComponentClampAlreadyHitForTxn()
		{
			fComponentClampAlreadyHitForTT = true;
		}
		
		
		/// <summary> Returns if the component count exceeded clamp limit, we will capture only
		/// first 'n' components for this transaction trace.
		/// </summary>
		public virtual bool isComponentClampAlreadyHitForTxn()
		{
			return fComponentClampAlreadyHitForTT;
		}
		
		
		/// <summary> Increment the counter to count dropped components for this transaction trace, when
		/// the component count exceeded clamp limit
		/// </summary>
		public virtual void  incrementComponentClampAfterCount()
		{
			++fComponentClampAfterCount;
		}
		
		/// <summary> Returns the counter which keeps count for all the dropped components for this transaction trace,
		/// while 'n' components already captured, when
		/// the component count exceeded clamp limit
		/// </summary>
		public virtual int getComponentClampAfterCount()
		{
			return fComponentClampAfterCount;
		}
		
		
		/// <summary> Sets the per-transaction caching structure.
		/// This holds data and optimizations that are only used on a per-transaction basis.
		/// </summary>
		public virtual void  setTransactionCache(ITransactionCache cache)
		{
			transactionCache = cache;
		}
		
		/// <summary> Returns the errors already seen in this transaction, as held by the per-transaction caching structure.
		/// </summary>
		public virtual HashSetGlue getErrorsSeenInThisTxn()
		{
			// setTransactionCache must have been called first, since transactionCache is
			// dereferenced directly.
			return transactionCache.getErrorsSeenInThisTxn();
		}
	}
}
