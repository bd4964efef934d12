/*
 * Tracks stalled work by keeping one StallPoint per thread in a weak identity map, recording which
 * repositories and counters were bumped on behalf of each stack element, and decrementing them
 * once the element is done or too many are tracked. startStallFeature must run first: it reads the
 * enable flag, registers the hot threshold and resolution properties, creates both shared maps and
 * registers the heartbeat behavior. Until then the maps and agent are null and the enable flag is
 * false. Stall snapshots are queued through the agent. A separate path records Task-returning
 * invocations and per-async-flow repositories for stalls that cross await points.
 */
using System;
using com.melsabex.util;
using com.melsabex.util.heartbeat;
using com.melsabex.util.adt;
using System.Collections.Generic;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.properties.hot;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using static com.melsabex.introscope.agent.blame.VirtualStack;
using System.Threading;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.feature
{
    public class StallFeatureBase
    {
        /// <summary>
        /// Stall threshold in milliseconds, written only by StallThresholdProperty as seconds ×
        /// 1000 (default 30 gives 30000).
        /// </summary>
        public static readonly AtomicLong sStallThreshold = new AtomicLong();
	    /// <summary>
	    /// Heartbeat period in milliseconds (default 10 s gives 10000); it is read when the
	    /// behavior is registered and rewritten on hot changes.
	    /// </summary>
	    public static readonly AtomicLong sStallResolution = new AtomicLong();
        /// <summary>
        /// Handle from the heartbeat registration. It stays null until startStallFeature runs, so
        /// earlier resolution changes only update sStallResolution.
        /// </summary>
        private static IRegisteredBehavior sStallBehavior;
        public const string StallThresholdKey = "introscope.agent.stalls.thresholdseconds";
        public const int DefaultStallThresholdInSeconds = 30;
        public const string StallResolutionKey = "introscope.agent.stalls.resolutionseconds";
        public const int DefaultStallResolutionInSeconds = 10;
        public const string StallEnableKey = "introscope.agent.stalls.enable";
        /// <summary>
        /// Gates initializeStallPoint, putStallPoint and removeStallPoint. It stays false when the
        /// feature is disabled or not yet started.
        /// </summary>
        private static volatile bool enableFeature = false;
        private static volatile IAgent fAgent = null;
	    /// <summary>
	    /// Maps each stack element to the set of repositories or counter wrappers it incremented,
	    /// so the same ones can be decremented later. It is null until the feature starts.
	    /// </summary>
	    internal static volatile MapGlue fInvocationDataThatReported = null;
        /// <summary>
        /// Weak identity map from thread to its StallPoint, obtained from the agent's concurrent
        /// map factory under kStalledThreads.
        /// </summary>
        internal static volatile IWeakIdentityMap fStallPointsMap = null;

        /// <summary>
        /// Decides which ancestors putValidParentInStallPoint accepts. The DummyVirtualElement test
        /// comes before the VirtualElement test, so a dummy yields false even if it is also a
        /// VirtualElement.
        /// </summary>
        private class AnonymousClassIStackElementCallbackOnRecursion : IStackElementCallbackOnRecursion
	    {
            public virtual bool doOnElement(IStackElement pivot)
		    {
			    if (pivot is InvocationData)
			    {
				    return true;
			    }
			    else if (pivot is DummyVirtualElement)
			    {
				    return false;
			    }
			    else if (pivot is VirtualElement)
			    {
				    return true;
			    }
			    else if (pivot is WrappedInvocationData)
			    {
				    return true;
			    }
			    else
			    {
				    return false;
			    }
		    }
	    }

        private class StallThresholdProperty : PositiveIntegerConfigurationProperty
		{
            public StallThresholdProperty(IAgent agent) : base(
			    StallThresholdKey, 
			    new IntegerGlue(DefaultStallThresholdInSeconds), 
			    agent.IAgent_getModuleFeedback(), 
			    agent.IAgent_getModule(), 
			    agent.IAgent_getStringLocalizer())
		    {
            }
		    /// <summary>
		    /// Converts the configured seconds to milliseconds; a value that is not an IntegerGlue
		    /// throws on the cast.
		    /// </summary>
		    public override  void set_Renamed(object newValue)
		    {
                sStallThreshold.set_Renamed((((IntegerGlue)newValue).intValue() * 1000));
		    }
	    }

        private class StallResolutionProperty : PositiveIntegerConfigurationProperty
	    {
            public StallResolutionProperty(IAgent agent) : base(
			    StallResolutionKey, 
			    new IntegerGlue(DefaultStallResolutionInSeconds), 
			    agent.IAgent_getModuleFeedback(), 
			    agent.IAgent_getModule(), 
			    agent.IAgent_getStringLocalizer())
		    {
            }
		    public override  void set_Renamed(object newValue)
		    {
			    // Converted to milliseconds like the threshold, e.g. 5 becomes 5000.
			    long newPeriod = ((IntegerGlue)newValue).intValue() * 1000;
                sStallResolution.set_Renamed(newPeriod);
			    // Re-times the already registered heartbeat behavior, so a hot change takes effect
			    // without re-registering.
			    if (sStallBehavior != null)
			    {
                    sStallBehavior.IRegisteredBehavior_setPeriod(newPeriod);
			    }
		    }
	    }

        /// <summary>
        /// Returns true when the transaction was aborted or a snapshot was queued, and false only
        /// when no snapshot could be built from the element's stack and thread. Uses fAgent, so the
        /// feature must already be started.
        /// </summary>
        public static bool reportStall(IStackElement data)
	    {
		    if (data.isTransactionAborted())
		    {
			    return true; //nothing to do
		    }
		
		    TransactionComponentData reportStallTransactionSnapshot = VirtualStackFeatureHelper.getTransactionSnapshotFromStack(data, data.getMyThread(), null,"Stalled Transaction");
		
		    if (reportStallTransactionSnapshot != null)
		    {
			    fAgent.IAgent_queueEvent(reportStallTransactionSnapshot);
			    return true;
		    }
		
		    return false;
	    }

        /// <summary>
        /// Undoes the element's increments when the clamp is hit or when it is both stalled and
        /// finished. A true result tells the caller the tracking entry can be dropped.
        /// </summary>
        public static bool checkStallAndDecrement(IStackElement data, bool isStallClampHit)
	    {
		    if (isStallClampHit || (data.isStalled() && data.isFinished()))
		    {
                // An unfinished element dropped by the clamp is decremented at the current time.
                // For example, one finished at 4000 uses 4000 even if the check runs at 9000.
                long decrementTime = SystemGlue.currentTimeMillis();
			    if (data.isFinished())
			    {
				    decrementTime = data.getWallClockFinishTime();
				    // Stamps the thread's StallPoint with the finish time so isComponentStalled
				    // measures from there.
				    updateLastReportedStallTime(data, decrementTime);
			    }

			    // A missing or empty set means nothing was incremented for this element, so only
			    // the stalled flag is cleared.
			    SetGlue repositoresUpdatedByStallChecker = (SetGlue) fInvocationDataThatReported.getValue(data);
			    if (repositoresUpdatedByStallChecker != null && !repositoresUpdatedByStallChecker.isEmpty())
			    {
				    decrementRepositories(repositoresUpdatedByStallChecker, decrementTime, data);
			    }

                data.unsetStalled();
                return true;
		    }

            return false;
	    }

        /// <summary>
        /// Counter wrappers are decremented with their own blame snapshot. Repositories get a
        /// decreasing update at endTime, tagged with the element's hash code. Any other object in
        /// the set is skipped.
        /// </summary>
        private static void decrementRepositories(SetGlue repositorisUpdatedByStallChecker, long endTime, IStackElement data)
	    {
		    IteratorGlue it = repositorisUpdatedByStallChecker.iterator();
		    while (it.hasNext())
		    {
			    Object next = it.next();
			    if (next is IIntegerFluctuatingCounterDataAccumulatorWrapper)
			    {
				    IIntegerFluctuatingCounterDataAccumulatorWrapper cW = (IIntegerFluctuatingCounterDataAccumulatorWrapper) next;

				    com.melsabex.introscope.stat.blame.BlameStackSnapshot snapshot = cW.getSnapshot();
				    cW.getAccumulator().IIntegerFluctuatingCounterDataAccumulator_decrement(snapshot);
			    }
			    else if (next is IRepository)
			    {
				    IRepository repo = (IRepository) next;
				    repo.update(UpdaterFactory.getDecreasingUpdater(), 0, endTime, data.GetHashCode());
			    }
		    }

            // Clearing the set means a second call for the same element decrements nothing again.
            repositorisUpdatedByStallChecker.clear();
        }

        /// <summary>
        /// Returns null and leaves every shared map null when the enable property is false (its
        /// default is true). Otherwise the returned map is the same one getStallPoints later hands
        /// out.
        /// </summary>
        public static IWeakIdentityMap startStallFeature(IAgent agent)
	    {
		    fAgent = agent;

            enableFeature = fAgent.IAgent_getIndexedProperties().safeGetBooleanProperty(StallEnableKey, true, fAgent.IAgent_getModuleFeedback(), fAgent.IAgent_getStringLocalizer());
		
		    if (!enableFeature)
		    {
			    return null;
		    }
		    //enable hot properties for this feature
            com.melsabex.util.properties.hot.ConfigurationManager configurationManager = fAgent.IAgent_getConfigurationManager();
		    // The hot properties are added before the heartbeat is registered because the
		    // registration reads sStallResolution.
		    configurationManager.add(new StallThresholdProperty(fAgent), true);
		    configurationManager.add(new StallResolutionProperty(fAgent), true);
		
		    fInvocationDataThatReported =  new HashMapGlue();
            fStallPointsMap = fAgent.IAgent_getConcurrentMapFactory().getConcurrentWeakIdentityMap(IConcurrentMapFactory_Fields.kStalledThreads);

		    // Setup "Stall" Behavior for periodic updates
            sStallBehavior = fAgent.IAgent_getCommonHeartbeat().addBehavior(new StallCheckBehaviorCorrect(), "High Concurrency Stall Feature", true /* be silent */, sStallResolution.get_Renamed(), false /*  use heartbeat phase */);

            return fStallPointsMap;
	    }

        public static IWeakIdentityMap getStallPoints()
	    {
		    return fStallPointsMap;
	    }

        public static SetGlue getStallPointsEntrySet()
	    {
            // Relies on the weak identity map also being a MapGlue; the cast throws otherwise.
            return ((MapGlue)fStallPointsMap).entrySet();
	    }

        //create this on start transaction
        public static StallPoint initializeStallPoint(StallPoint s)
	    {
		    if (enableFeature)
		    {
                IWeakIdentityMap stallPoints = getStallPoints();
			    ThreadGlue myThread = ThreadGlue.currentThread();
                return (StallPoint) stallPoints.putWeak(myThread, s);
		    }
		    else
		    {
			    return null;
		    }
	    }

        //do this on start channel
        public static void putStallPoint(IStackElement data)
	    {
		    putStallPoint(data.getStallPoint(), data);
	    }

        /// <summary>
        /// Looks up the stall point in order: the explicit argument, then the element's own, then
        /// the thread lookup. It does nothing when disabled or when none is found.
        /// </summary>
        public static void putStallPoint(IStallPoint s, IStackElement data)
        {
            if (enableFeature)
            {
                IStallPoint myStallPoint = s;
                if (myStallPoint == null)
                {
                    myStallPoint = data.getStallPoint();
                    if (myStallPoint == null)
                    {
                        myStallPoint = getStallPoint(data);
                    }
                }
                if (myStallPoint != null)
                {
                    myStallPoint.setInvocationData(data);
                }
            }
        }

        //do this in start and end channel

        public static void putValidParentInStallPoint(IStackElement data)
        {
            IStackElement parent = data.getParent();
            IStallPoint stallPoint = data.getStallPoint();
            parent = StackRecursionHelper.staticSafeRecurseAccessParent(parent, new AnonymousClassIStackElementCallbackOnRecursion());

            if (parent != null)
            {
                if (parent is WrappedInvocationData)
                {
                    IStackElement wrapped = ((WrappedInvocationData)parent).getInvocationData();
                    putStallPoint(stallPoint, wrapped);
                }
                else
                {
                    putStallPoint(stallPoint, parent);
                }
            }
            else
            {
                removeStallPoint(stallPoint, data);
            }
        }

        /// <summary>
        /// Uses the element's own thread, falling back to the calling thread when the element or
        /// its thread is null. Needs fStallPointsMap to be non-null.
        /// </summary>
        private static StallPoint getStallPoint(IStackElement data)
	    {
		    ThreadGlue tg = null;
		    if (data != null)
		    {
			    tg = data.getMyThread();
		    }
		    if (tg == null)
		    {
                tg = ThreadGlue.currentThread();
		    }
            return (StallPoint) getStallPoints().getWeak(tg);
        }

        private static void updateLastReportedStallTime(IStackElement data, long timeToUpdate)
	    {
		    StallPoint s = getStallPoint(data);
		    if (s != null)
		    {
			    s.updateLastReportedStallTime(timeToUpdate);
		    }
        }

        /// <summary>
        /// The base time is the last reported stall time, unless that is 0 or earlier than the
        /// element's start, in which case the start is used. For example, with start 1000 and last
        /// report 0, stallStart 5000 gives true; if the last report is 6000 it gives false.
        /// </summary>
        public static bool isComponentStalled(IStackElement data, long stallStart)
	    {
		    StallPoint s = getStallPoint(data);
		    long lastReportedStallTime = 0;
		    if (s != null)
		    {
			    lastReportedStallTime = s.getLastReportedStallTime();
		    }
		    long myStartTime = data.getWallClockStartTime();
		    long base_ = ((lastReportedStallTime == 0 || lastReportedStallTime < myStartTime) ? myStartTime : lastReportedStallTime);
		
		    return (base_ < stallStart);
	    }

        //do this on end channel
        public static void removeStallPoint(IStallPoint s, IStackElement data)
	    {
		    if (enableFeature)
		    {
			    IStallPoint myStallPoint = s;
			    if (myStallPoint == null)
			    {
				    if (data != null)
				    {
					    myStallPoint = data.getStallPoint();
				    }
				    if (myStallPoint == null)
				    {
					    myStallPoint = getStallPoint(data);
				    }
			    }
			
			    if (myStallPoint == null)
			    {
				    return;
			    }

			    myStallPoint.updateLastReportedStallTime(0);
			    myStallPoint.setInvocationData(null);
		    }
	    }

       // Plumbing for inter-async stalls.

       public static void ResisterPendingTask (InvocationData invocationData) {
          object retVal = invocationData.getInvocationReturnValueAsObject();
          if (retVal != null && ReflectionUtil.ImplementsNamedType(retVal, "System.Threading.Tasks.Task")) {
             // Note: At this point, we don't know whether this is a generics based Task<R> or not.
             // We just store it as an object and cast as necessary in our cehck function.
             PendingTask pendingTask = new PendingTask();
             pendingTask.task = retVal;
             pendingTask.invocationData = invocationData;
             // Captures the calling async flow's repositories at the moment the task was returned.
             pendingTask.asyncStallRepos = fAsyncStallRepos.Value;
             bool stallableStack = false;
             int stackSize = invocationData.getStartCursorsCount();
             for (int i = 0; i < stackSize; ++i) {
                if (invocationData.getComponentNameAt(i) != null) {
                   stallableStack = true;
                   break;
                }
             }          
             lock (fPendingTasks) {
                if (stallableStack) {
                   fPendingTasks.Add(pendingTask);
                }
             }
          }
       }

       /// <summary>
       /// Each async flow sees its own dictionary reference. A dictionary created inside a child
       /// flow does not become visible to the parent flow.
       /// </summary>
       internal static AsyncLocal<Dictionary<string, IRepository>> fAsyncStallRepos = new AsyncLocal<Dictionary<string, IRepository>>();
       /// <summary>
       /// Guarded by locking on the list itself, as ResisterPendingTask does.
       /// </summary>
       internal static System.Collections.Generic.List<PendingTask> fPendingTasks = new System.Collections.Generic.List<PendingTask>();

       /// <summary>
       /// The stalled flag is not set anywhere here; it starts false.
       /// </summary>
       public class PendingTask {
          public object task;
          public InvocationData invocationData;
          public bool stalled;
          public Dictionary<string, IRepository> asyncStallRepos;
       }

       /// <summary>
       /// The first repository registered under a component name in a flow wins; later ones with
       /// the same name are ignored.
       /// </summary>
       public static void RegisterAsyncStallRepository(string componentName, IRepository repo) {
          if (fAsyncStallRepos.Value == null) {
             fAsyncStallRepos.Value = new Dictionary<string, IRepository>();
          }
          if (!fAsyncStallRepos.Value.ContainsKey(componentName)) {
             fAsyncStallRepos.Value[componentName] = repo;
          }
       }
       /// <summary>
       /// Returns a copy, so callers may change it freely; with no dictionary in the current flow
       /// it returns an empty list.
       /// </summary>
       public static List<string> GetAsyncStallKeys() {
          List<string> keys = new List<string>();
          Dictionary<string, IRepository> repos = fAsyncStallRepos.Value;
          if (repos != null) {
             foreach (string key in repos.Keys) {
                keys.Add(key);
             }
          }          
          return keys;
       }




       //add repo to the repos reporting this invocation data, so we also decrement them when component is stalled
       public static void addReportingInvocationData(IStackElement invocationData, IRepository sds)
	    {
		    SetGlue list = (SetGlue) fInvocationDataThatReported.getValue(invocationData);
		    if (list == null)
		    {
                list = new CopyOnWriteArraySet();
			    fInvocationDataThatReported.put(invocationData, list);

		    }

            list.add(sds);
	    }

        /// <summary>
        /// Same bookkeeping as the repository overload, for counter wrappers that are later
        /// decremented through their snapshot.
        /// </summary>
        public static void addReportingInvocationData(IStackElement invocationData, IIntegerFluctuatingCounterDataAccumulatorWrapper sds)
	    {
		    SetGlue list = (SetGlue) fInvocationDataThatReported.getValue(invocationData);
		    if (list == null)
		    {
			    list = new CopyOnWriteArraySet();
			    fInvocationDataThatReported.put(invocationData, list);

		    }

		    list.add(sds);
	    }

        /// <summary>
        /// True from the first recorded increment until checkAndDecrementStallsIfFinished removes
        /// the entry.
        /// </summary>
        public static bool hasAlreadyReported(IStackElement currentInvocationData)
	    {
		    return fInvocationDataThatReported.containsKey(currentInvocationData);
	    }

        public static void checkAndDecrementStallsIfFinished()
	    {
		    int size = fInvocationDataThatReported.size();
		    // Once the map holds more entries than the threshold, every entry is decremented and
		    // removed in this pass, whatever its state. For example, with a threshold of 100, 101
		    // entries clears them all.
		    bool isClampHit = (size > MelsabexTransactionStructure.fstalledInvocationDataThreshold);
		    IteratorGlue i = fInvocationDataThatReported.entrySet().iterator();
		    while (i.hasNext())
		    {
			    MapEntryGlue entry = (MapEntryGlue) i.next();
			    InvocationData id = (InvocationData) entry.getKey();

                if (id != null)
                {
                    bool decremented = checkStallAndDecrement(id, isClampHit);
                    if (decremented)
                    {
                        // Removal goes through the iterator, so the map can shrink while it is
                        // being walked.
                        i.remove();
                    }
                }
		    }
	    }
    }

    /// <summary>
    /// Per-thread record of the element currently covered and when a stall was last reported. A
    /// time of 0 means none has been reported.
    /// </summary>
    public class StallPoint : IStallPoint
    {
        private volatile IStackElement fInvocationData;
        private long fLastReportedStallTime;

        public StallPoint(IStackElement data)
	    {
		    fInvocationData = data;
	    }
	    public StallPoint()
	    {
	    }
        public virtual void updateLastReportedStallTime(long lastReportedStallTime)
	    {
		    fLastReportedStallTime = lastReportedStallTime;
	    }

	    /// <summary>
	    /// Returns its argument, so a null passed in from removeStallPoint comes back as null.
	    /// </summary>
	    public virtual IStackElement setInvocationData(IStackElement data)
	    {
		    fInvocationData = data;
		    return data;
	    }
	    public virtual long getLastReportedStallTime()
	    {
		    return fLastReportedStallTime;
	    }
	    public virtual IStackElement getData()
	    {
		    return fInvocationData;
	    }

    }
}
