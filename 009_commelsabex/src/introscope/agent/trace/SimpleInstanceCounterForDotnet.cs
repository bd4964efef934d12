/*
 * Counts the live instances of one runtime class per probe and publishes that count as metrics.
 * Each tracer's finishTrace registers its metric name on the class's shared InstanceSet. It then
 * adds the invoked object, if its type name matches, and any non-null return value, deduplicated
 * by reference identity in a chained hash table of weak InstanceReference entries. A heartbeat
 * registered by the first constructor queues work on the agent's shared async queue. That work
 * purges references whose targets were collected, then sets every registered metric of every set
 * to that set's count. The static map, agent, heartbeat handle and tracking limit are shared by
 * all tracers of this class.
 */
using com.melsabex.util.feedback;

using com.melsabex.util.heartbeat;

using com.melsabex.dotnetglue.java.text;

using com.melsabex.dotnetglue.java.util;

using com.melsabex.introscope.spec.server;


using com.melsabex.dotnetglue.java.lang;

using com.melsabex.util.properties;

using com.melsabex.util.task;

using com.melsabex.introscope.agent;

using com.melsabex.introscope.agent.stat;

using com.melsabex.dotnetglue.java.lang.reference;

using com.melsabex.wilyassert;

using System;

namespace com.melsabex.introscope.agent.trace
{
	/// <summary>  SimpleInstanceCounterForDotnet keeps track of the number of instances of a single class.
	/// Instances are held through weak references; both the invoked object and the value
	/// returned from a traced method are counted.
	/// </summary>
	public sealed class SimpleInstanceCounterForDotnet:ASingleInstanceTracerFactory
	{
		/// <summary>
		/// Typed empty template passed to toArray so the map's values come back as an array that
		/// can be cast straight to InstanceSet[].
		/// </summary>
		private static readonly InstanceSet[] kZeroLengthInstanceSetArray = new InstanceSet[0];
		
		/// <summary>
		/// Maps a runtime full class name to its InstanceSet, so tracers on the same class share
		/// one set; locked by getInstanceSet and by both snapshot steps of the periodic update.
		/// </summary>
		private static MapGlue sClassToInstanceMap;
		
		/// <summary>
		/// Non-null once the heartbeat behavior is registered; initialize uses it as the marker
		/// that the static state is already built.
		/// </summary>
		private static IRegisteredBehavior sBehavior;
		
		/// <summary>
		/// Overwritten by every constructor, so it holds the agent passed most recently;
		/// finishTrace hands it to noticeMetricName.
		/// </summary>
		private static IAgent fAgent;
		
		//guard around the Instance Counter. 
		private static long sInstanceTrackingLimit;
		
		/// <summary>
		/// The set for this probe's class, shared with every other tracer whose probe reports the
		/// same runtime class name.
		/// </summary>
		private InstanceSet fInstanceSet;
		
		/// <summary>
		/// Heartbeat callback that does no counting itself; it queues the purge and metric update
		/// on the agent's shared async queue, so that work runs there rather than on the heartbeat
		/// thread.
		/// </summary>
		private sealed class InstanceCountingBehavior:ITimestampedRunnable
		{
			private class AnonymousClassASimpleExecutableItem:ASimpleExecutableItem
			{
				public AnonymousClassASimpleExecutableItem(InstanceCountingBehavior enclosingInstance)
				{
					InitBlock(enclosingInstance);
				}
				private void  InitBlock(InstanceCountingBehavior enclosingInstance)
				{
					this.enclosingInstance = enclosingInstance;
				}
				private InstanceCountingBehavior enclosingInstance;
				public InstanceCountingBehavior Enclosing_Instance
				{
					get
					{
						return enclosingInstance;
					}
					
				}
				/// <summary>
				/// Runs on the shared async queue with the agent captured when the behavior was
				/// created, not the static fAgent.
				/// </summary>
				public override void  IExecutableItem_execute()
				{
					updateInstanceCounts(Enclosing_Instance.fAgent);
				}
			}
			private IAgent fAgent;
			
			public InstanceCountingBehavior(IAgent agent)
			{
				fAgent = agent;
			}
			
