/*
 * Keeps the agent's registry of recorded metrics. Each metric maps to a recording tracker that
 * holds its data accumulator, and the accumulators of metrics that are not shut off sit in a
 * constant list and a non-constant list. Tracking and untracking also record the metric in new and
 * dead lists, which each timeslice snapshot hands out and clears together with the accumulators to
 * harvest. Per-metric and global shut-off changes reset an accumulator's gatherer and move it into
 * or out of the active lists, while listener callbacks are queued on the execution queue. A
 * separate aging pass walks the metric list in chunks and removes metrics with no recent data,
 * treating metric groups, kept in 256 separately locked bucket maps, as a unit.
 */
using System;
using AgentMetric = com.melsabex.introscope.spec.metric.AgentMetric;
using IDataAccumulator = com.melsabex.introscope.agent.stat.IDataAccumulator;
using ArrayListGlue = com.melsabex.dotnetglue.java.util.ArrayListGlue;
using CollectionGlue = com.melsabex.dotnetglue.java.util.CollectionGlue;
using EnumerationGlue = com.melsabex.dotnetglue.java.util.EnumerationGlue;
using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
using HashSetGlue = com.melsabex.dotnetglue.java.util.HashSetGlue;
using HashtableGlue = com.melsabex.dotnetglue.java.util.HashtableGlue;
using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
using LinkedListGlue = com.melsabex.dotnetglue.java.util.LinkedListGlue;
using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
using SetGlue = com.melsabex.dotnetglue.java.util.SetGlue;
using VectorGlue = com.melsabex.dotnetglue.java.util.VectorGlue;
using Assertion = com.melsabex.wilyassert.Assertion;
using AssertionFailureException = com.melsabex.wilyassert.AssertionFailureException;
using BlameHandlingGatherer = com.melsabex.introscope.stat.gatherer.BlameHandlingGatherer;
using GathererFactory = com.melsabex.introscope.stat.gatherer.GathererFactory;
using SystemGlue = com.melsabex.dotnetglue.java.lang.SystemGlue;
using MelsabexUtilities = com.melsabex.util.MelsabexUtilities;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.spec.server;
using com.melsabex.util.clock;
using com.melsabex.util.task;


namespace com.melsabex.introscope.agent.recording
{

	/// <summary>
	/// This class administers metrics and notifications of recording state when recording state changes.
	/// </summary>
	public sealed class MetricRecordingAdministrator : IRemoveMetricDataListener
	{
        /// <summary>
        /// Maps each tracked metric to its tracker. Its key set is what a first-timeslice snapshot
        /// reports as new metrics.
        /// </summary>
        private HashtableGlue fMetricRecordingTrackers;
        /// <summary>
        /// Ordered list of tracked metrics that the aging pass reads by index.
        /// createRecordingTrackerForMetric appends to it and untrackMetric removes from it.
        /// </summary>
        private VectorGlue fMetrics;
        /// <summary>
        /// Active constant accumulators. A first-timeslice harvest includes every one of them.
        /// </summary>
        private VectorGlue fActiveConstantDataAccumulators;
        /// <summary>
        /// Active non-constant accumulators, which every harvest includes.
        /// </summary>
        private VectorGlue fActiveNonConstantDataAccumulators;
        /// <summary>
        /// Constant accumulators that became active since the last harvest, cleared at each
        /// harvest. It is guarded by its own lock because resendConstantMetricsAtNextHarvest
        /// touches it without taking the administrator lock.
        /// </summary>
        private VectorGlue fNewlyActiveConstantDataAccumulators;
        /// <summary>
        /// Metrics tracked since the last snapshot.
        /// </summary>
        private VectorGlue fNewMetrics;
        /// <summary>
        /// Metrics untracked since the last snapshot. Tracking a metric again takes it back out of
        /// this list.
        /// </summary>
        private VectorGlue fDeadMetrics;
        private IExecutionQueue fNotificationQueue;
        /// <summary>
        /// Copied into each new tracker at creation. Only setGlobalShutOff changes it.
        /// </summary>
        private bool fGlobalShutOff;
        private IMetricShutoffService fShutoffService;
        /// <summary>
        /// Index in fMetrics at which the next aging chunk starts. It wraps back to 0 once it
        /// reaches the end of the list.
        /// </summary>
        private int fMetricIterator;

        /// <summary>
        /// Bucket maps for metric groups, indexed by getIndex. Each bucket is locked on its own
        /// rather than locking the whole set.
        /// </summary>
        private MapGlue[] fMetricGroups;
        /// <summary>
        /// Replaced as a whole by setUpdateTimestamp, and volatile, so hasUpdatedSince reads the
        /// latest instance without a lock.
        /// </summary>
        private volatile OneUseTimestamp fUpdateTimestamp;

