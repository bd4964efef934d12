/*
 * Turns the agent's aggregated transaction metrics into timesliced metric data on each harvest
 * call. A harvest walks the transaction structure's element tree, then its global gatherer map,
 * then its private metric holders. Each repository that asks to be harvested is read, and the
 * value is merged into one wrapper per AgentMetric kept in longmetrics, with each wrapper
 * registered with the structure's accumulator tracker. A final pass turns each live wrapper into a
 * long or integer timeslice and resets its element. Harvest and cleanup share one static state
 * flag, so at most one of them runs at a time across all instances; a call that finds it busy
 * returns at once. With debug metrics on, a per-call counter array gathers node counts, depths and
 * read and merge times, which tryLog publishes as sustainability metrics.
 */
using System;
using IAgent = com.melsabex.introscope.agent.IAgent;
using ITransactionElement = com.melsabex.introscope.agent.trace.cas.ITransactionElement;
using IEditableTransactionElement = com.melsabex.introscope.agent.trace.cas.IEditableTransactionElement;
using IMetricHolder = com.melsabex.introscope.agent.trace.cas.IMetricHolder;
using ISharedElement = com.melsabex.introscope.agent.trace.cas.ISharedElement;
using IRepository = com.melsabex.introscope.agent.trace.cas.IRepository;
using IInstanceFactoryRepository = com.melsabex.introscope.agent.trace.cas.IInstanceFactoryRepository;
using IRepositorySustainabilityCallback = com.melsabex.introscope.agent.trace.cas.IRepositorySustainabilityCallback;
using IChildRead = com.melsabex.introscope.agent.trace.cas.IChildRead;
using SharedDataStructure4 = com.melsabex.introscope.agent.trace.cas.SharedDataStructure4;
using SharedDataStructure5 = com.melsabex.introscope.agent.trace.cas.SharedDataStructure5;
using AAgentMetricArray = com.melsabex.introscope.agent.trace.cas.AAgentMetricArray;
using RepositoryFactory = com.melsabex.introscope.agent.trace.cas.RepositoryFactory;
using SetElement = com.melsabex.introscope.agent.trace.cas.SetElement;

using AgentMetric = com.melsabex.introscope.spec.metric.AgentMetric;
using TypeInquisitor = com.melsabex.introscope.spec.metric.TypeInquisitor;
using MetricTypes = com.melsabex.introscope.spec.metric.MetricTypes;
using Frequency = com.melsabex.introscope.spec.metric.Frequency;
using KMetricNameConstants = com.melsabex.introscope.agent.KMetricNameConstants;
using AgentMetricData = com.melsabex.introscope.spec.metric.AgentMetricData;

using ArrayListGlue = com.melsabex.dotnetglue.java.util.ArrayListGlue;
using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
using IntegerGlue = com.melsabex.dotnetglue.java.lang.IntegerGlue;
using StackGlue = com.melsabex.dotnetglue.java.util.StackGlue;
using SetGlue = com.melsabex.dotnetglue.java.util.SetGlue;
using MapEntryGlue = com.melsabex.dotnetglue.java.util.MapEntryGlue;
using AtomicReference = com.melsabex.dotnetglue.java.util.AtomicReference;
using AtomicInteger = com.melsabex.dotnetglue.java.util.AtomicInteger;
using IIntegerCounterDataAccumulator = com.melsabex.introscope.agent.stat.IIntegerCounterDataAccumulator;
using IIntegerFluctuatingCounterDataAccumulator = com.melsabex.introscope.agent.stat.IIntegerFluctuatingCounterDataAccumulator;
using IDataAccumulatorTracker = com.melsabex.introscope.agent.stat.IDataAccumulatorTracker;
using IDataAccumulator = com.melsabex.introscope.agent.stat.IDataAccumulator;
using IGatherer = com.melsabex.introscope.stat.gatherer.IGatherer;
using BlameStackSnapshot = com.melsabex.introscope.stat.blame.BlameStackSnapshot;
using ATimeslicedValue = com.melsabex.introscope.stat.timeslice.ATimeslicedValue;
using LongTimeslicedValue = com.melsabex.introscope.stat.timeslice.LongTimeslicedValue;
using IntegerTimeslicedValue = com.melsabex.introscope.stat.timeslice.IntegerTimeslicedValue;
using IMetricDataValue = com.melsabex.introscope.spec.server.beans.metricdata.IMetricDataValue;
using Module = com.melsabex.util.feedback.Module;

namespace com.melsabex.introscope.agent.trace.hc2
{

	public class MelsabexAggregateMetricsHarvester
	{
		/// <summary>
		/// The structure passed here is replaced by the singleton at the start of every harvest and
		/// cleanup, so it only matters to calls made before the first of those, such as
		/// createDebugCounterMetric.
		/// </summary>
		public MelsabexAggregateMetricsHarvester(MelsabexTransactionStructure structure)
		{
			this.structure = structure;
		}

        /// <summary>
        /// Leaves structure null until the first harvest or cleanup assigns the singleton.
        /// </summary>
        public MelsabexAggregateMetricsHarvester() 
        { // empty
        }

		/// <summary>
		/// Indexes into the 24-slot counter array built for each harvest. Read and merge slots hold
		/// summed nanoseconds, which tryLog divides down to milliseconds; count, depth and queue
		/// slots hold plain tallies.
		/// </summary>
		private const int countNodes = 0;
		private const int countDepth = 13; // 11 + 2
		private const int maxDepthTree = countDepth + 1;
		private const int countHarvest = 15;
		private const int maxHarvestingNodeTime = 16;
		private const int readTimeQueueStrTree = 1;
		private const int mergeTimeQueueStrTree = 2;
		private const int readTimeSynchStrTree = 3;
		private const int mergeTimeSynchStrTree = 4;
		private const int readTimeOthersTree = 5;
		private const int mergeTimeOthersTree = 6;
		
		/// <summary>
		/// The same read and merge split as the tree slots, but for repositories reached through
		/// harvestMap2 and harvestHolder.
		/// </summary>
		private const int readTimeQueueStrMap = 7;
		private const int mergeTimeQueueStrMap = 8;
		private const int readTimeSynchStrMap = 9; 
		private const int mergeTimeSynchStrMap = 10; 
		private const int readTimeOthersMap = 11;
		private const int mergeTimeOthersMap = 12;
		
		/// <summary>
		/// Tallies of repositories and merged metrics, plus the queue sizes reported through the
		/// read callbacks.
		/// </summary>
		private const int repositoriesConsidered = 17;
		private const int metricMerged = 18; 
		private const int repositoriesSkipped = 19;
		private const int countMap = 20;
		private const int countMapSkipped = 21;
		private const int queueSizeQueueStrMap = 22;
		private const int queueSizeQueueStrTree = 23;
		
		private const long kProbablySkippedHaverstCycle = 7500L;
		