			public void  ITimestampedRunnable_execute(long nowInMillis)
			{
				fAgent.IAgent_getSharedAsyncQueue().IExecutionQueue_addExecutableItem(new AnonymousClassASimpleExecutableItem(this));
			}
		}
		
		
		
		/// <summary>
		/// Per-class hash set of weak instance references plus the metrics that report its size;
		/// metric and instance state share one monitor, the set itself, since both lock getters
		/// return this.
		/// </summary>
		public sealed class InstanceSet
		{
			private static readonly IIntegerFluctuatingCounterDataAccumulator[] kZeroLengthMetricArray = new IIntegerFluctuatingCounterDataAccumulator[0];
			/// <summary>
			/// With the 0.75 load factor the first rehash happens when the 72nd reference is added
			/// (72 &gt; 95 * 0.75 = 71.25), growing the table to 191 buckets.
			/// </summary>
			private const  int kDefaultInitialCapacity = 95;
			
			private const  float kLoadFactor = (float) .75;

			private const int kWarnLogLimit = 20;
			/// <summary>
			/// Static, so the 20 warnings are shared by every InstanceSet rather than counted per
			/// class.
			/// </summary>
			private static int sWarnLoggerCount = 0;
			
			public System.String fClassName;
			
			//adaptive list, an IIntegerFluctuatingCounterDataAccumulator array may not be the most compact
			//choice, but it is the most readable given the rest of the APM code base. 
			private IIntegerFluctuatingCounterDataAccumulator[] fMetrics;
			
			/// <summary>
			/// Bucket array of singly linked chains through InstanceReference.fNext; rehash
			/// replaces it with a new array.
			/// </summary>
			private InstanceReference[] fTable;
			
			/// <summary>
			/// Counts references still linked in the table, including those whose targets were
			/// collected but not yet purged; both the tracking limit and the published metric value
			/// use it.
			/// </summary>
			private int fCount;

			/// <summary>
			/// Set only by noticeMetricName; noticeInstance logs through it, so it depends on
			/// finishTrace calling noticeMetricName first.
			/// </summary>
			private IAgent myagent;
			
			public InstanceSet(System.String className)
			{
				fClassName = className;
				fMetrics = kZeroLengthMetricArray;
				fTable = new InstanceReference[kDefaultInitialCapacity];
				fCount = 0;
			}
			
			private System.Object getMetricLock()
			{
				return this;
			}
			
			private System.Object getInstanceLock()
			{
				return this;
			}

			/// <summary>
			/// Returns the current bucket array without copying or locking; if a rehash happens
			/// after this call, the caller keeps walking the old array.
			/// </summary>
			public InstanceReference[] getInstanceReferenceArray()
			{
				return fTable;
			}
			
			/// <summary>
			/// Adds the metric for metricName unless an Equals-equal one is already registered. The
			/// array is copied and swapped instead of changed in place, so updateCounters can read
			/// fMetrics without the lock and still see a complete array.
			/// </summary>
			public void  noticeMetricName(IAgent agent, System.String metricName)
			{
	
				myagent = agent;
				IIntegerFluctuatingCounterDataAccumulator metric = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(metricName);
				lock (getMetricLock())
				{
					bool contains = false;
					for (int i = 0; i < fMetrics.Length; i++)
					{
						if (fMetrics[i].Equals(metric))
						{
							contains = true;
						}
					}
					if (!contains)
					{
						//create a new array with the added metric in it
	
						IIntegerFluctuatingCounterDataAccumulator[] newList = new IIntegerFluctuatingCounterDataAccumulator[fMetrics.Length + 1];
						System.Array.Copy((System.Array) fMetrics, 0, (System.Array) newList, 0, fMetrics.Length);
						newList[fMetrics.Length] = metric;
						fMetrics = newList;
					}
				}
			}
			
			public void  updateCounters()
			{
				IIntegerFluctuatingCounterDataAccumulator[] metricArray = fMetrics;
				int size = this.size();
				for (int i = 0; i < metricArray.Length; i++)
				{
					// Every registered metric receives the same absolute value, the set's count,
					// not an increment.
					metricArray[i].IIntegerCounterDataAccumulator_setValue(size);
				}
			}
			
			private int size()
			{
				lock (getInstanceLock())
				{
                    return fCount;
				}
			}
			