        /// <summary>
        /// 2 to the power 8 gives 256 bucket maps, and kMask (255) keeps a bucket index in 0..255.
        /// </summary>
        private const int kPowerOfTwoForMapCount = 8;
	    private static readonly AgentMetric[] kEmptyMetricArray = new AgentMetric[0];
        private static readonly int kMetricGroupMapCount = (int) System.Math.Pow(2, kPowerOfTwoForMapCount);
        private static readonly int kMask = kMetricGroupMapCount - 1;

        /// <summary>
        /// Immutable holder for a single timestamp value.
        /// </summary>
        internal class OneUseTimestamp
        {
            private MetricRecordingAdministrator enclosingInstance;
            private long fTimestamp;

            private void InitBlock(MetricRecordingAdministrator enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public MetricRecordingAdministrator Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

	        public OneUseTimestamp(MetricRecordingAdministrator enclosingInstance, long timestamp)
            {
		        InitBlock(enclosingInstance);
		        fTimestamp = timestamp;
	        }
	        public long getTimestamp()
            {
		        return fTimestamp;
	        }
        }
        /// <summary>
        /// The update timestamp starts at construction time, so hasUpdatedSince is true for any
        /// earlier time. Every bucket map is created here, so getMetricGroupMap never finds an
        /// empty slot.
        /// </summary>
        public MetricRecordingAdministrator(IMetricShutoffService shutoffService, IExecutionQueue notificationQueue)
        {
            this.fMetricRecordingTrackers = new HashtableGlue();
            this.fMetrics = new VectorGlue();
            this.fActiveConstantDataAccumulators = new VectorGlue();
            this.fActiveNonConstantDataAccumulators = new VectorGlue();
            this.fNewlyActiveConstantDataAccumulators = new VectorGlue();
            this.fNewMetrics = new VectorGlue();
            this.fDeadMetrics = new VectorGlue();

            this.fNotificationQueue = notificationQueue;
            this.fShutoffService = shutoffService;
            this.fGlobalShutOff = false;
            this.fMetricIterator = 0;
            this.fUpdateTimestamp = new OneUseTimestamp(this, SystemGlue.currentTimeMillis());

            fMetricGroups = new HashMapGlue[kMetricGroupMapCount];
	        for (int i = 0; i < kMetricGroupMapCount; i++)
            {
                fMetricGroups[i] = new HashMapGlue();
	        }
        }
        private IExecutionQueue getNotificationQueue()
        {
            return this.fNotificationQueue;
        }

        /// <summary>
        /// Registers a metric, or replaces its tracker. The metric is always reported as new and
        /// any pending dead entry is dropped. With a null accumulator no tracker is created. A null
        /// metric or the null agent metric throws AssertionFailureException.
        /// </summary>
        public void trackMetric(AgentMetric metric, IDataAccumulator accumulator)
        {
            lock (this)
            {
                Assertion.melsabexAssert(false);

                Assertion.melsabexAssert(false);
                if (metric != null && metric != AgentMetric.kNullAgentMetric)
                {
                    this.fNewMetrics.add(metric);
                    this.fDeadMetrics.removeElement(metric);
                    if (accumulator != null)
                    {
                        MetricRecordingTracker tracker = getTrackerForMetric(metric);
                        Assertion.melsabexAssert(false);
                        // An existing tracker is untracked first, so its accumulator leaves the
                        // active lists and its listeners hear the metric aged. untrackMetric marks
                        // the metric dead, so it is taken off the dead list again: a replacement
                        // shows up only as new in the next snapshot.
                        if (tracker != null)
                        {
                            untrackMetric(metric);
                            this.fDeadMetrics.removeElement(metric);
                        }

                        // The new tracker takes the current global shut-off state, and its
                        // accumulator is added to the active lists only if the tracker is not shut
                        // off.
                        tracker = createRecordingTrackerForMetric(metric, accumulator);
                        addAccumulatorIfActive(tracker);
                    }
                }
                else
                {
                    throw new AssertionFailureException();
                }
            }
        }

        /// <summary>
        /// Same steps as trackMetric, except the tracker is flagged as based on a shared element.
        /// That flag makes the aging pass remove the metric through
        /// removeMetricBasedOnSharedElement.
        /// </summary>
        public void trackMetricOnSharedElement(AgentMetric metric, IDataAccumulator accumulator)
        {
            lock (this)
            {
                Assertion.melsabexAssert(false);

                Assertion.melsabexAssert(false);
                if (metric != null && metric != AgentMetric.kNullAgentMetric)
                {
                    fNewMetrics.add(metric);
                    fDeadMetrics.removeElement(metric);
                    if (accumulator != null)
                    {
                        MetricRecordingTracker tracker = getTrackerForMetric(metric);
                        Assertion.melsabexAssert(false);
                        if (tracker != null)
                        {
                            untrackMetric(metric);
                            fDeadMetrics.removeElement(metric);
                        }

                        tracker = createRecordingTrackerForMetricOnSharedElement(metric, accumulator);
                        addAccumulatorIfActive(tracker);
                    }
                }
                else
                {
                    throw new AssertionFailureException();
                }
            }
        }

