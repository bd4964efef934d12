/*
 * Counts live instances of probed classes. Every counter for the same runtime class shares one
 * InstanceSet from a static map keyed by class name, and finishing a trace records the metric name
 * and adds two kinds of object as weak references: the traced object when its exact class matches,
 * and any non-null return value. A heartbeat behavior, registered once, queues work on the agent's
 * shared async queue. That work drains the reference queue of collected instances and then sets
 * each set's metrics to its current count. The first constructor sets up the static state under
 * the type lock, and new instances stop being tracked above a configurable limit.
 */
using com.melsabex.dotnetglue.java.lang.reference;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;

using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;
using com.melsabex.util.task;

namespace com.melsabex.introscope.agent.trace
{
    using com.melsabex.introscope.agent.stat;
    using com.melsabex.introscope.spec.server;

    public sealed class SimpleInstanceCounter : ASingleInstanceTracerFactory
    {
        /// <summary>
        /// Every InstanceReference is created with this queue; updateInstanceCounts polls it and
        /// removes each returned reference from its owning set.
        /// </summary>
        private static com.melsabex.dotnetglue.java.lang.reference.ReferenceQueueGlue sReferenceQueue;
		
        /// <summary>
        /// Maps a runtime full class name to its InstanceSet; all access locks on the map itself.
        /// </summary>
        private static com.melsabex.dotnetglue.java.util.MapGlue sClassToInstanceMap;
		
        /// <summary>
        /// Non-null once initialize has run, which makes it the guard against setting up the shared
        /// state twice.
        /// </summary>
        private static com.melsabex.util.heartbeat.IRegisteredBehavior sBehavior;
        /// <summary>
        /// Overwritten with the agent given to every constructor, and used by finishTrace to look
        /// up metrics.
        /// </summary>
        private static com.melsabex.introscope.agent.IAgent fAgent;

        /// <summary>
        /// A heartbeat callback that ignores the timestamp and hands the counting off to the
        /// agent's shared async queue rather than doing it on the heartbeat thread.
        /// </summary>
        private sealed class InstanceCountingBehavior : com.melsabex.util.heartbeat.ITimestampedRunnable
        {
            private class AnonymousClassASimpleExecutableItem : com.melsabex.util.task.ASimpleExecutableItem
            {
                private InstanceCountingBehavior enclosingInstance;
                public AnonymousClassASimpleExecutableItem(InstanceCountingBehavior enclosingInstance)
                {
                    InitBlock(enclosingInstance);
                }

                private void InitBlock(InstanceCountingBehavior enclosingInstance)
                {
                    this.enclosingInstance = enclosingInstance;

                }
                public InstanceCountingBehavior Enclosing_Instance
                {
                    get
                    {
                        return enclosingInstance;
                    }

                }
                public override void IExecutableItem_execute()
                {
                    updateInstanceCounts(Enclosing_Instance.fAgent);
                }
            }

            private IAgent fAgent;

            public InstanceCountingBehavior(IAgent agent)
            {
                fAgent = agent;
            }

            public void ITimestampedRunnable_execute(long nowInMillis)
            {
                fAgent.IAgent_getSharedAsyncQueue().IExecutionQueue_addExecutableItem(new AnonymousClassASimpleExecutableItem(this));
            }
        }

        /// <summary>
        /// Tracks the distinct live instances of one class as weak references in a chained hash
        /// table keyed by identity hash code, together with the counter metrics that are set to its
        /// size.
        /// </summary>
        public sealed class InstanceSet
        {
            private static readonly IIntegerFluctuatingCounterDataAccumulator[] kZeroLengthMetricArray = new IIntegerFluctuatingCounterDataAccumulator[0];
            private const int kDefaultInitialCapacity = 95;
            private const float kLoadFactor = 0.75f;
            public string fClassName;
            private IIntegerFluctuatingCounterDataAccumulator[] fMetrics;
            private InstanceReference[] fTable;
            private int fCount;
            private IAgent myagent;
            /// <summary>
            /// Static, so the cap of 20 warnings is shared by all sets rather than kept per class.
            /// </summary>
            private static int sWarnLoggerCount = 0;
            private const int kWarnLogLimit = 20;
            public InstanceSet(System.String className)
            {
                fClassName = className;
                fMetrics = kZeroLengthMetricArray;
                fTable = new InstanceReference[kDefaultInitialCapacity];
                fCount = 0;
            }

