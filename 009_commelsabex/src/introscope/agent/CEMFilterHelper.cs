/*
 * Keeps a process-wide, reference-counted set of business transaction names that have active
 * CEM-style trace filters, so that isTraceRequestedFor can answer per name. Counts come in
 * directly through cemFilterCreated and cemFilterRemoved, or through the agent-control add and
 * remove callbacks, which unwrap AND filters with getContainedCEMFilters and forward what they
 * find. All counts live in one static map, and every read or update locks that map. A name stays
 * requested until each create for it has been matched by a remove.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.enterprise;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent
{
	/// <summary> Agent side utility class to make tracking when users have requested CEM style TTs simpler.
	/// 
	/// </summary>
	public class CEMFilterHelper : ICEMFilterListener, IServerConnectionObserver
	{
		
		private CEMFilterHelper()
		{
		}
		
		/// <summary>
		/// The single shared instance, reached through getInstance because the constructor is
		/// private.
		/// </summary>
		private static CEMFilterHelper kInstance = new CEMFilterHelper();
		/// <summary>
		/// Maps a business transaction name to the number of active filters for it. An entry exists
		/// only while its count is at least 1.
		/// </summary>
		private static HashMapGlue kPublishedBTs = new HashMapGlue();
		
		public static CEMFilterHelper getInstance()
		{
			return kInstance;
		}
		
		
		public virtual void  cemFilterCreated(CEMBusinessTransactionTraceFilter cemFilterInfo)
		{
			lock (kPublishedBTs)
			{
				// The read and the write happen under the same lock, so concurrent creates for one
				// name cannot lose a count. For example, two "Checkout" filters take the count
				// from no entry to 1, then to 2.
				IntegerGlue currentCount = (IntegerGlue) kPublishedBTs.getValue(cemFilterInfo.getBusinessTransactionName());
				if (currentCount == null)
				{
					currentCount = new IntegerGlue(1);
				}
				else
				{
					currentCount = new IntegerGlue(currentCount.intValue() + 1);
				}
				kPublishedBTs.put(cemFilterInfo.getBusinessTransactionName(), currentCount);
			}
		}
		
		/// <summary>
		/// Each element is counted separately, so a name that appears twice in the array adds 2.
		/// </summary>
		public virtual void  cemFilterCreated(CEMBusinessTransactionTraceFilter[] cemFilterInfo)
		{
			for (int i = 0; i < cemFilterInfo.Length; i++)
			{
				this.cemFilterCreated(cemFilterInfo[i]);
			}
		}
		
		public virtual void  cemFilterRemoved(CEMBusinessTransactionTraceFilter cemFilter)
		{
			lock (kPublishedBTs)
			{
				IntegerGlue currentCount = (IntegerGlue) kPublishedBTs.getValue(cemFilter.getBusinessTransactionName());
				// Removing a name that has no entry is ignored, so the count never goes below 1
				// while an entry exists.
				if (currentCount != null)
				{
					int c = currentCount.intValue();
					// At a count of 1 the entry is deleted rather than set to 0, so that
					// containsKey returns false. For example, 2 becomes 1 and the entry is kept,
					// then 1 removes the entry.
					if (c == 1)
						kPublishedBTs.remove(cemFilter.getBusinessTransactionName());
					else
					{
						IntegerGlue newCount = new IntegerGlue(c - 1);
						kPublishedBTs.put(cemFilter.getBusinessTransactionName(), newCount);
					}
				}
			}
		}
		
		public virtual void  cemFilterRemoved(CEMBusinessTransactionTraceFilter[] cemFilterInfo)
		{
			for (int i = 0; i < cemFilterInfo.Length; i++)
			{
				this.cemFilterRemoved(cemFilterInfo[i]);
			}
		}
		
		public virtual bool isTraceRequestedFor(System.String btName)
		{
			lock (kPublishedBTs)
			{
				return kPublishedBTs.containsKey(btName);
			}
		}
		
		public virtual void  agentControlAddTTFilter(ITransactionTraceFilter filter)
		{
			// Only AND filters are inspected. Filters of any other kind leave the counts
			// unchanged.
			if (filter is AndTransactionTraceFilter)
			{
				AndTransactionTraceFilter andFilter = (AndTransactionTraceFilter) filter;
				CEMBusinessTransactionTraceFilter[] cemFilterInfo = this.getContainedCEMFilters(andFilter);
				if (cemFilterInfo != null)
					this.cemFilterCreated(cemFilterInfo);
			}
		}
		
		public virtual void  agentControlRemoveTTFilter(ITransactionTraceFilter filter)
		{
			if (filter is AndTransactionTraceFilter)
			{
				AndTransactionTraceFilter andFilter = (AndTransactionTraceFilter) filter;
				CEMBusinessTransactionTraceFilter[] cemFilterInfo = this.getContainedCEMFilters(andFilter);
				if (cemFilterInfo != null)
					this.cemFilterRemoved(cemFilterInfo);
			}
		}
		
		public virtual void  agentControlSetReportingState(bool report)
		{
		}
		
		public virtual void  agentControlStartReportingMetric(AgentMetric metric)
		{
		}
		
		public virtual void  agentControlStopReportingMetric(AgentMetric metric)
		{
		}
		
		public virtual void  serverConnected()
		{
		}
		
		public virtual void  serverConnectionCycleFailed(int cycleCount)
		{
		}
		
		public virtual void  serverDisconnected()
		{
		}
		
		/// <summary>
		/// Scans the AND filter's direct children in order and stops at the first one that is
		/// either a CEM filter, returning just that filter, or an OR filter, returning the CEM
		/// filters among its direct children. For example, AND(X, OR(CEM a, Y, CEM b), CEM c)
		/// yields [a, b], and c is never counted. The method returns null if no such child exists.
		/// </summary>
		public virtual CEMBusinessTransactionTraceFilter[] getContainedCEMFilters(AndTransactionTraceFilter andCEMTransactionTraceFilter)
		{
			ListGlue containedCEMFilters = new ArrayListGlue();
			ITransactionTraceFilter[] containedFilters = andCEMTransactionTraceFilter.getContainedTransactionFilters();
			for (int i = 0; i < containedFilters.Length; i++)
			{
				int type = containedFilters[i].ITransactionTraceFilter_getFilterType();
				if (CEMBusinessTransactionTraceFilter.getFilterType() == type)
				{
					containedCEMFilters.add(containedFilters[i]);
					return (CEMBusinessTransactionTraceFilter[]) containedCEMFilters.toArray(new CEMBusinessTransactionTraceFilter[0]
						);
				}
				else if (OrTransactionTraceFilter.getFilterType() == type)
				{
					AFilterListTransactionTraceFilter orCEMTransactionTraceFilter = (AFilterListTransactionTraceFilter) containedFilters[i];
					ITransactionTraceFilter[] orContainedTransactionFilters = orCEMTransactionTraceFilter.getContainedTransactionFilters();
					for (int j = 0; j < orContainedTransactionFilters.Length; j++)
					{
						type = orContainedTransactionFilters[j].ITransactionTraceFilter_getFilterType();
						if (CEMBusinessTransactionTraceFilter.getFilterType() == type)
						{
							containedCEMFilters.add(orContainedTransactionFilters[j]);
						}
					}
					// If the OR filter holds no CEM filters, this returns an empty array, and the
					// callers then loop zero times.
					return (CEMBusinessTransactionTraceFilter[]) containedCEMFilters.toArray(new CEMBusinessTransactionTraceFilter[0]
						);
				}
			}
			return null;
		}
	}
}