		/// <summary>
		/// Maps each AgentMetric to the one wrapper whose element accumulates it, so repositories
		/// that share a metric merge into the same element. Entries leave only when the slicing
		/// pass finds them removed.
		/// </summary>
		private HashMapGlue longmetrics = new HashMapGlue (); 
		/// <summary>
		/// Start of the interval used for hole slices. MaxValue makes the first harvest or cleanup
		/// take the current time, and each harvest sets it to its own time after slicing.
		/// </summary>
		private long lastStartTimestamp = long.MaxValue;
		/// <summary>
		/// Set to the current time by each harvest or cleanup and used as the end of every slice.
		/// </summary>
		private long lastEndTimestamp = long.MaxValue;
		/// <summary>
		/// Holds the element whose holder took longest to harvest, for the debug log line. It is
		/// static, so all instances share it, and it is only replaced when a new maximum is found.
		/// </summary>
		private static readonly AtomicReference longerCursor = new AtomicReference ();
		/// <summary>
		/// Reassigned from the structure singleton at the start of each harvest and cleanup.
		/// </summary>
		volatile MelsabexTransactionStructure structure;
		
		/// <summary>
		/// Static gate holding kResting, kHarvesting or kCleaning. A compareAndSet from kResting
		/// lets exactly one harvest or cleanup run at a time across all instances.
		/// </summary>
		private static readonly AtomicInteger fHarvestingState = new AtomicInteger (kResting);
		
		/// <summary>
		/// Shared zero-length result returned by the wrapper's gatherer stubs.
		/// </summary>
		internal static readonly ATimeslicedValue[] emptySlice = new ATimeslicedValue[0];

		/// <summary>
		/// Walks the element tree depth first with an explicit stack and harvests each metric
		/// holder it pops. With metrics on, each element is pushed together with its depth, depth
		/// on top, so every pop takes the depth first and then the element; the root enters at
		/// depth 0. Example: a root with two leaf children gives counter[countNodes] = 3 and
		/// counter[maxDepthTree] = 1.
		/// </summary>
		private void doHarvest (IAgent agent, long readTime, bool isHarvestingMetrics, bool isHarvestingTrace, long[] counter, ITransactionElement root)
		{
			StackGlue dqe = new StackGlue ();
			// A one-slot array, so the child callback sees the depth set for the current parent. A
			// new IntegerGlue is stored each time, so depths already pushed keep their values.
			IntegerGlue[] depth = new IntegerGlue[]{new IntegerGlue (0)};
			IChildRead read = new AnonymousClassIChildRead (dqe, isHarvestingMetrics, depth, this)
				;

			IntegerGlue cursorDepth = null; 
			// What gets pushed is the value returned by touch(readTime) on the root, so the walk
			// starts from that.
			dqe.push (root.touch (readTime));
			if (isHarvestingMetrics)
				dqe.push (new IntegerGlue (0)); 
			while (!dqe.isEmpty ()) {
				if (isHarvestingMetrics)
				    cursorDepth = (IntegerGlue)dqe.pop ();
				ITransactionElement cursor = (ITransactionElement)dqe.pop ();
				var tracableCursor = isHarvestingTrace && (cursor != null)
				    && ((cursor) is MelsabexTransactionElement);
				if (tracableCursor & isHarvestingTrace)
					agent.IAgent_getModuleFeedback ().trace (kHarvertingTrace,
					                                         "Start harvesting element " + ((MelsabexTransactionElement) cursor).getBlameName ());
				IMetricHolder element = null;
				// A holder is either the element itself or the element wrapped in a SetElement.
				// Any other element adds no metrics, but its children are still walked.
				if ((cursor) is IMetricHolder) {
					element = (IMetricHolder)cursor;
					harvestMelsabexElement (agent, isHarvestingMetrics, counter, cursor, element);
				}else
				if (((cursor) is SetElement) && (((SetElement) cursor).element is IMetricHolder)) {
					element = (IMetricHolder)((SetElement) cursor).element;
					harvestMelsabexElement (agent, isHarvestingMetrics, counter, cursor, element);
				}
				
				// With the optimize property on, children are visited only under elements touched
				// since their last read time, so untouched subtrees are skipped whole. With it
				// off, every element is visited.
				bool isOptimizing = MelsabexTransactionStructure.fOptimizeHarvestingProperty.value_Renamed;
				if (!isOptimizing || cursor.wasTouchedSinceLastReadTime ()) {
					if (cursor.hasChildren ()) {
						if (tracableCursor & isHarvestingTrace)
							agent.IAgent_getModuleFeedback ().trace (kHarvertingTrace,
							                                         "Start iterating element " + ((MelsabexTransactionElement) cursor).getBlameName ()
							                                         + " childrens ");
						if (isHarvestingMetrics)
							depth [0] = new IntegerGlue (cursorDepth.intValue () + 1);
					
						// Editable elements push their children through the callback, which also
						// pushes the child depth. Other elements are iterated directly with the
						// same push order.
						if ((cursor) is IEditableTransactionElement)
							((IEditableTransactionElement)cursor).offerChildrenForRead (read);
						else {
							IteratorGlue iterator = cursor.iterateChildren ();
							while (iterator.hasNext ()) {
								dqe.push (iterator.next ());
								if (isHarvestingMetrics)
									dqe.push (depth [0]);
							}
						}
					} else {
						// Only elements without children update the maximum depth; subtrees that
						// are skipped never reach this line.
						if ((isHarvestingMetrics) && (cursorDepth.intValue () > counter [maxDepthTree]))
							counter [maxDepthTree] = cursorDepth.intValue ();
					}
				}
				// Every popped element is marked with this harvest's time, whether or not its
				// children were visited.
				cursor.markReadTime (readTime);
                counter[countNodes]++; // countNodes = 0
				if (tracableCursor & isHarvestingTrace)
					agent.IAgent_getModuleFeedback ().trace (kHarvertingTrace,
					                                         "End harvesting element " + ((MelsabexTransactionElement) cursor).getBlameName ());

			}
		}

		/// <summary>
		/// Child callback for the tree walk. It pushes each offered child on the shared stack and,
		/// when depths are tracked, pushes the depth held in the one-slot array on top of it,
		/// matching the pop order in doHarvest.
		/// </summary>
		private class AnonymousClassIChildRead : IChildRead
		{
			private void  InitBlock (StackGlue target, bool isHarvestingMetrics, IntegerGlue[] newCursorDepth, MelsabexAggregateMetricsHarvester enclosingInstance)
			{
				this.target = target;
				this.isHarvestingMetrics = isHarvestingMetrics;
				this.newCursorDepth = newCursorDepth;
				this.enclosingInstance = enclosingInstance;
			}
            public MelsabexAggregateMetricsHarvester Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}
			private StackGlue target;
			private bool isHarvestingMetrics;
			private IntegerGlue[] newCursorDepth;
			private MelsabexAggregateMetricsHarvester enclosingInstance;
			public AnonymousClassIChildRead (StackGlue target, bool isHarvestingMetrics, IntegerGlue[] newCursorDepth,
			                                 MelsabexAggregateMetricsHarvester enclosingInstance)
			{
				InitBlock (target, isHarvestingMetrics, newCursorDepth, enclosingInstance);
			}