			/// <summary>
			/// The limit check reads fCount outside the lock and uses &gt;, so with the default
			/// 25000 a set can reach 25001 entries: at a count of 25000 the check passes and the
			/// add makes 25001, after which calls return early until a purge lowers the count.
			/// </summary>
			public void  noticeInstance(System.Object instance)
			{
				// exit out if the count is too high.
                if (fCount > SimpleInstanceCounterForDotnet.sInstanceTrackingLimit)
                {
                    // Logs at most kWarnLogLimit times across all sets; later rejections return
                    // silently.
                    if (sWarnLoggerCount < kWarnLogLimit )
                    {
                        myagent.IAgent_getModuleFeedback()
                                .warn("SimpleInstanceCounter: while tracking instances of type " + instance.GetType().FullName
                                      + " , too many instances are being tracked in a " +
                                      " short interval. Clamp limit of " + sInstanceTrackingLimit.ToString() +
                                      " has reached and " +
                                      " tracking new instances will stop. To raise clamp limit, add property " + "com.melsabex.introscope.agent.simpleInstanceCounter.referenceTrackingLimit");
                        ++sWarnLoggerCount;
                    }
                    return;
                }

				lock (getInstanceLock())
				{
					// The identity hash is taken once and stored in the reference, because the
					// bucket must still be found after the target has been collected and can no
					// longer be hashed.
					int hashCode = SystemGlue.identityHashCode(instance);
                    if (!contains(instance, hashCode))
                    {
						InstanceReference reference = new InstanceReference(instance, hashCode, this);
						add(reference);
                    }
				}
			}

			public void removeInstance(InstanceReference reference)
			{
				lock (getInstanceLock())
				{
					remove(reference);
				}
			}
			
			// from java.util.Hashtable
			private void  add(InstanceReference value_Renamed)
			{
				// Masking clears the sign bit so the remainder is never negative. Example: hash
				// 200 in a 95-bucket table gives 200 % 95 = 10, and the new reference becomes the
				// head of chain 10.
				int index = (value_Renamed.GetHashCode() & 0x7FFFFFFF) % fTable.Length;
				value_Renamed.fNext = fTable[index];
				fTable[index] = value_Renamed;
				fCount++;
                if (fCount > fTable.Length * kLoadFactor)
                {
                    rehash();
                }
			}

			// from java.util.Hashtable
			private void  remove(InstanceReference value_Renamed)
			{
				// Uses the stored hash, so a reference whose target is already collected still
				// maps to the bucket add or rehash put it in.
				int index = (value_Renamed.GetHashCode() & 0x7FFFFFFF) % fTable.Length;
				
				InstanceReference prev = null;
				// need to cast as this is running in 1.1 .NET (sob)
				for (InstanceReference e = fTable[index]; e != null; e = e.fNext)
				{
					// only compare for identity. We don't want 2 instances using .equals to 
					if ((System.Object) e == (System.Object) value_Renamed)
					{
						// Removing the chain head updates the bucket slot; otherwise the
						// predecessor is linked past the removed entry.
						if (prev == null)
						{
							fTable[index] = e.fNext;
						}
						else
						{
							prev.fNext = e.fNext;
						}
						fCount--;
						return ;
					}
					prev = e;
				}
                // Reached only when the reference is in no chain of its bucket; the count is left
                // unchanged.
                Assertion.melsabexFail("should never try and remove an instance reference not in the set");
            }
			
			// from java.util.Hashtable
			private bool contains(System.Object instance, int hashcode)
			{
				// need to cast as this is running in 1.1 .NET (sob)
				for (InstanceReference reference = fTable[(hashcode & 0x7FFFFFFF) % fTable.Length]; reference != null; reference = reference.fNext)
				{
					// only compare for identity. We don't want 2 instances using .equals to 
					if (reference.getTarget() == instance)
					{
						return true;
					}
				}
				
				// No reference in the bucket targets this exact object; collected references have
				// a null target and never match a live instance.
				return false;
			}
			
