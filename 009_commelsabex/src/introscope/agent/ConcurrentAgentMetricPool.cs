using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.adt;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent
{
	/// <summary>
	/// Metric pool backed by a concurrent map, with an optional cap (the clamp) on how many metrics
	/// may be created.
	/// </summary>
	public class ConcurrentAgentMetricPool : AgentMetric.IAgentMetricPool {

		/// <summary>
		/// Shared by all pools. 0 means the clamp was never hit, 1 means it was hit and the release
		/// event is still due, and 2 means the release event was published.
		/// </summary>
		private static volatile sbyte fMetricClampStatus = (sbyte) (0);

		private MapGlue fMetricMap;

		private IGuaranteedCounter fMetricCounter;

		private IModuleFeedbackChannel fFeedbackChannel;

		private volatile IAgent fAgent;

		public static readonly AgentMetric[] kZeroLengthAgentMetricArray = new AgentMetric[]{ };

		private String fDebugMetricName;

		/// <summary>
		/// A value of zero or less turns clamping off; see checkMetricClamp.
		/// </summary>
		private int fMetricClamp = -1;

		internal ConcurrentAgentMetricPool(IAgent agent)
		{
			this.fAgent = agent;
			this.fFeedbackChannel = agent.IAgent_getModuleFeedback();
			this.fMetricMap = agent.IAgent_getConcurrentMapFactory().getConcurrentMap(IConcurrentMapFactory_Fields.kAgentMetricPoolMapName)
				;
			this.fMetricCounter = agent.IAgent_getGuaranteedCounter();
			this.fDebugMetricName = agent.IAgent_getIndexedProperties().getProperty("introscope.agent.metric.pool.debug");
		}

		public virtual void  setMetricClamp(int clampVal)
		{
			// Resynchronises the counter with the real map size before the new clamp takes effect,
			// so the clamp counts metrics that already exist.
			this.fMetricCounter.getAndSet(this.fMetricMap.size());
			this.fMetricClamp = clampVal;
		}

		public virtual int getMetricClamp()
		{
			return this.fMetricClamp;
		}

		/// <summary>
		/// Takes a slot from the counter and returns false when no new metric may be created. When
		/// the count reaches the clamp exactly, that creation is still allowed and the warning is
		/// published once. Beyond the clamp, the slot is given back. Example: with a clamp of 100,
		/// the 100th next() warns and creates, and the 101st is refused.
		/// </summary>
		private bool checkMetricClamp()
		{
			if (this.fMetricClamp > 0)
			{
				int current = this.fMetricCounter.next();
				if (current >= this.fMetricClamp)
				{
					// Make sure that it decrements if over the fMetricClamp
					// Don't do it if right at it, b/c when metrics are removed, it decrements then
					// Note: This is an approximate clamping, so when the clamping is reached, there may be
					// a couple of metrics outstanding.  This is because the counter next is called, but if the
					// clamping value is reached, the count is decremented (so there is no overflow condition).
					if (current == this.fMetricClamp)
					{
						this.fFeedbackChannel.warn("Absolute metric clamp of " + this.fMetricClamp + " reached, no more metrics can be created.  Instrumentation on this application should be reduced.");
						this.fFeedbackChannel.warn("Note: if no more metrics can be created when the agent starts up, there may be exceptions in the startup process. Increasing the clamp value may solve these exceptions.");
						AgentEventPublisher.getInstance(this.fAgent).publishClampEvent(this.fMetricClamp, current, true);
						ConcurrentAgentMetricPool.fMetricClampStatus = (sbyte) (1);
						return true;
					}
					else
					{
						// reached clamping value, don't create new metric, but don't over count either
						this.fMetricCounter.prev();
						// don't count current because will decrement in remove
						return false;
					}
				}
				else
				{
					// The first creation that falls back under the clamp after a warning publishes
					// the release event, and does so only once.
					if (ConcurrentAgentMetricPool.fMetricClampStatus == (sbyte) (1))
					{
						AgentEventPublisher.getInstance(this.fAgent).publishClampEvent(this.fMetricClamp, current, false);
						ConcurrentAgentMetricPool.fMetricClampStatus = (sbyte) (2);
					}
				}
			}
			return true;
		}

		public virtual AgentMetric lookupMetricWithTypeCheck(String metricName, int metricType, bool doUntypedLookup, bool insertOnFailure)
		{
			bool needTypeCheck = doUntypedLookup;
			// An untyped lookup searches under the bind-later type and then checks the type of
			// whatever it finds.
			int lookupType = doUntypedLookup?MetricTypes.kBindLaterType:metricType;
			AgentMetric.AgentMetricKey thisKey = new AgentMetric.AgentMetricKey(metricName, lookupType);
			AgentMetric thisMetric = null;
			thisMetric = (AgentMetric) this.fMetricMap.getValue(thisKey);
			// A non-short-circuit &, so both operands are always evaluated. Neither one has side
			// effects here.
			if (thisMetric == null & insertOnFailure)
			{
				if (checkMetricClamp())
				{
					// Inserts under the requested type, not the lookup type.
					AgentMetric.AgentMetricKey insertKey = new AgentMetric.AgentMetricKey(metricName, metricType);
					thisMetric = new AgentMetric(metricName, metricType);
					needTypeCheck = false;
					// When an entry already exists, it is used and the map size does not grow, so the
					// slot taken by checkMetricClamp is given back.
					lock (this.fMetricMap)
					{
						AgentMetric existing = (AgentMetric) this.fMetricMap.getValue(insertKey);
						if (existing != null)
						{
							thisMetric = existing;
							this.fMetricCounter.prev();
						}
						else
						{
							this.fMetricMap.put(insertKey, thisMetric);
						}
					}
					// Logs the creation stack for names that contain the debug property's value,
					// to find where a metric is made.
					if (fDebugMetricName != null && metricName.Contains(fDebugMetricName))
					{
						fFeedbackChannel.info("Agent Metric Pool: metric " + metricName + " created from: " + Environment.StackTrace);
					}
				}
				else
				{
					// When the clamp refuses, the shared null metric is returned, not null.
					return AgentMetric.kNullAgentMetric;
				}
			}
			
			if (thisMetric != null & needTypeCheck)
			{
				int actualType = thisMetric.getAttributeType();
				// A type mismatch on an existing metric throws rather than returning it.
				if (!TypeInquisitor.isSameType(actualType, metricType))
				{
					ILocalizableMessage msg = new FormattedLocalizableMessage("Metric_Type_Mismatch", metricName); //$NON-NLS-1$
					throw new ConflictingTypesException("Mismatched metric types for " + metricName + ": Existing=" + actualType + " Requested=" + metricType, msg); //$NON-NLS-1$ //$NON-NLS-2$ //$NON-NLS-3$
				}
			}
			return thisMetric;
		}

		public virtual AgentMetric lookupExistingMetric(String metricName, bool throwOnFail)
		{
			// Looks up under the bind-later type only, so metrics stored under a concrete type may
			// not be found.
			AgentMetric.AgentMetricKey lookupKey = new AgentMetric.AgentMetricKey(metricName, MetricTypes.kBindLaterType);
			AgentMetric metric = (AgentMetric) fMetricMap.getValue(lookupKey);
			if (metric == null & throwOnFail)
			{
				throw new MetricNotFoundException("Failed to find metric: " + metricName); //$NON-NLS-1$
			}
			return metric;
		}

		public virtual AgentMetric[] getAllAgentMetrics()
		{
			CollectionGlue metricCollection = this.fMetricMap.values();
			AgentMetric[] metricArray = (AgentMetric[]) metricCollection.toArray(kZeroLengthAgentMetricArray);
			return metricArray;
		}

		public virtual AgentMetric[] getAgentMetrics(IObjectFilter filter)
		{
			ArrayListGlue filteredList = new ArrayListGlue(this.fMetricMap.size());
			IteratorGlue iter = this.fMetricMap.entrySet().iterator();
			MapEntryGlue entry;
			AgentMetric current;
			while (iter.hasNext())
			{
				entry = (MapEntryGlue) iter.next();
				current = (AgentMetric) entry.getValue();
				// Null values are skipped before the filter is called.
				if (current != null && filter.matches(current))
				{
					filteredList.add(current);
				}
			}
			return (AgentMetric[]) filteredList.toArray(kZeroLengthAgentMetricArray);
		}

		public virtual void  executeOnAllAgentMetrics(IObjectAction action)
		{
			IteratorGlue iter = this.fMetricMap.entrySet().iterator();
			while (iter.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) iter.next();
				AgentMetric metric = (AgentMetric) entry.getValue();
				// Null values are passed to the action unchecked.
				action.execute(metric);
			}
		}

		public virtual int getNumberAgentMetrics()
		{
			return this.fMetricMap.size();
		}

		private AgentMetric removeAgentMetric(AgentMetric.AgentMetricKey key)
		{
			// The counter is decremented only when an entry was actually removed, which keeps it
			// in step with the map size.
			AgentMetric metric = (AgentMetric) fMetricMap.remove(key);
			if (metric != null)
			{
				this.fMetricCounter.prev();
				// Freeing a slot after the clamp was hit publishes the release event once, with
				// the current map size.
				if (ConcurrentAgentMetricPool.fMetricClampStatus == (sbyte) (1))
				{
					AgentEventPublisher.getInstance(fAgent).publishClampEvent(fMetricClamp, getNumberAgentMetrics(), false);
					ConcurrentAgentMetricPool.fMetricClampStatus = (sbyte) (2);
				}
			}
			return metric;
		}

		public virtual AgentMetric removeAgentMetric(String metricName, int metricType)
		{
			AgentMetric.AgentMetricKey key = new AgentMetric.AgentMetricKey(metricName, metricType);
			return this.removeAgentMetric(key);
		}

		public virtual AgentMetric removeAgentMetric(AgentMetric metric)
		{
			// Creates the key to be exactly like AgentMetric.AgentMetricKey.
			// With this order (URL, Type), the metric is always untyped which should
			// always be the state when it's a "converted" metric.
			AgentMetric.AgentMetricKey key = new AgentMetric.AgentMetricKey(metric.getAttributeURL(null), metric.getAttributeType());
			return this.removeAgentMetric(key);
		}

		public virtual void  setNotUseThreadLocal()
		{
			/* does nothing - no threadLocal in this pool */
		}
	}
}