			virtual public void  readElement (ITransactionElement e)
			{
				target.push (e);
				if (isHarvestingMetrics)
					target.push (newCursorDepth [0]);
			}
		}

		/// <summary>
		/// Times one holder's harvest in milliseconds when metrics are on. Example: 3,400,000 ns
		/// elapsed gives 3 ms; that replaces counter[maxHarvestingNodeTime] only if it is larger,
		/// and longerCursor then records this element. A null or empty metrics iterator skips the
		/// harvest. If harvestMap reports that some wrapper needs activating, activateAccumulators
		/// walks the holder's metrics again.
		/// </summary>
		private void harvestMelsabexElement (IAgent agent, bool isHarvestingMetrics, long[] counter, ITransactionElement cursor,
		                                 IMetricHolder element)
		{
			bool traced = false;
			long st = 0;
			if (element != null) {
				if (isHarvestingMetrics) {
					st = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
				}
				IteratorGlue iterator = element.getMetrics ();
				if ((iterator != null) && iterator.hasNext ()) {
					traced = harvestMap (agent, isHarvestingMetrics, counter, iterator);
					if (traced) {
						activateAccumulators (element);
					}
				}
				if (isHarvestingMetrics) {
					long nodeHarvestMillis = (com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime () - st) / 1000000L;
					if (counter [maxHarvestingNodeTime] < nodeHarvestMillis) {
						counter [maxHarvestingNodeTime] = nodeHarvestMillis;
						longerCursor.set_Renamed (cursor);
					}
				}
			}
		}
		