        /// <summary>
        /// Marks the metric dead even when it has no tracker. When it has one, its accumulator is
        /// taken out of the active lists only if the tracker was recording. Listeners are told the
        /// metric aged and then all of them are dropped, so later state changes reach none of them.
        /// </summary>
        public void untrackMetric(AgentMetric metric)
        {
            lock (this)
            {
                fDeadMetrics.add(metric);
                MetricRecordingTracker tracker = (MetricRecordingTracker)fMetricRecordingTrackers.remove(metric);
                fMetrics.remove(metric);
                if (tracker != null)
                {
                    removeAccumulatorIfActive(tracker);
                    tracker.notifyListenersOfAgedMetric();
                    tracker.removeAllListeners();
                }
            }
        }

        /// <summary>
        /// Runs without the administrator lock. An untracked metric counts as not shut off.
        /// </summary>
        public bool isMetricShutOff(AgentMetric metric)
        {
            Assertion.melsabexAssert(false);

            MetricRecordingTracker tracker = getTrackerForMetric(metric);
            return ((tracker != null) && tracker.isMetricShutOff());
        }

        /// <summary>
        /// The flag change and a clone of the tracker table are made under the lock. The
        /// per-tracker toggles and accumulator moves then run outside it over the clone, so
        /// trackers added or removed meanwhile do not disturb the enumeration. Calling with the
        /// current value changes nothing, because the enumeration stays null.
        /// </summary>
        public void setGlobalShutOff(bool isShutOff)
        {
            EnumerationGlue trackerEnumeration = null;
            bool wasShutOff = false;
		
            lock (this)
            {
                if (isShutOff != fGlobalShutOff)
                {
                    fGlobalShutOff = isShutOff;
                    trackerEnumeration = ((HashtableGlue) fMetricRecordingTrackers.Clone()).elements();
                    // Holds the new value. It picks the shut-off or turn-on branch for every
                    // tracker.
                    wasShutOff = fGlobalShutOff;
                }
            }
            if (trackerEnumeration != null)
            {
                while (trackerEnumeration.hasMoreElements())
                {
                    MetricRecordingTracker tracker = (MetricRecordingTracker) trackerEnumeration.nextElement();
                    if (wasShutOff)
                    {
                        // The accumulator is deactivated only when the tracker reports that the
                        // global toggle changed its recording state.
                        if (tracker.shutGlobalToggleOff())
                        {
                            deactivateAccumulator(tracker.getDataAccumulator());
                        }
                    }
                    else
                    {
                        if (tracker.turnGlobalToggleOn())
                        {
                            activateAccumulator(tracker.getDataAccumulator());
                        }
                    }
                }
            }
        }

        public bool getGlobalShutOff()
        {
            lock (this)
            {
                return fGlobalShutOff;
            }
        }

        /// <summary>
        /// Walks the live table under the lock and activates the accumulator of each tracker whose
        /// turnMetricOn reports a change.
        /// </summary>
        public void turnOnAllToggles()
        {
            lock (this)
            {
                EnumerationGlue trackerEnumeration = fMetricRecordingTrackers.elements();
                while (trackerEnumeration.hasMoreElements())
                {
                    MetricRecordingTracker tracker = (MetricRecordingTracker) trackerEnumeration.nextElement();
                    if (tracker.turnMetricOn())
                    {
                        activateAccumulator(tracker.getDataAccumulator());
                    }
                }
            }
        }

        /// <summary>
        /// Untracked metrics are ignored. The accumulator is activated only when the tracker
        /// reports that it was switched on.
        /// </summary>
        public void turnMetricOn(AgentMetric metric)
        {
            lock (this)
            {
                Assertion.melsabexAssert(false);

                MetricRecordingTracker tracker = getTrackerForMetric(metric);
                if (tracker != null)
                {
                    if (tracker.turnMetricOn())
                    {
                        activateAccumulator(tracker.getDataAccumulator());
                    }
                }
            }
        }

        /// <summary>
        /// Untracked metrics are ignored. The accumulator is deactivated only when the tracker
        /// reports that it was switched off.
        /// </summary>
        public void shutMetricOff(AgentMetric metric)
        {
            lock (this)
            {
                Assertion.melsabexAssert(false);

                MetricRecordingTracker tracker = getTrackerForMetric(metric);
                if (tracker != null)
                {
                    if (tracker.shutMetricOff())
                    {
                        deactivateAccumulator(tracker.getDataAccumulator());
                    }
                }
            }
        }

        private void addAccumulatorIfActive(MetricRecordingTracker tracker)
        {
            if (!tracker.isMetricShutOff())
            {
                addAccumulator(tracker.getDataAccumulator());
            }
        }