            /// <summary>
            /// Both lock accessors return this, so metric and instance changes use the same
            /// monitor.
            /// </summary>
            private System.Object getMetricLock()
            {
                return this;
            }

            private System.Object getInstanceLock()
            {
                return this;
            }

            public void noticeMetricName(IAgent agent, System.String metricName)
            {
                // The agent kept here is the one noticeInstance uses for its warning; finishTrace
                // calls this method first, so it is set before any instance is noticed.
                myagent = agent;
                // The accumulator is fetched outside the lock, and repeated names are detected
                // with Equals, so calling this on every trace adds each metric only once.
                IIntegerFluctuatingCounterDataAccumulator metric = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(metricName);
                lock (getMetricLock())
                {
                    bool alreadyExists = false;
                    for (int i = 0; i < fMetrics.Length; i++)
                    {
                        if (fMetrics[i].Equals(metric))
                        {
                            alreadyExists = true;
                        }
                    }
                    if (!alreadyExists)
                    {
                        // The array is copied and swapped rather than changed in place, so
                        // updateCounters can read fMetrics without the lock.
                        IIntegerFluctuatingCounterDataAccumulator[] newMetric = new IIntegerFluctuatingCounterDataAccumulator[fMetrics.Length + 1];
                        System.Array.Copy(fMetrics, 0, newMetric, 0, fMetrics.Length);
                        newMetric[fMetrics.Length] = metric;
                        fMetrics = newMetric;
                    }
                }
            }

            public void updateCounters()
            {
                IIntegerFluctuatingCounterDataAccumulator[] currentMetrics = fMetrics;
                // The count is read once, so all metrics of the set receive the same value.
                int localInstanceCount = size();
                for (int i = 0; i < currentMetrics.Length; i++)
                {
                    ((IIntegerCounterDataAccumulator)currentMetrics[i]).IIntegerCounterDataAccumulator_setValue(localInstanceCount);
                }
            }

            private int size()
            {
                lock (getInstanceLock())
                {
                    return fCount;
                }
            }