		/// <summary>
		/// Re-walks the holder's map from repository to metrics. A wrapper that exists but is shut
		/// off is handed to the tracker again. A missing wrapper is created only when the key is an
		/// IInstanceFactoryRepository, taking its element from that factory. Live wrappers are left
		/// alone.
		/// </summary>
		private void activateAccumulators (IMetricHolder element)
		{
			IDataAccumulatorTracker tracker = structure.getTracker();
			IteratorGlue iterator = element.getMetrics ();
			while (iterator.hasNext ()) {
				MapEntryGlue entry = (MapEntryGlue)iterator.next ();
				AgentMetric[] metrics = (AgentMetric[]) entry.getValue();
				for (int i = 0; i < metrics.Length; i++) {
					MetricAgingSharedElementWrapper wrapper = (MetricAgingSharedElementWrapper)longmetrics.getValue(metrics[i]);
					if ((wrapper != null) && (wrapper.IDataAccumulator_isShutOff())) {
						tracker.IDataAccumulatorTracker_trackAccumulator (wrapper);
					} else if (wrapper == null) {
						Object key = entry.getKey();
						if (key is IInstanceFactoryRepository) {
							wrapper = new MetricAgingSharedElementWrapper (this, (IInstanceFactoryRepository) key, metrics [i]);
							longmetrics.put (metrics [i], wrapper);
							tracker.IDataAccumulatorTracker_trackAccumulator (wrapper);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Reads each repository of one holder and merges the read value into the wrapper of every
		/// metric mapped to it. Returns true once any wrapper was created, or a removed one was
		/// seen with changed data. The flag then stays set for the remaining entries, so from that
		/// point shut-off wrappers are merged too.
		/// </summary>
		private bool harvestMap(IAgent agent, bool isHarvestingMetrics, long[] counter, IteratorGlue iterator)
		{
            long st = 0;
            long et;
            IDataAccumulatorTracker tracker = structure.getTracker();
            bool activateAccumulators = false;
            while (iterator.hasNext()) {
                MapEntryGlue entry = (MapEntryGlue)iterator.next();
                IRepository holder = (IRepository)entry.getKey();
                IRepositorySustainabilityCallback isc = null;
                if (isHarvestingMetrics) {
                    counter[repositoriesConsidered]++;
                    long[] myCounter = counter;
                    isc = new AnonymousClassIRepositorySustainabilityCallback(myCounter, this);
                }
                // Repositories that decline harvesting are skipped before any read, and counted in
                // repositoriesSkipped when metrics are on.
                if (!holder.shouldBeHarvested()) {
                    if (isHarvestingMetrics) {
                        counter[repositoriesSkipped]++;
                    }
                    continue;
                }
                // Taken before the read. A new wrapper is created, or an existing one's idle count
                // reset, only when the repository reports a change.
                bool hasNotChanged = holder.hasNotChanged();
                AgentMetric[] metrics = (AgentMetric[])entry.getValue();
                ISharedElement element = null;
                if (isHarvestingMetrics) {
                    int cIdx = 0;
                    // SharedDataStructure4 repositories are read with the callback, so their queue
                    // sizes add into queueSizeQueueStrTree. SharedDataStructure5 and other
                    // repositories are read plainly. Each kind is timed into its own slot.
                    if (holder is SharedDataStructure4) {
                        cIdx = readTimeQueueStrTree;
                    } else if (holder is SharedDataStructure5) {
                        cIdx = readTimeSynchStrTree;
                    } else {
                        cIdx = readTimeOthersTree;
                    }
                    if (readTimeQueueStrTree == cIdx) {
                        st = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
                        element = holder.read(isc);
                        et = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
                    } else { 
                        st = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
                        element = holder.read();
                        et = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
                    }
                    counter[cIdx] += (et - st);
                } else {
                    element = holder.read();
                }
                if (isHarvestingMetrics) {
                    st = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
                }
                for (int i = 0; i < metrics.Length; i++) {
                    if (metrics[i] == AgentMetric.kNullAgentMetric) {
                        agent.IAgent_getModuleFeedback().debug(kHarvertingTrace, "[harvestMap]Skipping NullAgentMetric");
                        continue;
                    }
                    // Wrappers are keyed by metric, not by repository, so a second repository
                    // carrying the same metric merges into the wrapper the first one created.
                    MetricAgingSharedElementWrapper wrapper = (MetricAgingSharedElementWrapper)longmetrics.getValue(metrics[i]);
                    if (wrapper == null) {
                        if (!hasNotChanged) {
                            // The wrapper's element comes from getSharedElementInstance on the
                            // value just read, and the wrapper is registered with the tracker
                            // before it is stored.
                            wrapper = new MetricAgingSharedElementWrapper(this, holder, element.getSharedElementInstance(), metrics[i]);
                            tracker.IDataAccumulatorTracker_trackAccumulator(wrapper);
                            longmetrics.put(metrics[i], wrapper);
                            activateAccumulators = true;
                        }
                    } else if (!hasNotChanged) {
                        // missed at the previous read cycle, flush nonsynch structure???
                        if (wrapper.fRemoved) {
                            activateAccumulators = true;
                        } else {
                            // -1 marks the wrapper as updated this cycle. The slicing pass
                            // increments it to 0, so IDataAccumulator_hasNewData(0) is true.
                            wrapper.countCyclesWithoutUpdates = -1;
                        }
                    }
                    if (wrapper != null) {
                        if (wrapper.IDataAccumulator_isShutOff() && !activateAccumulators) continue;
                        // Merging happens even when the repository reported no change, as long as
                        // a wrapper exists and is live.
                        wrapper.element.merge(element);
                    }
                    if (isHarvestingMetrics) {
                        // Counts each non-null metric not skipped as shut off, whether or not a
                        // wrapper exists for it.
                        counter[metricMerged]++;
                    }
                }
                if (isHarvestingMetrics) {
                    int cIdx = 0;
                    // The merge time covers the whole metric loop for this repository, including
                    // wrapper lookup and creation.
                    et = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
                    if (holder is SharedDataStructure4) {
                        cIdx = mergeTimeQueueStrTree;
                    } else if (holder is SharedDataStructure5) {
                        cIdx = mergeTimeSynchStrTree;
                    } else {
                        cIdx = mergeTimeOthersTree; // mergeTimeOthersTree
                    }
                    counter[cIdx] += (et - st);
                }
            }
            return activateAccumulators;
		}
		
		
		/// <summary>
		/// Callback for tree reads of SharedDataStructure4. It adds each reported queue length to
		/// the queueSizeQueueStrTree slot of the array it was given.
		/// </summary>
		private class AnonymousClassIRepositorySustainabilityCallback : IRepositorySustainabilityCallback
		{
			public AnonymousClassIRepositorySustainabilityCallback(long[] myCounter, MelsabexAggregateMetricsHarvester enclosingInstance) 
			{
				InitBlock(myCounter, enclosingInstance);
			}
			private void  InitBlock(long[] myCounter, MelsabexAggregateMetricsHarvester enclosingInstance)
			{
				this.myCounter = myCounter;
				this.enclosingInstance = enclosingInstance;
			}
            public MelsabexAggregateMetricsHarvester Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}
			private long[] myCounter;
			private MelsabexAggregateMetricsHarvester enclosingInstance;
			
			public virtual void onRead(int elementsInQueue)
			{
				myCounter[queueSizeQueueStrTree] += elementsInQueue;
			}
		}
		
		/// <summary>
		/// Same as the tree callback, but it adds into queueSizeQueueStrMap; harvestMap2 uses it.
		/// </summary>
		private class AnonymousClassIRepositorySustainabilityCallback1 : IRepositorySustainabilityCallback
		{
			public AnonymousClassIRepositorySustainabilityCallback1(long[] myCounter, MelsabexAggregateMetricsHarvester enclosingInstance) 
			{
				InitBlock(myCounter, enclosingInstance);
			}
			private void  InitBlock(long[] myCounter, MelsabexAggregateMetricsHarvester enclosingInstance)
			{
				this.myCounter = myCounter;
				this.enclosingInstance = enclosingInstance;
			}
            public MelsabexAggregateMetricsHarvester Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}
			private long[] myCounter;
			private MelsabexAggregateMetricsHarvester enclosingInstance;
			
			public virtual void onRead(int elementsInQueue)
			{
				myCounter[queueSizeQueueStrMap] += elementsInQueue;
			}
		}
		
		/// <summary>
		/// Also adds into queueSizeQueueStrMap; harvestHolder uses it, so both map passes sum into
		/// one slot.
		/// </summary>
		private class AnonymousClassIRepositorySustainabilityCallback2 : IRepositorySustainabilityCallback
		{
			public AnonymousClassIRepositorySustainabilityCallback2(long[] myCounter, MelsabexAggregateMetricsHarvester enclosingInstance) 
			{
				InitBlock(myCounter, enclosingInstance);
			}
			private void  InitBlock(long[] myCounter, MelsabexAggregateMetricsHarvester enclosingInstance)
			{
				this.myCounter = myCounter;
				this.enclosingInstance = enclosingInstance;
			}
            public MelsabexAggregateMetricsHarvester Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}
			private long[] myCounter;
			private MelsabexAggregateMetricsHarvester enclosingInstance;
			
			public virtual void onRead(int elementsInQueue)
			{
				myCounter[queueSizeQueueStrMap] += elementsInQueue;
			}
		}
		
		/// <summary>
		/// Harvests the structure's global gatherer map, whose entries run the other way from a
		/// holder's: the key is an AAgentMetricArray and the value is the repository. Null
		/// repositories are counted in countMap and skipped. Unlike harvestMap, a removed wrapper
		/// with changed data is re-registered with the tracker at once, and shut-off wrappers never
		/// merge.
		/// </summary>
		private void harvestMap2(bool isHarvestingMetrics, IAgent fAgent, long[] counter, IteratorGlue iterator)
		{
			long st = 0;
			long et;
			IRepositorySustainabilityCallback isc = null;
			IDataAccumulatorTracker tracker = structure.getTracker();
			if (isHarvestingMetrics) {
				long[] myCounter = counter;
				isc = new AnonymousClassIRepositorySustainabilityCallback1(myCounter, this)
					;
			}
			while (iterator.hasNext()) {
				MapEntryGlue entry = (MapEntryGlue)iterator.next();
				// countMap and countMapSkipped are incremented whether or not metrics are on.
				counter[countMap]++;
				
				IRepository element = (IRepository)entry.getValue();
				if (element != null){
					if (!element.shouldBeHarvested()){
						counter[countMapSkipped]++;
					} else {
					bool hasNotChanged = element.hasNotChanged();
                    AAgentMetricArray metricsMap = (AAgentMetricArray)entry.getKey();
					ISharedElement value = null;
					if (isHarvestingMetrics) {
						int cIdx = readTimeOthersMap;
						if (element is SharedDataStructure4) {
							cIdx = readTimeQueueStrMap;
						} else if (element is SharedDataStructure5) {
							cIdx = readTimeSynchStrMap;
						}
						if (readTimeQueueStrMap == cIdx) {
							st = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
							value = element.read(isc);
							et = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
						} else { 
							st = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
							value = element.read();
							et = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
						}
						counter[cIdx] += (et - st);
					} else {
						value = element.read();
					}
					if (isHarvestingMetrics) {
						st = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
					}
                    var metrics = metricsMap.getMetrics();
					for (int i = 0; i < metrics.Length; i++) {
                        // The cast to object makes this a reference comparison against the
                        // null-metric sentinel.
                        if (metrics[i] == (object)AgentMetric.kNullAgentMetric){
                            fAgent.IAgent_getModuleFeedback().debug(kHarvertingTrace, "[harvestMap2]Skipping NullAgentMetric");
                            continue;
                        }
						MetricAgingSharedElementWrapper wrapper = (MetricAgingSharedElementWrapper) longmetrics.getValue ((AgentMetric) metrics [i]);
						if (wrapper == null) {
							if (!hasNotChanged) {
									wrapper = new MetricAgingSharedElementWrapper(this, element, value.getSharedElementInstance(), (AgentMetric)metrics[i]);
									tracker.IDataAccumulatorTracker_trackAccumulator(wrapper);
										longmetrics.put((AgentMetric)metrics[i], wrapper);
							}
						} else if (!hasNotChanged) {
							// missed at the previous read cycle, flush nonsynch structure???
							if (wrapper.fRemoved) {
								tracker.IDataAccumulatorTracker_trackAccumulator(wrapper);
							} else {
								wrapper.countCyclesWithoutUpdates = -1;
							}
						}
						if (wrapper != null) {
							if (wrapper.IDataAccumulator_isShutOff()) continue;
							wrapper.element.merge (value);
						}
						if (isHarvestingMetrics) {
							counter[metricMerged]++;
						}
					}
					if (isHarvestingMetrics) {
						et = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
						int cIdx;
						if (element is SharedDataStructure4) {
							cIdx = mergeTimeQueueStrMap;
						} else if (element is SharedDataStructure5) {
							cIdx = mergeTimeSynchStrMap;
						} else {
							cIdx = mergeTimeOthersMap;
						}
						counter[cIdx] += (et - st);
					}
					}
				}
			}
		}
		
		/// <summary>
		/// Harvests the structure's private metric holders, each mapping a repository to
		/// AgentMetric[] as in the tree. It follows harvestMap2's rules for wrappers and times into
		/// the same map slots, so the two passes sum together.
		/// </summary>
		private void harvestHolder(bool isHarvestingMetrics, IAgent fAgent, long[] counter, SetGlue elementMetrics)
		{
			long st = 0;
			long et=0;
			IRepositorySustainabilityCallback isc = null;
			IDataAccumulatorTracker tracker = structure.getTracker();
			if (isHarvestingMetrics) {
			    long[] myCounter = counter;
			    isc = new AnonymousClassIRepositorySustainabilityCallback2(myCounter, this)
			  	    ;
			}
            IteratorGlue iteratorIMetricHolder = elementMetrics.iterator();
            while (iteratorIMetricHolder.hasNext())
            {
                IMetricHolder valueIMetricHolder = (IMetricHolder)iteratorIMetricHolder.next();
                IteratorGlue iterator = valueIMetricHolder.getMetrics();
                while (iterator.hasNext())
                {
				    MapEntryGlue entry = (MapEntryGlue)iterator.next();
				    counter[countMap]++;
				
				    IRepository element = (IRepository)entry.getKey();
				    if (!element.shouldBeHarvested()){
					    counter[countMapSkipped]++;
				    } else {
					    bool hasNotChanged = element.hasNotChanged();
					    ISharedElement value = null;
					    if (isHarvestingMetrics) {
						    int cIdx = readTimeOthersMap;
						    if (element is SharedDataStructure4) {
							    cIdx = readTimeQueueStrMap;
						    } else if (element is SharedDataStructure5) {
							    cIdx = readTimeSynchStrMap;
						    }
						    if (readTimeQueueStrMap == cIdx) {
							    st = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
							    value = element.read(isc);
							    et = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
						    } else { 
							    st = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
							    value = element.read();
							    et = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
						    }
						    counter[cIdx] += (et - st);
					    } else {
						    value = element.read();
					    }
					    AgentMetric[] metrics = (AgentMetric[]) entry.getValue();
					    if (isHarvestingMetrics) {
						    st = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
					    }
					    for (int i = 0; i < metrics.Length; i++) {
						    MetricAgingSharedElementWrapper wrapper = (MetricAgingSharedElementWrapper) longmetrics.getValue (metrics [i]);
						    if (wrapper == null) {
							    if (!hasNotChanged) {
									    wrapper = new MetricAgingSharedElementWrapper(this, element, value.getSharedElementInstance(), metrics[i]);
									    tracker.IDataAccumulatorTracker_trackAccumulator(wrapper);
										    longmetrics.put(metrics[i], wrapper);
							    }
						    } else if (!hasNotChanged) {
							    // missed at the previous read cycle, flush nonsynch structure???
							    if (wrapper.fRemoved) {
								    tracker.IDataAccumulatorTracker_trackAccumulator(wrapper);
							    } else {
								    wrapper.countCyclesWithoutUpdates = -1;
							    }
						    }
						    if (wrapper != null) {
							    if (wrapper.IDataAccumulator_isShutOff()) continue;
							    wrapper.element.merge (value);
						    }
						    if (isHarvestingMetrics) {
							    counter[metricMerged]++;
						    }
					    }
					    if (isHarvestingMetrics) {
						    et = com.melsabex.dotnetglue.java.lang.SystemGlue.nanoTime();
						    int cIdx;
						    if (element is SharedDataStructure4) {
							    cIdx = mergeTimeQueueStrMap;
						    } else if (element is SharedDataStructure5) {
							    cIdx = mergeTimeSynchStrMap;
						    } else {
							    cIdx = mergeTimeOthersMap;
						    }
						    counter[cIdx] += (et - st);
					    }
				    }
			    }
		    }
		}

		/// <summary>
		/// Public entry point for a harvest. If another harvest or a cleanup holds the static
		/// state, it returns an empty array at once rather than wait. Otherwise it runs the harvest
		/// and restores kResting in finally, even if the harvest throws.
		/// </summary>
		virtual public com.melsabex.introscope.spec.metric.AgentMetricData[] doHarvest(IAgent fAgent)
		{
			if (!fHarvestingState.compareAndSet(kResting, kHarvesting)) {
				return new AgentMetricData[0];
			}
			
			try {
			    return unsafeDoHarvest(fAgent);
			
			} finally {
				fHarvestingState.set_Renamed (kResting);
			}
		}
		
		/// <summary>
		/// Does the harvest without the state check, so it must only run under the gate in
		/// doHarvest. The steps run in this order: timestamps, tree walk, optional debug log,
		/// global gatherer map, private holders, then slicing. All merges must finish before
		/// slicing reads and resets the elements.
		/// </summary>
		private com.melsabex.introscope.spec.metric.AgentMetricData[] unsafeDoHarvest(IAgent fAgent)
		{
			bool isHarvestingTrace = fAgent.IAgent_getModuleFeedback().isTraceEnabled (kHarvertingTrace);
			// Debug metrics are on only when the property exists and is set. This same flag drives
			// every counter and timing below.
			bool fDebugEnabled = (MelsabexTransactionStructure.fDebugMetricProperty != null)
				                         && (MelsabexTransactionStructure.fDebugMetricProperty.value_Renamed);
			if (isHarvestingTrace) {
				fAgent.IAgent_getModuleFeedback().trace(kHarvertingTrace, "Start harvesting");
			}
			long currentTime = com.melsabex.dotnetglue.java.lang.SystemGlue.currentTimeMillis ();
            // lastStartTimestamp starts at MaxValue, so the first call takes the current time; a
            // clock that has moved backwards is pulled down the same way.
            if (currentTime < lastStartTimestamp)
            {
                lastStartTimestamp = currentTime; // needed!!
            }
			lastEndTimestamp = currentTime;
			// Refreshed from the singleton so the whole harvest works against one structure.
			structure = MelsabexTransactionStructure.getInstance();
			// A fresh array each call, sized to cover the highest slot index, 23.
			long[] counter = new long[24];

			if (isHarvestingTrace) {
				fAgent.IAgent_getModuleFeedback().trace(kHarvertingTrace, "Start harvesting elements");
			}
			doHarvest(fAgent, currentTime, fDebugEnabled, isHarvestingTrace, counter, structure.getRoot());
			if (isHarvestingTrace) {
				fAgent.IAgent_getModuleFeedback().trace(kHarvertingTrace, "End harvesting elements");
			}
			// tryLog runs between the tree pass and the map passes, so it sees the counter as the
			// tree pass left it.
			if (fDebugEnabled) {
				tryLog (fAgent, counter);
			}
			if (isHarvestingTrace) {
				fAgent.IAgent_getModuleFeedback().trace(kHarvertingTrace, "Start harvesting map");
			}
            harvestMap2(fDebugEnabled, fAgent, counter, structure.iterateOverGlobalGatherer());
			if (isHarvestingTrace) {
				fAgent.IAgent_getModuleFeedback().trace(kHarvertingTrace, "End harvesting map");
			}
			if (isHarvestingTrace) {
				fAgent.IAgent_getModuleFeedback().trace(kHarvertingTrace, "Start harvesting map");
			}
            harvestHolder(fDebugEnabled, fAgent, counter, structure.privateMetricHolder);
			if (isHarvestingTrace) {
				fAgent.IAgent_getModuleFeedback().trace(kHarvertingTrace, "End harvesting map");
			}

			if (isHarvestingTrace) {
				fAgent.IAgent_getModuleFeedback().trace(kHarvertingTrace, "Start creating timeslices");
			}
			ArrayListGlue list = new ArrayListGlue();
			Frequency frequency = Frequency.kDefaultAgentFrequency  ;
			// Slices every wrapper accumulated so far, including those whose repositories were not
			// read this time.
			IteratorGlue iterator = longmetrics.entrySet().iterator ();
			while (iterator.hasNext ()) {
				MapEntryGlue entry = (MapEntryGlue)iterator.next ();
				MetricAgingSharedElementWrapper metric = (MetricAgingSharedElementWrapper)entry.getValue ();
				// Removed wrappers are dropped here through the iterator, the only place
				// longmetrics shrinks. Shut-off wrappers stay in the map but produce no slice.
				if (metric.isRemoved()) {
					iterator.remove ();
				} else if (!metric.IDataAccumulator_isShutOff()) {
					AgentMetric longMetric = (AgentMetric)entry.getKey();
                    if (longMetric == AgentMetric.kNullAgentMetric){
                        fAgent.IAgent_getModuleFeedback().debug(kHarvertingTrace, "[unsafeDoHarvest]Skipping NullAgentMetric");
                        continue;
                    }
					bool isTreatZeroCountAsHole = TypeInquisitor.isTreatZeroCountAsHole (longMetric.getAttributeType ());
					bool isLong = TypeInquisitor.isLong (longMetric.getAttributeType ());
					// Incremented before slicing. A wrapper reset to -1 this cycle reads 0 and
					// counts as having new data. Example: after two cycles with no update it reads
					// 2, so IDataAccumulator_hasNewData(0) is false.
					metric.countCyclesWithoutUpdates++;
					if (isLong) {
						LongTimeslicedValue sliced = null;
                        ISharedElement element = metric.element;
						// With no element, the slice is a hole from lastStartTimestamp to
						// lastEndTimestamp. A zero count is also a hole when the metric type
						// treats zero as a hole and no update arrived this cycle. Otherwise the
						// slice runs from the element's own start to lastEndTimestamp and carries
						// its count, value, minimum and maximum.
						if (element == null) {
							sliced = new LongTimeslicedValue (longMetric.getAttributeType (), lastStartTimestamp, lastEndTimestamp,
							                                  BlameStackSnapshot.kEmptyBlameStackSnapshot, true);
						} else if ((element.getCount () == 0L) & isTreatZeroCountAsHole && !metric.IDataAccumulator_hasNewData(0)) {
							sliced = new LongTimeslicedValue (longMetric.getAttributeType (), lastStartTimestamp, lastEndTimestamp,
                                                              BlameStackSnapshot.kEmptyBlameStackSnapshot, true);
						} else {
							sliced = new LongTimeslicedValue (longMetric.getAttributeType (), element.getStartTimestamp (), lastEndTimestamp, BlameStackSnapshot.kEmptyBlameStackSnapshot, 
                                element.getCount(), false, element.getValue(), element.getMinimum(), element.getMaximum());
						}
						AgentMetricData longData = new AgentMetricData (longMetric, frequency, sliced);
						list.add (longData);
						// Reset after copying, so the next harvest starts this element empty.
						if (element != null) element.reset();
					} else {
						// Same rules as the long branch, except that value, minimum and maximum
						// are narrowed to int by a cast.
						IntegerTimeslicedValue sliced = null;
                        ISharedElement element = metric.element;
						if (element == null) {
							sliced = new IntegerTimeslicedValue (longMetric.getAttributeType (), lastStartTimestamp, lastEndTimestamp,
							                                     BlameStackSnapshot.kEmptyBlameStackSnapshot, true);
						} else if ((element.getCount () == 0L) & (isTreatZeroCountAsHole) && !metric.IDataAccumulator_hasNewData(0)) {
							sliced = new IntegerTimeslicedValue (longMetric.getAttributeType (), lastStartTimestamp, lastEndTimestamp,
								                                 BlameStackSnapshot.kEmptyBlameStackSnapshot, true);
						} else {
							sliced = new IntegerTimeslicedValue (longMetric.getAttributeType (), element.getStartTimestamp (), lastEndTimestamp, BlameStackSnapshot.kEmptyBlameStackSnapshot,
							                                     element.getCount (), false, (int)element.getValue (), (int)element.getMinimum (), (int)element.getMaximum ());
						}
						AgentMetricData intData = new AgentMetricData (longMetric, frequency, sliced);
						list.add (intData);
						if (element != null) element.reset();
					}
				}
			}
			if (isHarvestingTrace) {
				fAgent.IAgent_getModuleFeedback().trace(kHarvertingTrace, "The time slice metrics are " + longmetrics.size ());
			}
			// The next harvest's interval starts at this harvest's time.
			lastStartTimestamp = currentTime;
			if (isHarvestingTrace) {
				fAgent.IAgent_getModuleFeedback().trace(kHarvertingTrace, "End creating timeslices");
			}
			// Calling toArray with the zero-length typed array yields an AgentMetricData[]; an
			// empty list gives an empty array.
			return ((com.melsabex.introscope.spec.metric.AgentMetricData[])list.toArray (com.melsabex.introscope.spec.metric.AgentMetricData.kZeroLengthESETimeslicedBindingArray));
		}
		
		/// <summary>
		/// Publishes the per-call counter as fluctuating counter metrics. Nanosecond sums are
		/// divided by 1,000,000 before the int cast, so 2,700,000 ns reports 2 ms. Any exception is
		/// caught and its stack trace written to standard error, so logging cannot fail the
		/// harvest.
		/// </summary>
		void tryLog(IAgent agent, long[] counter){
			try {
				IIntegerFluctuatingCounterDataAccumulator dataAccumulator;
			    /* ==================================
			    + 						    =
			    + 	Harvester's sustainability  =
			    + 						    =
			    + ================================== */

			    /* =====================
			    + 			=
			    + 	Structure   =
			    + 			=
			    + =================== */

                dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester:Count Nodes Harvested");
                dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)counter[0]);

                dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester:Maximum Structure Depth");
                dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)counter[maxDepthTree]);