			// from java.util.Hashtable
			private void  rehash()
			{
				// Grows to 2n+1 buckets, e.g. 95 to 191 to 383.
				InstanceReference[] newTable = new InstanceReference[fTable.Length * 2 + 1];
				
				for (int i = 0; i < fTable.Length; i++)
				{
					// need to cast as this is running in 1.1 .NET (sob)
					for (InstanceReference old = fTable[i], e; old != null; old = e)
					{
						// Saves the successor before old.fNext is overwritten by the relink below,
						// which would otherwise cut off the rest of the chain.
						e = old.fNext;
						
						int newIndex = (old.GetHashCode() & 0x7FFFFFFF) % newTable.Length;
						InstanceReference chainHead = newTable[newIndex];
                        old.fNext = chainHead;
						newTable[newIndex] = old;
					}
				}
				fTable = newTable;
			}
		}
		
		/// <summary>
		/// InstanceReference is a WeakReference that keeps track of the InstanceSet associated with the weak reference.
		/// </summary>
		public sealed class InstanceReference:WeakReferenceGlue
		{
			/// <summary>
			/// Identity hash of the target captured at construction; GetHashCode returns it for the
			/// reference's whole life, even after the target is collected.
			/// </summary>
			private int fHashCode;
			
			public InstanceSet fInstanceSet;
			
			public InstanceReference fNext;
			
			public InstanceReference(Object instance, int hashCode, InstanceSet instanceSet) : base(instance)
			{
				fInstanceSet = instanceSet;
				fHashCode = hashCode;
			}

            /// <summary>
            /// Compares current targets by reference, so two distinct references whose targets were
            /// both collected compare equal (both null); the set unlinks by reference identity and
            /// does not use this.
            /// </summary>
            public override bool Equals(object o)
            {
                if (this == o)
                {
                    return true;
                }
                if (!(o is InstanceReference))
                {
                    return false;
                }

                // Note that we need to call getTarget() here to see
                // if this weak reference object has been cleared.
                Object thisReferent = this.getTarget();
                Object otherReferent = ((InstanceReference)o).getTarget();
                return (thisReferent == otherReferent);
            }
			
			public override int GetHashCode()
			{
				return fHashCode;
			}
		}
		
		/// <summary>*
		/// Unit test only.
		/// </summary>
		internal static void  debug_updateInstanceCounts(IAgent agent)
		{
			// Runs the purge and metric update synchronously on the caller's thread instead of
			// through the async queue.
			updateInstanceCounts(agent);
		}
		
		
		
		
		/// <summary>*
		/// Returns the instance set for a class name, creating it when needed
		/// </summary>
		/// <param name="className"></param>
		/// <returns></returns>
		private static InstanceSet getInstanceSet(System.String className)
		{
			// Holding the map lock makes lookup and creation one step, so concurrent constructors
			// for the same class name get the same InstanceSet.
			lock (sClassToInstanceMap)
			{
				InstanceSet val = (InstanceSet) sClassToInstanceMap.getValue(className);
				if (val == null)
				{
					val = new InstanceSet(className);
					sClassToInstanceMap.put(className, val);
				}
				return val;
			}
		}
		
		
		/// <summary>*
		/// Removes all null/finalized references and updates all metric counts
		/// </summary>
		private static void  updateInstanceCounts(IAgent agent)
		{
			InstanceSet[] instanceSetArray;
			// Only the snapshot of sets is taken under the map lock; each purge removal locks just
			// its own set.
			lock (sClassToInstanceMap)
			{
				CollectionGlue values = sClassToInstanceMap.values();
				Object[] kemptyarray = kZeroLengthInstanceSetArray;
              instanceSetArray = (InstanceSet[])values.toArray(kemptyarray);
                                                        }
			for (int i = 0; i < instanceSetArray.Length; i++)
			{
				InstanceSet instanceSet = instanceSetArray[i];
				purge(instanceSet);
			}
			// Metrics are set after all purges, so each reports a count with collected instances
			// removed.
			updateCountMetrics(agent);
		}
		
		
		/// <summary>*
		/// Removes the references whose targets have been collected
		/// </summary>
		/// <param name="instanceSet"></param>
		private static void  purge(InstanceSet instanceSet)
		{
			InstanceReference[] referenceArray = instanceSet.getInstanceReferenceArray();
			for (int i = 0; i < referenceArray.Length; i++)
			{
				InstanceReference reference = referenceArray[i];
				if (reference != null)
				{
                    InstanceReference next = null;
					do 
					{
						// Captures the successor first so the walk continues along the chain after
						// the current entry is unlinked.
						next = reference.fNext;
						if (reference.getTarget() == null)
						{
							instanceSet.removeInstance(reference);
						}
						reference = next;
					}
					while (next != null);
				}
			}
		}
		
		
		/// <summary>
		/// Takes a fresh snapshot, so a set created during the purge still has its metrics updated.
		/// </summary>
		private static void  updateCountMetrics(IAgent agent)
		{
			InstanceSet[] instanceSetArray;

			lock (sClassToInstanceMap)
			{
				CollectionGlue values = sClassToInstanceMap.values();
				Object[] kemptyarray = kZeroLengthInstanceSetArray;
                instanceSetArray = (InstanceSet[])values.toArray(kemptyarray);
                                                        }
			for (int i = 0; i < instanceSetArray.Length; i++)
			{
				InstanceSet dinfo = instanceSetArray[i];
				dinfo.updateCounters();
			}
		}
		
		
		