            public void noticeInstance(System.Object instance)
            {
                // The limit is checked before locking and with greater-than, so with the default
                // of 25000 the set still grows to 25001 before new instances are refused.
                if (fCount > sInstanceTrackingLimit)
                {
                    if (sWarnLoggerCount < kWarnLogLimit)
                    {
                        myagent.IAgent_getModuleFeedback().warn("SimpleInstanceCounter: while tracking instances of type " + instance.GetType().FullName + " , too many instances are being tracked in a " + " short interval. Clamp limit of " + sInstanceTrackingLimit + " has reached and " + " tracking new instances will stop. To raise clamp limit, add property " + "com.melsabex.introscope.agent.simpleInstanceCounter.referenceTrackingLimit");
                        sWarnLoggerCount++;
                    }
                    return;
                }
                
                lock (getInstanceLock())
                {
                    // The identity hash code here and the reference comparison in contains mean
                    // that objects are told apart by identity, not by their own Equals.
                    int ihc = com.melsabex.dotnetglue.java.lang.SystemGlue.identityHashCode(instance);
                    if (!contains(instance, ihc))
                    {
                        // The reference stores the same identity hash, so its GetHashCode selects
                        // the bucket that contains searched.
                        InstanceReference ref_Renamed = new InstanceReference(instance, ihc, this, sReferenceQueue);
                        add(ref_Renamed);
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

            private void add(InstanceReference value_Renamed)
            {
                // New entries go to the head of their bucket; with 95 buckets, the 72nd entry
                // exceeds 0.75 of the capacity and triggers a rehash to 191.
                int hash = (value_Renamed.GetHashCode() & 0x7FFFFFFF) % fTable.Length;
                value_Renamed.fNext = fTable[hash];
                fTable[hash] = value_Renamed;
                fCount++;
                if (fCount > fTable.Length * kLoadFactor)
                {
                    rehash();
                }
            }

            private void remove(InstanceReference value_Renamed)
            {
                // The stored hash stays valid after the target is collected, so a reference taken
                // from the queue still finds its bucket; entries are matched by reference
                // identity.
                int hash = (value_Renamed.GetHashCode() & 0x7FFFFFFF) % fTable.Length;
                InstanceReference previousEntry = null;
                for (InstanceReference entry = fTable[hash]; entry != null; entry = entry.fNext)
                {
                    if ((System.Object)entry == (System.Object)value_Renamed)
                    {
                        // found it!
                        if (previousEntry == null)
                        {
                            fTable[hash] = entry.fNext;
                        }
                        else
                        {
                            previousEntry.fNext = entry.fNext;
                        }
                        fCount--;
                        return;
                    }
                    previousEntry = entry;
                }
                // Reaching the end of the chain means the reference was not in the set, which is
                // reported as an assertion failure.
                com.melsabex.wilyassert.Assertion.melsabexFail("should never try and remove an instance reference not in the set");
            }

            private bool contains(System.Object instance, int hashcode)
            {
                for (InstanceReference entry = fTable[(hashcode & 0x7FFFFFFF) % fTable.Length]; entry != null; entry = entry.fNext)
                {
                    if (entry.getTarget() == instance)
                    {
                        return true;
                    }
                }
                return false;
            }

            private void rehash()
            {
                // Existing nodes are relinked into the new array rather than copied; this runs
                // only from add, which is called under the instance lock.
                InstanceReference[] newTable = new InstanceReference[fTable.Length * 2 + 1];
                for (int i = 0; i < fTable.Length; i++)
                {
                    InstanceReference entry = fTable[i];
                    InstanceReference nextEntry = null;
                    while (entry != null)
                    {
                        nextEntry = entry.fNext;
                        int hash = (entry.GetHashCode() & 0x7FFFFFFF) % newTable.Length;
                        InstanceReference nextEntryInNewTable = newTable[hash];
                        entry.fNext = nextEntryInNewTable;
                        newTable[hash] = entry;
                        entry = nextEntry;
                    }
                }
                fTable = newTable;
            }
        }

        /// <summary>
        /// A weak reference to a tracked instance that keeps its identity hash and its owning set,
        /// so the queue drain can remove it without the target; fNext chains it within its bucket.
        /// </summary>
        public sealed class InstanceReference:WeakReferenceGlue
        {
            public InstanceSet fInstanceSet;
            private int fHashCode;

            public InstanceReference fNext;
            public InstanceReference(System.Object instance, int hashCode, InstanceSet instanceSet, ReferenceQueueGlue referenceQueue)
                : base(instance, referenceQueue)
            {
                fInstanceSet = instanceSet;
                fHashCode = hashCode;
            }

            /// <summary>
            /// Two references are equal when their current targets are the same object.
            /// </summary>
            public override bool Equals(System.Object o)
            {
                if (this == o)
                {
                    return true;
                }
                if (!(o is InstanceReference))
                {
                    return false;
                }
                System.Object target1 = this.getTarget();
                System.Object target2 = ((InstanceReference)o).getTarget();
                return target1 == target2;
            }
            /// <summary>
            /// Returns the cached identity hash, so the value does not change when the target is
            /// gone.
            /// </summary>
            public override int GetHashCode()
            {
                return fHashCode;
            }
        }

        /// <summary>
        /// The property name read for the tracking limit; kInstanceTrackingClamp is its default.
        /// </summary>
        private const System.String kTrackingProperty = "com.melsabex.introscope.agent.simpleInstanceCounter.referenceTrackingLimit";
        private const int kInstanceTrackingClamp = 25000;
        private static long sInstanceTrackingLimit;
        private InstanceSet fInstanceSet;

        /// <summary>
        /// fAgent is replaced on every call, but the queue, map, limit and heartbeat behavior are
        /// created only on the first, with the behavior run at the agent's default harvesting
        /// period.
        /// </summary>
        private static void initialize(IAgent agent)
        {
            lock (typeof(SimpleInstanceCounter))
            {
                fAgent = agent;
                if (sBehavior == null)
                {
                    sReferenceQueue = new ReferenceQueueGlue();
                    sClassToInstanceMap = new HashMapGlue();
                    sInstanceTrackingLimit = agent.IAgent_getIndexedProperties().getLongProperty(kTrackingProperty, kInstanceTrackingClamp);
                    sBehavior = agent.IAgent_getConfigHeartbeat().addBehavior(new InstanceCountingBehavior(agent), "Simple Instance Counter", true, com.melsabex.introscope.spec.server.KIntroscopeConstants_Fields.kAgentDefaultHarvestingPeriodInMillis, true);
                }
            }
        }

        public SimpleInstanceCounter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, System.Object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            // initialize must run first, because getInstanceSet locks on sClassToInstanceMap,
            // which is null until then and would make the lock throw.
            initialize(agent);
            // Counters for the same runtime class get the same shared InstanceSet.
            fInstanceSet = getInstanceSet(probe.getRuntimeFullClassName());
        }

        /// <summary>
        /// This factory never reports itself as shut off and needs no reentrancy tracking.
        /// </summary>
        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }

        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kNone;
        }