			    dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester:Maximum Harvesting time");
			    dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)counter[maxHarvestingNodeTime]);

			    dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Structure|QueueStructure:Read Time");
			    dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)(counter[1] / 1000000L));
			
			    dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Structure|QueueStructure:Merge Time");
			    dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)(counter[2] / 1000000L));

                dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Structure|QueueStructure:Total Queue size");
                dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)counter[queueSizeQueueStrTree]);

			    dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Structure|SynchStructure:Read Time");
			    dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)(counter[3] / 1000000L));

                dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Structure|SynchStructure:Merge Time");
                dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)(counter[4] / 1000000L));

			    dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Structure|Others:Read Time");
			    dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)(counter[5] / 1000000L));

                dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Structure|Others:Merge Time");
                dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)(counter[6] / 1000000L));

			    /* =====================
			    + 			=
			    + 	Gatherers   =
			    + 			=
			    + =================== */

			    dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Shared Repositories|QueueStructure:Read Time");
			    dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)(counter[7] / 1000000L));

                dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Shared Repositories|QueueStructure:Merge Time");
                dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)(counter[8] / 1000000L));

			    dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Shared Repositories|QueueStructure:Total Queue size");
			    dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)counter[queueSizeQueueStrMap]);

                dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Shared Repositories|SynchStructure:Read Time");
                dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)(counter[9] / 1000000L));

			    dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Shared Repositories|SynchStructure:Merge Time");
			    dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)(counter[mergeTimeSynchStrMap] / 1000000L));

                dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Shared Repositories|Others:Read Time");
                dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)(counter[readTimeOthersMap] / 1000000L));

                dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Shared Repositories|Others:Merge Time");
                dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)(counter[mergeTimeOthersMap] / 1000000L));

			    /* =====================
			    + 			=
			    + 	Data        =
			    + 			=
			    + =================== */

			    dataAccumulator = (IIntegerFluctuatingCounterDataAccumulator)agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Repositories:Repositories Considered");
			    dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)counter[repositoriesConsidered]);

			    dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Repositories:Repositories Skipped");
			    dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)counter[repositoriesSkipped]);

			    dataAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator("Agent Stats|Sustainability|Harvester|Repositories:Metric Merged");
			    dataAccumulator.IIntegerCounterDataAccumulator_setValue((int)counter[metricMerged]);
				
				// The element printed may come from an earlier harvest: longerCursor is only
				// replaced when a node takes at least 1 ms.
				agent.IAgent_getModuleFeedback().debug(kHarvertingTrace, "longer element harverting time " + ((int)counter[maxHarvestingNodeTime]) + "\n" + longerCursor.get_Renamed());
		      } catch (Exception e) {
                SupportClass.WriteStackTrace(e, Console.Error);
			}
		}
		
		/// <summary>
		/// Looks up one long-interval-counter metric by name through the structure's agent and
		/// returns it in a one-element array. structure must already be set.
		/// </summary>
		protected internal virtual AgentMetric[] createDebugCounterMetric(String formattedMetricName)
		{
			int metricType = MetricTypes.kBizTrxLongIntervalCounter;
			AgentMetric metric = RepositoryFactory.unSafeGetMetricOfType(structure.getAgent (), formattedMetricName, metricType, KMetricNameConstants.kPlaceHolderLongIntervalCounterName);
			return new AgentMetric[]{metric};
		}
		
		/// <summary>
		/// Values of the static state gate; any harvest or cleanup needs kResting to start.
		/// </summary>
		const int kResting = 0;
		const int kHarvesting = 1;
		const int kCleaning = 2;
		
		private static readonly Module kHarvertingTrace = new Module("TraceHarvesting");
		
		/// <summary>
		/// Runs cleanup(true) on every harvestable repository in the tree, the private holders and
		/// the global gatherer map. It shares the gate with harvest: if anything else is running it
		/// returns without cleaning, and it always restores kResting.
		/// </summary>
		virtual public void doCleanup(IAgent fAgent)
		{
			if (!fHarvestingState.compareAndSet(kResting, kCleaning)) {
				return;
			}
			
			try {
			structure = MelsabexTransactionStructure.getInstance();
			cleanupTransactionStructure();
			
			IteratorGlue iterator = structure.privateMetricHolder.iterator();
			while (iterator.hasNext()) {
				IMetricHolder element = (IMetricHolder)iterator.next();
				cleanupMetricHolderRepositories(element);
			}
			IteratorGlue iterator2 = structure.iterateOverGlobalGatherer();
			while (iterator2.hasNext()) {
				MapEntryGlue entry = (MapEntryGlue)iterator2.next();
				IRepository element = (IRepository)entry.getValue();
				if (element.shouldBeHarvested()) {
					element.cleanup(true);
				}
			}
			
			} finally {
				fHarvestingState.set_Renamed (kResting);
			}
		}
		
		/// <summary>
		/// Same depth-first walk as the harvest, but without depths, timing or read-time marks.
		/// isOptimizing is fixed to false, so every child is visited. It also advances
		/// lastEndTimestamp and pulls lastStartTimestamp down as a harvest does.
		/// </summary>
		private void cleanupTransactionStructure()
		{
			long currentTime = com.melsabex.dotnetglue.java.lang.SystemGlue.currentTimeMillis();
			if (currentTime < lastStartTimestamp) {
				lastStartTimestamp = currentTime; // needed!!
			}
			lastEndTimestamp = currentTime;
			ITransactionElement root = structure.getRoot();
			StackGlue dqe = new StackGlue();
			IChildRead read = new AnonymousClassIChildRead1(dqe, this) ;

			dqe.push(root.touch(currentTime));
			while (!dqe.isEmpty()) {
				ITransactionElement cursor = (ITransactionElement)dqe.pop();
				IMetricHolder element = null;
				if (cursor is IMetricHolder) {
					element = (IMetricHolder)cursor;
				} else
					if (((cursor) is SetElement)
					    && (((SetElement)cursor).element is IMetricHolder)) {
					element = (IMetricHolder)((SetElement)cursor).element;
				}
				// Called for every popped element; a null holder is ignored inside.
				cleanupMetricHolderRepositories(element);
				
				bool isOptimizing = false;
				if (!isOptimizing || cursor.wasTouchedSinceLastReadTime()) {
					if (cursor.hasChildren()) {
						if (cursor is IEditableTransactionElement) {
							((IEditableTransactionElement)cursor).offerChildrenForRead(read);
						} else {
							IteratorGlue iterator = cursor.iterateChildren();
							while (iterator.hasNext()) {
								dqe.push(iterator.next());
							}
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Child callback for the cleanup walk; it pushes each offered child onto the shared stack
		/// with no depth.
		/// </summary>
		private class AnonymousClassIChildRead1 : IChildRead
		{
			public AnonymousClassIChildRead1(StackGlue target,MelsabexAggregateMetricsHarvester enclosingInstance) 
			{
				InitBlock(target, enclosingInstance);
			}
			private void  InitBlock(StackGlue target, MelsabexAggregateMetricsHarvester enclosingInstance)
			{
				this.target = target;
				this.enclosingInstance = enclosingInstance;
			}
            public MelsabexAggregateMetricsHarvester Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}
			private StackGlue target;
			private MelsabexAggregateMetricsHarvester enclosingInstance;
			
			public virtual void  readElement(ITransactionElement e)
			{
				target.push(e);
			}
		}
		
		/// <summary>
		/// A null holder, or a null or empty iterator, does nothing. Only repositories that want
		/// harvesting are cleaned.
		/// </summary>
		private void cleanupMetricHolderRepositories(IMetricHolder element)
		{
			if (element != null) {
				IteratorGlue iterator = element.getMetrics();
				if ((iterator != null) && iterator.hasNext()) {
					while (iterator.hasNext()) {
						MapEntryGlue entry = (MapEntryGlue)iterator.next();
						IRepository holder = (IRepository)entry.getKey();
						if (holder.shouldBeHarvested()) {
							holder.cleanup(true);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Accumulator registered with the tracker for one AgentMetric. Its IGatherer side does
		/// nothing and returns empty slices or null. The data lives in element, which the harvest
		/// passes merge into and the slicing pass reads and then resets.
		/// </summary>
		internal class MetricAgingSharedElementWrapper:IDataAccumulator, IGatherer
		{
			private void  InitBlock(MelsabexAggregateMetricsHarvester enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

            public MelsabexAggregateMetricsHarvester Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}

			}
			private MelsabexAggregateMetricsHarvester enclosingInstance;
			/// <summary>
			/// -1 after an update, then incremented once per slicing pass;
			/// IDataAccumulator_hasNewData compares against it.
			/// </summary>
			internal volatile int countCyclesWithoutUpdates;
			internal IRepository repository;
			internal ISharedElement element;
            internal AgentMetric metric;
			internal volatile bool fShutoff;
			internal volatile bool fRemoved;
            /// <summary>
            /// Takes its element from the factory repository rather than from a read;
            /// activateAccumulators uses this form.
            /// </summary>
            internal MetricAgingSharedElementWrapper(MelsabexAggregateMetricsHarvester enclosingInstance, IInstanceFactoryRepository r, AgentMetric m)
			{
				InitBlock(enclosingInstance);
				repository = r;
				element = r.getSharedElementInstance();
                this.metric = m;
			}
            internal MetricAgingSharedElementWrapper(MelsabexAggregateMetricsHarvester enclosingInstance, IRepository r, ISharedElement e, AgentMetric m)
            {
                InitBlock(enclosingInstance);
                repository = r;
                element = e;
                this.metric = m;
            }
			
			virtual public AgentMetric IDataAccumulator_getMetric()
			{
				return this.metric;
			}
			
			virtual public IGatherer IDataAccumulator_getGatherer()
			{
				return this;
			}
			
			virtual public bool IDataAccumulator_isConstant()
			{
				return false;
			}
			
			virtual public bool IDataAccumulator_isShutOff()
			{
				return fShutoff;
			}
			
			/// <summary>
			/// Passes the flag on to the repository. Switching it back on also marks the wrapper as
			/// just updated and not removed, so the next slice treats it as having new data.
			/// </summary>
			virtual public void IDataAccumulator_setShutOff(bool isShutOff)
			{
				fShutoff = isShutOff;
				repository.setShutOff(isShutOff);
				if (!fShutoff) {
					countCyclesWithoutUpdates = -1;
					fRemoved = false;
				}
			}
			
			virtual public void forceMetricToExist(BlameStackSnapshot snapshot)
			{
			}
			
			/// <summary>
			/// True when no more than the given number of slicing passes went by without an update;
			/// with 0, this means it was updated this cycle.
			/// </summary>
			virtual public bool IDataAccumulator_hasNewData(int timeslices)
			{
				return countCyclesWithoutUpdates <= timeslices;
			}
			
			virtual public bool isRemoved()
			{
				return fRemoved;
			}
			
			/// <summary>
			/// Marks the wrapper removed and shut off together. The next slicing pass drops it from
			/// longmetrics unless a harvest turned it back on first.
			/// </summary>
			virtual public void setRemoval()
			{
				fRemoved = true;
				fShutoff = true;
			}
			
			virtual public ATimeslicedValue[] IGatherer_harvestAndReset(long when)
			{
				return emptySlice;
			}

            virtual public ATimeslicedValue[] IGatherer_harvestAndReset(long when, BlameStackSnapshot blameStack)
			{
				return emptySlice;
			}
			
			virtual public ATimeslicedValue[] IGatherer_harvest(long when)
			{
				return emptySlice;
			}

            virtual public ATimeslicedValue[] IGatherer_harvest(long when, BlameStackSnapshot blameStack)
			{
				return emptySlice;
			}
			
			virtual public void IGatherer_reset(long when)
			{
			}
			
			virtual public void IGatherer_acceptAggregateTimeslicedValue(ATimeslicedValue newAggregate)
			{
			}

			virtual public void IGatherer_reinitialize()
			{
			}
			
			/// <summary>
			/// The type cookie is the wrapped metric's attribute type.
			/// </summary>
			virtual public int IGatherer_getESETypeCookie()
			{
				return this.metric.getAttributeType () ;
			}
			
			virtual public bool IGatherer_canCombineData()
			{
				return false;
			}
			
			virtual public void forceToExist(BlameStackSnapshot blameStack)
			{
			}
			
			virtual public void acceptValueNonSync(IMetricDataValue value_Renamed)
			{
			}
			
			virtual public IMetricDataValue harvestAndReinitializeNonSync(long harvestTimeMS)
			{
				return null;
			}
			
			virtual public IMetricDataValue harvestAndAbandonNonSync(long harvestTimeMS)
			{
				return null;
			}
			
			virtual public bool IGatherer_hasNewData(int timeslices)
			{
				return false ;
			}
			
			virtual public long IGatherer_getStartTimestamp()
			{
				return 0L ;
			}
		}
	}
}