        /// <summary>
        /// Assumes that list membership matches the tracker's shut-off state, as
        /// addAccumulatorIfActive and the toggle methods keep it.
        /// </summary>
        private void removeAccumulatorIfActive(MetricRecordingTracker tracker)
        {
            if (!tracker.isMetricShutOff())
            {
                removeAccumulator(tracker.getDataAccumulator());
            }
        }

        /// <summary>
        /// The gatherer is reset to the current master-clock time before it joins the active lists,
        /// so its first harvest starts from the moment of activation.
        /// </summary>
        private void activateAccumulator(IDataAccumulator accumulator)
        {
            accumulator.IDataAccumulator_getGatherer().IGatherer_reset(MasterClock.currentTimeMillis());
            addAccumulator(accumulator);
        }

        /// <summary>
        /// The accumulator leaves the active lists first and is reset afterwards.
        /// </summary>
        private void deactivateAccumulator(IDataAccumulator accumulator)
        {
            removeAccumulator(accumulator);
            accumulator.IDataAccumulator_getGatherer().IGatherer_reset(MasterClock.currentTimeMillis());
        }

        /// <summary>
        /// A constant accumulator goes into both the newly-active list and the active constant
        /// list. The next harvest therefore sends it even when that harvest is not a first
        /// timeslice. A non-constant accumulator goes only into the non-constant list.
        /// </summary>
        private void addAccumulator(IDataAccumulator accumulator)
        {
            if (accumulator.IDataAccumulator_isConstant())
            {
                lock (fNewlyActiveConstantDataAccumulators)
                {
                    fNewlyActiveConstantDataAccumulators.add(accumulator);
                }
                fActiveConstantDataAccumulators.add(accumulator);
            }
            else
            {
                fActiveNonConstantDataAccumulators.add(accumulator);
            }
        }

        /// <summary>
        /// Mirrors addAccumulator. The newly-active list is changed under its own lock.
        /// </summary>
        private void removeAccumulator(IDataAccumulator accumulator)
        {
            if (accumulator.IDataAccumulator_isConstant())
            {
                lock (fNewlyActiveConstantDataAccumulators)
                {
                    fNewlyActiveConstantDataAccumulators.removeElement(accumulator);
                }
                fActiveConstantDataAccumulators.removeElement(accumulator);
            }
            else
            {
                fActiveNonConstantDataAccumulators.removeElement(accumulator);
            }
        }


        /// <summary>
        /// Runs without the administrator lock. If the metric has no tracker, or the listener is
        /// null, nothing is registered.
        /// </summary>
        public void addMetricRecordingListenerWithRewind(AgentMetric metric, IMetricRecordingListener listener)
        {
            Assertion.melsabexAssert(false);

            Assertion.melsabexAssert(false);

            MetricRecordingTracker tracker = getTrackerForMetric(metric);
            Assertion.melsabexAssert(false);
            if (tracker != null && listener != null)
                tracker.addMetricRecordingListenerWithRewind(listener);
        }

        public void removeMetricRecordingListener(AgentMetric metric, IMetricRecordingListener listener)
        {
            Assertion.melsabexAssert(false);
            Assertion.melsabexAssert(false);

            MetricRecordingTracker tracker = getTrackerForMetric(metric);
            Assertion.melsabexAssert(false);
            if (tracker != null && listener != null)
                tracker.removeMetricRecordingListener(listener);
        }

        /// <summary>
        /// All three parts are taken under one lock so that they agree. A first timeslice reports
        /// every tracked metric, every active accumulator and no dead metrics. Later snapshots
        /// report only what changed since the previous one.
        /// </summary>
        public TimesliceMetricSnapshot getTimesliceMetricSnapshot(bool firstTimeslice)
        {
            lock (this)
            {
                return new TimesliceMetricSnapshot(getAndClearNewMetrics(firstTimeslice),
                                                   getAccumulatorsToHarvest(firstTimeslice),
                                                   getAndClearDeadMetrics(firstTimeslice));
            }
        }

        /// <summary>
        /// Example: constant A active for some time, constant B just activated, non-constant N. A
        /// first timeslice harvests A, B and N. Otherwise the harvest is B and N, and the harvest
        /// after that is N alone, because the newly-active list is cleared here.
        /// </summary>
        private VectorGlue getAccumulatorsToHarvest(bool firstTimeslice)
        {
            VectorGlue result;
            lock (fNewlyActiveConstantDataAccumulators)
            {
                if (firstTimeslice)
                {
                    result = MelsabexUtilities.combineVectorContents(fActiveConstantDataAccumulators, fActiveNonConstantDataAccumulators);
                }
                else
                {
                    result = MelsabexUtilities.combineVectorContents(fNewlyActiveConstantDataAccumulators, fActiveNonConstantDataAccumulators);
                }
                fNewlyActiveConstantDataAccumulators.removeAllElements();
            }
            return result;
        }
        /// <summary>
        /// Copies every active constant accumulator into the newly-active list, so the next
        /// non-first harvest includes all of them again.
        /// </summary>
        public void resendConstantMetricsAtNextHarvest()
        {
            lock (fNewlyActiveConstantDataAccumulators)
            {
                fNewlyActiveConstantDataAccumulators.addAll(fActiveConstantDataAccumulators);
            }
        }