        /// <summary>
        /// Nothing happens at start; all counting is done when the trace finishes.
        /// </summary>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            System.Object thisObject = data.getInvocationObject();
            // The formatted metric name is registered on every finish; noticeMetricName ignores
            // names it already knows.
            fInstanceSet.noticeMetricName(fAgent,formatParameterizedName(data));
            if (thisObject != null)
            {
                // Only an object whose full class name exactly equals the set's class is counted,
                // so calls on other classes that reach this probe are skipped.
                bool isDesiredClass = NameUtilities.getFullClassName(thisObject).Equals(fInstanceSet.fClassName);
                if (isDesiredClass)
                {
                    fInstanceSet.noticeInstance(thisObject);
                }
            }
            if (data.hasMethodResultAvailable())
            {
                // A non-null return value is added to the same set whatever its class.
                System.Object result = data.getInvocationReturnValueAsObject();
                if (result != null)
                {
                    fInstanceSet.noticeInstance(result);
                }
            }
        }

        private static InstanceSet getInstanceSet(System.String className)
        {
            // Lookup and creation happen under the map lock, so two constructors for the same
            // class cannot create two sets.
            lock (sClassToInstanceMap)
            {
                InstanceSet instanceSet = (InstanceSet)sClassToInstanceMap.getValue(className);
                if (instanceSet == null)
                {
                    instanceSet = new InstanceSet(className);
                    sClassToInstanceMap.put(className, instanceSet);
                }
                return instanceSet;
            }
        }

        private static readonly InstanceSet[] kZeroLengthInstanceSetArray = new InstanceSet[0];

        private static void updateInstanceCounts(IAgent agent)
        {
            // Collected instances are removed first, so the counts set afterwards do not include
            // them.
            InstanceReference ref_Renamed = (InstanceReference)sReferenceQueue.poll();
            while (ref_Renamed != null)
            {
                ref_Renamed.fInstanceSet.removeInstance(ref_Renamed);
                ref_Renamed = (InstanceReference)sReferenceQueue.poll();
            }

            updateCountMetrics(agent);
        }

        private static void updateCountMetrics(IAgent agent)
        {
            InstanceSet[] allInstanceSets;
            // The sets are copied to an array under the map lock and updated after it is released,
            // so the map is not held while metrics are set.
            lock (sClassToInstanceMap)
            {
                CollectionGlue allInstanceSetsAsCollection = sClassToInstanceMap.values();
                object[] tmp = kZeroLengthInstanceSetArray;
                allInstanceSets = (InstanceSet[])allInstanceSetsAsCollection.toArray(tmp);
            }
            for (int i = 0; i < allInstanceSets.Length; i++)
            {
                allInstanceSets[i].updateCounters();
            }
        }

        /// <summary>
        /// Runs the same drain-and-update path directly, without the heartbeat or the async queue.
        /// </summary>
        internal static void debug_updateInstanceCounts(IAgent agent)
        {
            updateInstanceCounts(agent);
        }
    }
}