		/// <summary>
		/// </summary>
		/// <param name="agent"></param>
		private static void  initialize(IAgent agent)
		{
			// The type lock serializes constructors; only the first, while sBehavior is null,
			// builds the map, reads the limit and registers the heartbeat, but every call replaces
			// fAgent.
			lock (typeof(SimpleInstanceCounterForDotnet))
			{
				fAgent = agent;
				if (sBehavior == null)
				{
					sClassToInstanceMap = new HashMapGlue();
                    // Falls back to kInstanceTrackingClamp (25000) when the property gives no
                    // value.
                    sInstanceTrackingLimit =
                        agent.IAgent_getIndexedProperties().getLongProperty(kTrackingProperty, kInstanceTrackingClamp);
    															
					sBehavior = agent.IAgent_getConfigHeartbeat().addBehavior(new InstanceCountingBehavior(agent), "Simple Instance Counter", true, KIntroscopeConstants_Fields.kAgentDefaultHarvestingPeriodInMillis, true);
				}
			}
		}
		
        private const string kTrackingProperty = "com.melsabex.introscope.agent.simpleInstanceCounter.referenceTrackingLimit";
        private const int kInstanceTrackingClamp = 25000;

        /// <summary>
        /// initialize must run before getInstanceSet because it creates the map that getInstanceSet
        /// locks on.
        /// </summary>
        public SimpleInstanceCounterForDotnet(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject):base(agent, parameters, probe, sampleTracedObject)
        {
            initialize(agent);
            fInstanceSet = getInstanceSet(probe.getRuntimeFullClassName());
        }

	    public override bool ITracerFactory_isShutoff()
		{
			return false;
		}
		
		public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
		{
			return ReentrancyLevel.kNone;
		}

        /// <summary>
        /// Nothing is recorded on entry; all counting happens in finishTrace.
        /// </summary>
        public override void ITracer_startTrace(int tracerIndex,InvocationData data)
        {
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="tracerIndex"></param>
        /// <param name="data"></param>
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            object invocationObject = data.getInvocationObject();
            // Runs on every call and before any noticeInstance, which also sets the agent used for
            // the limit warning; each distinct parameterized name becomes another metric on the
            // same set.
            fInstanceSet.noticeMetricName(fAgent, formatParameterizedName(data));

            if (invocationObject != null)
            {
                // Only an invoked object whose runtime type name exactly equals the set's class
                // name is counted, so instances of subclasses are skipped.
                bool paramMatch = invocationObject.GetType().FullName.Equals(fInstanceSet.fClassName);
                if (paramMatch)
                {
                    fInstanceSet.noticeInstance(invocationObject);
                }
            }

            // also add the return value to the instance set if this is a normal termination
            if (data.hasMethodResultAvailable())
            {
                // The return value is added with no type check, so a method returning another type
                // adds that object to this class's count.
                object returnValue = data.getInvocationReturnValueAsObject();
                if (returnValue != null )
                {
                    fInstanceSet.noticeInstance(returnValue);
                }
            }
        }
    }
}