        /// <summary>
        /// On a first timeslice the pending new list is cleared, because the full key set returned
        /// already covers it.
        /// </summary>
        private AgentMetric[] getAndClearNewMetrics(bool firstTimeslice)
        {
            if (firstTimeslice)
            {
                fNewMetrics.removeAllElements();
                return getAllMetrics();
            }
            else
            {
                return copyAndClearContentsOfMetricVector(fNewMetrics);
            }
        }

        /// <summary>
        /// On a first timeslice pending dead metrics are discarded and an empty array is returned.
        /// </summary>
        private AgentMetric[] getAndClearDeadMetrics(bool firstTimeslice)
        {
            if (firstTimeslice)
            {
                fDeadMetrics.removeAllElements();
                return kEmptyMetricArray;
            }
            else
            {
                return copyAndClearContentsOfMetricVector(fDeadMetrics);
            }
        }

        /// <summary>
        /// Sized from the table and filled from its keys. Callers hold the administrator lock.
        /// </summary>
        private AgentMetric[] getAllMetrics()
        {
            AgentMetric[] result = new AgentMetric[this.fMetricRecordingTrackers.size()];
            EnumerationGlue metricEnumeration = this.fMetricRecordingTrackers.keys();
            int currIndex = 0;
            while (metricEnumeration.hasMoreElements())
            {
                result[currIndex++] = (AgentMetric) metricEnumeration.nextElement();
            }

            return result;
        }

        /// <summary>
        /// Returns the next chunk of up to metricCount entries from fMetrics and advances
        /// fMetricIterator. Example with 10 metrics and a chunk of 4: calls return 0-3, 4-7 and
        /// 8-9, and then the iterator (10) is reset to 0. A chunk at least as large as the list
        /// resets the iterator and returns everything. Takes no lock.
        /// </summary>
        private LinkedListGlue getAllMetrics(int metricCount)
        {
            LinkedListGlue linkedMetricsList = new LinkedListGlue();
            int metricLength;
            int count = fMetrics.size();
            if (metricCount >= count)
            {
                fMetricIterator = 0;
                metricLength = count;
            }
            else
            {
                if (fMetricIterator >= count)
                {
                    fMetricIterator = 0;
                }
                if ((fMetricIterator + metricCount >= count))
                {
                    metricLength = count;
                }
                else
                {
                    metricLength = (fMetricIterator + metricCount);
                }
            }
            try
            {
                for (int i = fMetricIterator; i < metricLength; i++)
                {
                    // Stops early at a null entry, or when the list has shrunk since count was
                    // read.
                    if ((i >= fMetrics.size()) || fMetrics.getValue(i) == null)
                    {
                        break;
                    }
                    linkedMetricsList.add((AgentMetric) fMetrics.getValue(i));
                    fMetricIterator++;                
                }
            }
            catch (System.IndexOutOfRangeException)
            {
                linkedMetricsList = null;
                fMetricIterator = 0;
            }

            return linkedMetricsList;
        }

        /// <summary>
        /// Copies the contents out and then clears the vector. An empty vector returns the shared
        /// empty array, with no copy.
        /// </summary>
        private AgentMetric[] copyAndClearContentsOfMetricVector(VectorGlue metrics)
        {
            int size = metrics.size();

            if (size > 0)
            {
                AgentMetric[] result = new AgentMetric[size];
                metrics.copyInto(result);

                metrics.removeAllElements();

                return result;
            }
            else
            {
                return kEmptyMetricArray;
            }
        }

        /// <summary>
        /// These methods should only be used for status and tests. Not for code that changes these data accumulators
        /// </summary>
        public int getMetricCount()
        {
            return fMetricRecordingTrackers.size();
        }

        /// <summary>
        /// Returns null for a metric that has no tracker.
        /// </summary>
        public IDataAccumulator getDataAccumulator(AgentMetric metric)
        {
            Assertion.melsabexAssert(false);

            MetricRecordingTracker tracker = getTrackerForMetric(metric);
            if (tracker != null)
            {
                return tracker.getDataAccumulator();
            }
            else
            {
                return null;
            }
        }

        private MetricRecordingTracker getTrackerForMetric(AgentMetric metric)
        {
            // A null metric returns null without a table lookup.
            if (metric == null)
                return null;
            return (MetricRecordingTracker)fMetricRecordingTrackers.getValue(metric);
        }

        /// <summary>
        /// put replaces any tracker already stored for the metric. The metric is also appended to
        /// fMetrics so that the aging pass can reach it.
        /// </summary>
        private MetricRecordingTracker createRecordingTrackerForMetric(AgentMetric metric, IDataAccumulator accumulator)
        {
            Assertion.melsabexAssert(false);
            MetricRecordingTracker tracker = new MetricRecordingTracker(this, metric, fGlobalShutOff, false, accumulator);
            fMetricRecordingTrackers.put(metric, tracker);
            fMetrics.add(metric);
            return tracker;
        }

        /// <summary>
        /// Same as createRecordingTrackerForMetric, then the tracker is flagged as shared-element.
        /// </summary>
        private MetricRecordingTracker createRecordingTrackerForMetricOnSharedElement(AgentMetric metric, IDataAccumulator accumulator)
        {
            MetricRecordingTracker tracker = createRecordingTrackerForMetric(metric, accumulator);
            tracker.setBasedOnSharedElement(true);
            return tracker;
        }

        /// <summary>
        /// Remove Called Backend metrics for a stopped Blame Technology from blame table, called backend caches and recording administrator
        /// </summary>
        /// <param name="metricNameResource">Name of the Blame Technology</param>
        private void removeCalledBackendMetrics(string metricNameResource)
        {
            // Holds the cache's lock while each blame gatherer drops the named gatherer and the
            // matching temporary called-backend metric is untracked. Through untrackMetric this
            // also takes the administrator lock inside the cache lock. The cache entry is removed
            // only when gatherers were found.
            MapGlue blameStackSnapshotCache = GathererFactory.getBlameStackSnapshotCache(metricNameResource);
            lock (blameStackSnapshotCache)
            {
                ArrayListGlue blameGatherers = (ArrayListGlue) blameStackSnapshotCache.getValue(metricNameResource);
                if (blameGatherers != null)
                {
                    IteratorGlue iter = blameGatherers.iterator();
                    while (iter.hasNext())
                    {
                        BlameHandlingGatherer blameGatherer = (BlameHandlingGatherer) iter.next();
                        blameGatherer.removeGatherer(metricNameResource);
                        AgentMetric calledBackendMetric =
                            MetricNameUtils.createTemporaryCalledBackendMetric(blameGatherer, metricNameResource);
                        untrackMetric(calledBackendMetric);
                    }
                    blameStackSnapshotCache.remove(metricNameResource);
                }
            }
        }

        /// <summary>
        /// The listener is called later from the notification queue, not on the caller's thread.
        /// </summary>
        internal void notifyListenerOfShutOffMetric(IMetricRecordingListener listener, AgentMetric metric)
        {
            getNotificationQueue().IExecutionQueue_addExecutableItem(new MetricShutOffNotificationItem(listener, metric));
        }

        internal void notifyListenerOfTurnedOnMetric(IMetricRecordingListener listener, AgentMetric metric)
        {
            getNotificationQueue().IExecutionQueue_addExecutableItem(new MetricTurnedOnNotificationItem(listener, metric));
        }

        /// <summary>
        /// Only forwards the state to the shutoff service. No tracker is changed here.
        /// </summary>
        public void setShutOffState(AgentMetric metric, bool isShutOff)
        {
            fShutoffService.setMetricShutoffState(metric, isShutOff);
        }

        /// <summary>
        /// Untracks first, so listeners and active lists are updated, then marks the metric and its
        /// accumulator for removal.
        /// </summary>
        private void removeMetricBasedOnSharedElement(AgentMetric metric, IDataAccumulator accumulator)
        {
            untrackMetric(metric);
            metric.remove();
            accumulator.setRemoval();
        }

        /// <summary>
        /// Carries the listener and metric for one queued callback. The two subclasses differ only
        /// in which listener method they call.
        /// </summary>
        private abstract class AMetricNotificationItem : ASimpleExecutableItem
        {
            public AMetricNotificationItem(IMetricRecordingListener listener, AgentMetric metric)
            {
                fListener = listener;
                fMetric = metric;
            }

            internal IMetricRecordingListener getListener() { return fListener; }

            internal AgentMetric getMetric() { return fMetric; }

            /// <summary>
            /// IListener that should be notified of the event
            /// </summary>
            private IMetricRecordingListener fListener;

            /// <summary>
            /// Metric that should be passed to the listener
            /// </summary>
            private AgentMetric fMetric;
        }

        private sealed class MetricShutOffNotificationItem : AMetricNotificationItem
        {
            public MetricShutOffNotificationItem(IMetricRecordingListener listener, AgentMetric metric)
                : base(listener, metric)
            {
            }

            public override void IExecutableItem_execute()
            {
                getListener().IMetricRecordingListener_metricIsShutOff(getMetric());
            }
        }

        private sealed class MetricTurnedOnNotificationItem : AMetricNotificationItem
        {
            public MetricTurnedOnNotificationItem(IMetricRecordingListener listener, AgentMetric metric)
                : base(listener, metric)
            {
            }

            public override void IExecutableItem_execute()
            {
                getListener().IMetricRecordingListener_metricIsTurnedOn(getMetric());
            }
        }

        /// <summary>
        /// This method iterates over the next chunk of metrics currently retained. Based on the filter and timeslices
        /// parameter it removes the metric. If the filter says that it should stay, or the timeslices are non-zero
        /// (not aged out), the metric is kept.
        /// NOTE: This method is not thread safe and can only be called serially.
        /// </summary>
        public void removeMetricData(int dataChunk, MetricExclusionFilter metricExclusionFilter, int timeslices)
        {
            // Scans one chunk of fMetrics. A metric is considered only if the filter's isOK
            // accepts its attribute URL, it has a tracker, and its accumulator reports no new data
            // within timeslices. If no group exists for the metric's prefix, the metric is removed
            // alone. If a group exists and contains it, the whole group goes only when no member
            // is filtered out or has new data.
            int maxRestarts = 0;
            bool deleted = false;
            int removedMetricCount = 0;
            AgentMetric metric = null;
            // Null means the chunk could not be read, and this pass is skipped.
            LinkedListGlue linkedMetricsList = getAllMetrics(dataChunk);
            if (linkedMetricsList == null)
            {
                return;
            }
            // iterate over all the available metrics

            try
            {

                if (maxRestarts > 10)
                {
                    return;
                }
                IteratorGlue metricIterator = linkedMetricsList.iterator();
                String prefix = null;
                while (metricIterator.hasNext())
                {
                    bool foundInSpecialMap = false;
                    metric = (AgentMetric)metricIterator.next();
                    String attributeURL = metric.getAttributeURL(null);
                    // check if the metric follows the exclusion pattern
                    if (metricExclusionFilter.isOK(attributeURL))
                    {
                        // The metric's prefix path URL is the key used to look up its metric
                        // group.
                        prefix = metric.getAgentMetricPrefix().getPathURL(null);
                        // we have a metric that does not follow the pattern.

                        MetricRecordingTracker tracker = getTrackerForMetric(metric);
                        if (tracker != null)
                        {
                            IDataAccumulator dataAccumulator = tracker.getDataAccumulator();
                            if (dataAccumulator.IDataAccumulator_hasNewData(timeslices))
                            {
                                // There is data.
                                continue;
                            }


                            // getMetricGroup returns the stored set itself, so the loops below
                            // read it outside the bucket lock.
                            CollectionGlue tableMap = getMetricGroup(prefix);
                            if (tableMap != null)
                            {
                                bool groupMustStay = false;

                                // the group stays if any member is not a candidate for aging or still has data
                                IteratorGlue tableIter = tableMap.iterator();
                                while (tableIter.hasNext())
                                {
                                    AgentMetric tableMetric = (AgentMetric)tableIter.next();
                                    if (tableMetric == null)
                                        break;  // stop working in the table
                                    // check if the metric follows the exclusion pattern
                                    if (!metricExclusionFilter.isOK(tableMetric.getAttributeURL(null)))
                                    {
                                        groupMustStay = true;
                                    }

                                    MetricRecordingTracker tableMetricTracker =
                                        getTrackerForMetric(tableMetric);
                                    if (tableMetricTracker != null)
                                    {
                                        IDataAccumulator tableAccumulator = tableMetricTracker.getDataAccumulator();
                                        if (tableAccumulator != null)
                                        {
                                            if (tableAccumulator.IDataAccumulator_hasNewData(timeslices))
                                            {
                                                // There is data.
                                                groupMustStay = true;
                                            }
                                        }
                                    }

                                    // Membership is decided by comparing attribute URL strings.
                                    if (tableMetric.getAttributeURL(null).Equals(metric.getAttributeURL(null)))
                                    {
                                        foundInSpecialMap = true; //table.contains does not work
                                    }
                                }
                                // see if any of the metrics require us to remove all the metrics from the table.
                                if ((!groupMustStay) && (foundInSpecialMap))
                                {
                                    // For shared-element metrics, only group members that still
                                    // have a tracker and an accumulator are removed and counted.
                                    if (tracker.isBasedOnSharedElement())
                                    {
                                        tableIter = tableMap.iterator();
                                        while (tableIter.hasNext())
                                        {
                                            AgentMetric tableMetric = (AgentMetric)tableIter.next();
                                            MetricRecordingTracker tableMetricTracker =
                                                getTrackerForMetric(tableMetric);
                                            if (tableMetricTracker != null)
                                            {
                                                IDataAccumulator tableAccumulator =
                                                    tableMetricTracker.getDataAccumulator();
                                                if (tableAccumulator != null)
                                                {
                                                    removeMetricBasedOnSharedElement(tableMetric, tableAccumulator);
                                                    removedMetricCount++;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Otherwise every member is passed to the accumulator
                                        // factory and counted, and the called-backend metrics for
                                        // the prefix are cleared.
                                        tableIter = tableMap.iterator();
                                        while (tableIter.hasNext())
                                        {
                                            removedMetricCount++;
                                            getAgent().IAgent_getDataAccumulatorFactory().removeMetric((AgentMetric)tableIter.next());
                                        }
                                        // For the case there are called backend metrics
                                        removeCalledBackendMetrics(prefix);
                                    }

                                    deleted = true;
                                    // The group entry is dropped, so later metrics in this chunk
                                    // with the same prefix fall into the no-group branch.
                                    removeMetricGroup(prefix);
                                }
                                else
                                {
                                    // there is no reason to remove the row of called backends on this one occasion
                                    // as one of the rows is crossing the line.
                                    // we should really remove this metric only if the metric was not found in called backend metric table
                                    // even though there are called backends!
                                    if (!foundInSpecialMap)
                                    {
                                        if (tracker.isBasedOnSharedElement())
                                        {
                                            removeMetricBasedOnSharedElement(metric, dataAccumulator);
                                        }
                                        else
                                        {
                                            getAgent().IAgent_getDataAccumulatorFactory().removeMetric(metric);
                                        }
                                        removedMetricCount++;

                                        deleted = true;
                                    }
                                }
                            }
                            else
                            {
                                if (tracker.isBasedOnSharedElement())
                                {
                                    removeMetricBasedOnSharedElement(metric, dataAccumulator);
                                }
                                else
                                {
                                    getAgent().IAgent_getDataAccumulatorFactory().removeMetric(metric);

                                    removeCalledBackendMetrics(prefix);
                                }
                                removedMetricCount++;
                                deleted = true;
                            }
                        }
                    }
                }

                // The removal key is updated and the count is logged only when at least one metric
                // was removed.
                if (deleted)
                {
                    getAgent().IAgent_getDataAccumulatorFactory().updateRemovalMetricKey();
                    getAgent().IAgent_getModuleFeedback().verbose(
                            "Agent Metric Aging: number of metrics removed are " + removedMetricCount);
                }
            }
            catch (AgentNotAvailableException)
            {
                maxRestarts++;
            } // agent is in a weird sate
            catch (System.IndexOutOfRangeException)
            {
                maxRestarts++;
            } // it was a consistency problem, the metric was accessed/removed while we tried to remove it
            catch (NullReferenceException)
            {
                maxRestarts++;
            }
        }

        /// <summary>
        /// This method adds a table metric-> multiple metric instances
        /// </summary>
        /// <param name="metricKey">a base metric URL</param>
        /// <param name="metrics">metrics that dynamically vary from the base metrics</param>
        public void addMetricGroup(String metricKey, CollectionGlue metrics)
        {
            // A null key or collection is ignored. The set is created on first use and later calls
            // merge into it, under the lock of the key's bucket only.
            if ((metricKey != null) && (metrics != null))
            {
                SetGlue set = null;
                // Lock on bucket, not the entire map
                MapGlue metricMapGroup = getMetricGroupMap(metricKey);
                lock (metricMapGroup)
                {
                    set = (SetGlue)metricMapGroup.getValue(metricKey);
                    if (set == null)
                    {
                        set = new HashSetGlue();
                        metricMapGroup.put(metricKey, set);
                    }
                    set.addAll(metrics);
                }
            }
        }

        /// <summary>
        /// This method returns a group of similar metrics based on key
        /// </summary>
        public CollectionGlue getMetricGroup(String metricKey)
        {
            // Returns null when no group is stored under the key.
            MapGlue metricMapGroup = getMetricGroupMap(metricKey);
            CollectionGlue result = null;

            lock (metricMapGroup)
            {
                result = (CollectionGlue) metricMapGroup.getValue(metricKey);
            }

            return result;
        }

        public void removeMetricGroup(string metricKey)
        {
            MapGlue metricMapGroup = getMetricGroupMap(metricKey);

            lock (metricMapGroup)
            {
                metricMapGroup.remove(metricKey);
            }
        }

        /// <summary>
        /// Strictly newer: a timestamp equal to the stored one gives false.
        /// </summary>
        public bool hasUpdatedSince(long timestamp)
        {
            return (timestamp < fUpdateTimestamp.getTimestamp());
        }

        /// <summary>
        /// Builds a new holder rather than changing the old one, so a reader sees either the old
        /// value or the new one.
        /// </summary>
        public void setUpdateTimestamp(long timestamp)
        {
            fUpdateTimestamp = new OneUseTimestamp(this, timestamp);
        }
        private MapGlue getMetricGroupMap(string key)
        {
            int index = getIndex(key);
            return fMetricGroups[index];
        }

        private int getIndex(string key)
        {
            // The hash is shifted right by 3 and masked to 0..255. Example: 4660 >> 3 = 582, and
            // 582 & 255 = 70. A negative hash still maps into range: -8 >> 3 = -1, and -1 & 255 =
            // 255.
            int result = (key.GetHashCode() >> 3) & kMask;
            return result;
        }

        /// <summary>
        /// Called at each use, so every aging step asks AgentShim for the agent again.
        /// </summary>
        private static IAgent getAgent()
        {
            return AgentShim.getAgent();
        }
	}
}
