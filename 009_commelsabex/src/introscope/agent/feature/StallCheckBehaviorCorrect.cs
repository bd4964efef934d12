/*
 * Runs a periodic stall check. Each call to ITimestampedRunnable_execute first lets
 * StallFeatureBase settle finished stalls, then walks every thread's stall point and every pending
 * stack-independent task. When a thread's top element, or some ancestor of it, is stalled against
 * the cutoff time, the check increments that element's own stall repositories, then those of
 * ancestors that take downstream stalls, records each with StallFeatureBase and marks the elements
 * stalled. A set of already-updated repositories and accumulators, built per entry, keeps any one
 * of them from being counted twice in one walk. A pending task that stalls has its async stall
 * repositories increased once, and decreased once when the task completes and leaves the pending
 * list.
 */
using System;
using System.Collections.Generic;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reference;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using BlamePointTracer = com.melsabex.introscope.agent.trace.hc2.BlamePointTracer;
using com.melsabex.util.heartbeat;
using com.melsabex.util;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.feature {
    /**
     * Encapsulate the checking of a stall. For each thread, find the first InvocationData in the thread's stack
     * and check whether the stack is long running.
     * 
     * If the stack is long running, it goes downwards and checks if
     *      a) there are any InvocationData with exceptional blame
     *      b) there are InvocationData that are updating a stall repository.
     * 
     * When the thread is running, it will increment all upstream repositories until it encounters one that is "veto'ed" 
     * (has already been incremented for that instance)
     */
    sealed class StallCheckBehaviorCorrect : ITimestampedRunnable {
        /// <summary>
        /// nowInMillis is the tick time. It serves as the update timestamp throughout, and the
        /// stall cutoff is derived from it.
        /// </summary>
        public void ITimestampedRunnable_execute(long nowInMillis) {
            // Runs before the scan, so anything StallFeatureBase settles here is already handled
            // when the threads are examined below.
            StallFeatureBase.checkAndDecrementStallsIfFinished();
            // This is the cutoff that StallFeatureBase.isComponentStalled receives. For example,
            // now = 100000 ms with a threshold of 30000 ms gives stallStart = 70000.
            long stallStart = nowInMillis - StallFeatureBase.sStallThreshold.get_Renamed();
            MelsabexTransactionStructure structure = MelsabexTransactionStructure.getInstance();

            // Each entry maps a weak reference to a thread onto that thread's StallPoint.
            IteratorGlue entryIterator = StallFeatureBase.getStallPointsEntrySet().iterator();
            while (entryIterator.hasNext()) {
                MapEntryGlue entry = (MapEntryGlue)entryIterator.next();
                // This set is created for each thread entry and shared by the self and upstream
                // increments. A repository or accumulator reached twice while walking this one
                // stack is therefore incremented only once.
                SetGlue vetoedRepositories = new HashSetGlue();
                try {
                    // If the thread has been collected, the weak reference's target is null. Such
                    // entries, and threads that are no longer alive, fall to the removal branch
                    // below.
                    ThreadGlue thread = (ThreadGlue)((WeakReferenceGlue)entry.getKey()).getTarget();
                    if (thread != null && thread.isAlive()) {
                        StallPoint point = (StallPoint)entry.getValue();
                        if (point == null) {
                            continue;
                        }
                        IStackElement currentInvocationData = point.getData();
                        // Skips stacks with no current element, ones StallFeatureBase already
                        // reports as stalled, and aborted transactions.
                        if(currentInvocationData == null || StallFeatureBase.hasAlreadyReported(currentInvocationData) || currentInvocationData.isTransactionAborted()) {
                            continue;
                        }
                        // The case is chosen here. A stalled top element is counted itself.
                        // Otherwise the parents are searched for a stalled ancestor.
                        bool isComponentStalled = StallCheckBehaviorCorrect.isComponentStalled(currentInvocationData, stallStart, structure);
                        if (isComponentStalled) {
                            //If the curr't component is stalled, increment upwards normally
                            incrementSelfRepositories(vetoedRepositories, currentInvocationData, nowInMillis);
                            // Runs after the self increment on purpose, with the same set. A
                            // repository already bumped for the top element is not bumped again
                            // for an ancestor.
                            incrementUpStreamRepositoriesIfSubscribed(vetoedRepositories, currentInvocationData,
                                    nowInMillis);
                            // If reportStall returns false, only debug output is produced. The
                            // repository increments above stay in place.
                            if(!StallFeatureBase.reportStall(currentInvocationData)){
                                structure.getAgent().IAgent_getModuleFeedback().debug("Top of the stack stalled, but no root component.");
                                structure.getAgent().IAgent_getModuleFeedback().debug("InvocationData: " + 
                                    currentInvocationData.getComponentName());
                                
                            }
                        }
                        else {
                            // if the current component is not stalled, we will need to double check that some
                            // parent component is stalled (only if we find a parent component that is stalled will
                            // we stop looking through the stack).
                            IStackElement parentInstrumentedInvocationData = findStalledParentIfAny(currentInvocationData.getParent(), nowInMillis, stallStart, structure);
                            // The search returns the top element's direct parent, not necessarily
                            // the ancestor that is actually stalled. Counting therefore starts
                            // from that parent and climbs.
                            if (parentInstrumentedInvocationData != null) {
                                // If the parent is already reported, this entry is skipped for the
                                // tick. The finally block still clears the set.
                                if(StallFeatureBase.hasAlreadyReported(parentInstrumentedInvocationData)){
                                    continue;
                                }
                                    
                                incrementSelfRepositories(vetoedRepositories, parentInstrumentedInvocationData, nowInMillis);
                                incrementUpStreamRepositoriesIfSubscribed(vetoedRepositories, parentInstrumentedInvocationData,
                                        nowInMillis);
                                if(!StallFeatureBase.reportStall(parentInstrumentedInvocationData)){
                                    structure.getAgent().IAgent_getModuleFeedback().debug("Thousand paper cuts stall, but no top component.");
                                    structure.getAgent().IAgent_getModuleFeedback().debug("InvocationData: " + 
                                        currentInvocationData.getComponentName());
                                }
                                
                            }
                        }
                    }
                    else {
                        // Drops the stall point of a dead or collected thread so later ticks do
                        // not visit it.
                        StallFeatureBase.getStallPoints().removeWeak(thread);
                    }
                }
                catch (ArgumentOutOfRangeException) {
                    //pass
                }
                catch (SystemException) {
                    //pass
                }
                catch (TransactionTransitionException) {
                    //pass
                } catch (Exception e) {
                    // Unlisted exceptions are logged at debug level only. The loop then goes on to
                    // the next thread.
                    structure.getAgent().IAgent_getModuleFeedback().debug("Unexpected error in handling stall check for thread " + entry.getKey() + "", e);
                }
                finally {
                    // Runs on every path, including the continue statements, so no vetoes carry
                    // over into the next thread's entry.
                    vetoedRepositories.clear();
                }
            }

            // stack independant stalls
            IList<StallFeatureBase.PendingTask> giveBackToPool = new List<StallFeatureBase.PendingTask>();
            // The lock on the pending-task collection is held for both the scan and the removal of
            // completed tasks.
            lock (StallFeatureBase.fPendingTasks) {
                foreach (StallFeatureBase.PendingTask task in StallFeatureBase.fPendingTasks) {
                    // Reads the task's IsCompleted property by reflection and casts the result to
                    // bool.
                    bool isTaskComplete = (bool)ReflectionUtil.GetProperty(task.task, new string[] { "IsCompleted" });
                    if (!isTaskComplete) {
                        // Each pending task gets its own fresh set, since a task's stack is
                        // handled independently of the thread stacks above.
                        SetGlue vetoedRepositories = new HashSetGlue();
                        bool isComponentStalled = StallCheckBehaviorCorrect.isComponentStalled(task.invocationData, stallStart, structure);
                        // Only once per task
                        if (isComponentStalled && !task.stalled) {
                            incrementSelfRepositories(vetoedRepositories, task.invocationData, nowInMillis);
                            incrementUpStreamRepositoriesIfSubscribed(vetoedRepositories, task.invocationData,
                              nowInMillis);

                            if (!StallFeatureBase.reportStall(task.invocationData)) {
                                structure.getAgent().IAgent_getModuleFeedback().debug("Top of the stack stalled, but no root component.");
                                structure.getAgent().IAgent_getModuleFeedback().debug("InvocationData: " +
                                    task.invocationData.getComponentName());
                            }

                            // Stall the async stack-independant transaction as well
                            if (task.asyncStallRepos != null) {
                                foreach (String asyncStallRepoName in task.asyncStallRepos.Keys) {
                                    IRepository asyncRepo = null;
                                    task.asyncStallRepos.TryGetValue(asyncStallRepoName, out asyncRepo);
                                    if (asyncRepo != null) {
                                        // The async repositories are increased with stallStart and
                                        // nowInMillis as their last two arguments, unlike the
                                        // stack repositories, which receive a snapshot hash.
                                        asyncRepo.update(BlamePointTracer.getIncreaser(), 0, stallStart,
                                          nowInMillis);
                                    }
                                }
                            }
                            // Set after the first stall, so later ticks skip the increase. It also
                            // signals that a matching decrease is owed once the task completes.
                            task.stalled = true;
                        }
                    }
                    else {
                        // Completed tasks are collected here and removed after the enumeration
                        // finishes. This keeps the collection being enumerated from changing
                        // mid-loop.
                        giveBackToPool.Add(task);

                        // Unstall the async transaction if it stalled
                        if (task.stalled && task.asyncStallRepos != null) {
                            // Only tasks that were counted as stalled are decreased. This keeps
                            // each async repository's increases and decreases paired one to one.
                            foreach (String asyncStallRepoName in task.asyncStallRepos.Keys) {
                                IRepository asyncRepo = null;
                                task.asyncStallRepos.TryGetValue(asyncStallRepoName, out asyncRepo);
                                if (asyncRepo != null) {
                                    asyncRepo.update(
                                      BlamePointTracer.getDecreaser(), 0, stallStart,
                                      nowInMillis);
                                }
                            }
                        }
                    }
                }

                foreach (StallFeatureBase.PendingTask delayedAwayTask in giveBackToPool) {
                    StallFeatureBase.fPendingTasks.Remove(delayedAwayTask);
                }
            }
        }

        /**
         * @param currentInvocationData
         * @param stallStart
         * @param structure
         * @return true If currentInvocationData is stalled.
         */
        private static bool isComponentStalled(IStackElement currentInvocationData, long stallStart,
                MelsabexTransactionStructure structure) {
            // Delegates to StallFeatureBase.isComponentStalled with the cutoff. The structure
            // argument is not consulted.
            return StallFeatureBase.isComponentStalled(currentInvocationData, stallStart);
        }

        /**
         * @param vetoedRepositories
         * @param currentInvocationData
         * @param nowInMillis
         */
        private static void incrementSelfRepositories(SetGlue vetoedRepositories, IStackElement currentInvocationData, long nowInMillis) {
            // Elements marked INotAnOldModeStallSubscriber are skipped completely, including the
            // setStalled call at the end.
            if (!(currentInvocationData is INotAnOldModeStallSubscriber)) {
                // Old-mode elements update their own accumulator. All others go through the stall
                // subscriber on each start cursor.
                if (currentInvocationData is IOldModeStallSubscriber) {
                    IOldModeStallSubscriber nonInstrumentedTransactionElement = (IOldModeStallSubscriber)currentInvocationData;
                    // Passing false asks updateStallRepository for the non-subscription
                    // accumulator, because it calls
                    // getSubscriptionStallAccumulator(!isSubscriber).
                    updateStallRepository(vetoedRepositories, currentInvocationData, nowInMillis,
                            nonInstrumentedTransactionElement, false);
                }
                else {
                    for (int i = 0; i < currentInvocationData.getStartCursorsCount(); i++) {
                        ITransactionElement startSubscriber = currentInvocationData.getStartCursorAt(i);
                        if (startSubscriber != null) {
                            IStallSubscriber stallSubscriber = startSubscriber.getStallSubscriber();
                            // could be a mirror transaction element
                            if (stallSubscriber != null) {
                                updateStallRepository(vetoedRepositories, currentInvocationData, nowInMillis,
                                        stallSubscriber, false);
                            }
                        }
                    }
                }
                // Marks the element stalled even when no repository or accumulator was found to
                // update.
                currentInvocationData.setStalled();
            }
        }

        /**
         * @param parentInvocationData
         * @param nowInMillis
         * @param structure
         * @return parentInvocationData if it or one of its parents is stalled, otherwise null.
         */
        private static IStackElement findStalledParentIfAny(IStackElement parentInvocationData, long nowInMillis,
                long stallStart, MelsabexTransactionStructure structure) {
            // With a kMaxRecursive of 2, the check passes at counts 0, 1 and 2 and throws on the
            // fourth parent step. The execute loop catches that exception without logging it.
            int recursiveKillSwitch = 0;
            IStackElement current = parentInvocationData;
            while (current != null) {
                if (isComponentStalled(current, stallStart, structure)) {
                    // The walk stops at the first stalled ancestor. The starting parent is what
                    // gets returned, not that ancestor.
                    return parentInvocationData;
                }
                // else
                current = current.getParent();
                if (recursiveKillSwitch++ > StackRecursionHelper.kMaxRecursive) {
                    throw new TransactionTransitionException("Exceeded depth of stack, most likely because the " +
                      "stack is corrupted.");
                }
            }
            return null;

        }

        /**
         * @param vetoedRepositories
         * @param currentInvocationData
         * @param nowInMillis
         */
        private static void incrementUpStreamRepositoriesIfSubscribed(SetGlue vetoedRepositories, IStackElement currentInvocationData, long nowInMillis) {

            // crawl up the stack
            IStackElement curr = currentInvocationData.getParent();
            int recursiveKillSwitch = 0;
            while (curr != null) {
                // Ancestors that are already reported are stepped over, but the climb continues
                // above them.
                if (StallFeatureBase.hasAlreadyReported(curr)) {
                    curr = curr.getParent();

                    // The depth check also applies on this skip path, so a cycle made up only of
                    // reported elements still ends.
                    if (recursiveKillSwitch++ > StackRecursionHelper.kMaxRecursive) {
                        throw new TransactionTransitionException("Exceeded depth of stack, most likely because the " +
                          "stack is corrupted.");
                    }
                    continue;
                }
                // don't stall the stacks with these nonstall subscribers
                if (!(curr is INotAnOldModeStallSubscriber)) {
                    // handle the case of the old mode subscribers
                    if (curr is IOldModeStallSubscriber) {
                        // we're ok, go ahead and do the update, veto if necessary
                        IOldModeStallSubscriber ist = (IOldModeStallSubscriber)curr;
                        // Old-mode ancestors are updated whether or not they subscribe downstream.
                        // Passing true selects their subscription accumulator.
                        updateStallRepository(vetoedRepositories, curr, nowInMillis, ist, true);
                    }
                    else if (curr is InvocationData) {
                        // for each cursor, see if it has stall repository. Any component that
                        // has multiple start cursors will be subscribing.
                        for (int i = 0; i < curr.getStartCursorsCount(); i++) {
                            ITransactionElement invoc = curr.getStartCursorAt(i);
                            if (invoc != null) {
                                IStallSubscriber repo = invoc.getStallSubscriber();

                                // A plain InvocationData ancestor is counted only through cursors
                                // whose subscriber opts into downstream stalls. Ancestors that are
                                // neither this type nor old-mode are passed over.
                                if (repo != null && repo.subscribeToDownstreamStalls()) {
                                    updateStallRepository(vetoedRepositories, curr, nowInMillis, repo, true);
                                }
                            }
                        }
                    }
                }

                // for those that don't subscribe to downstream stalls, we just 
                // don't do anything
                curr = curr.getParent();
                if (recursiveKillSwitch++ > StackRecursionHelper.kMaxRecursive) {
                    throw new TransactionTransitionException("Exceeded depth of stack, most likely because the " +
                      "stack is corrupted.");
                }
            }
        }

        /// <summary>
        /// Increments the chosen accumulator at most once per walk. It records the pair with
        /// StallFeatureBase, marks the element stalled, and logs when there is no accumulator.
        /// </summary>
        private static void updateStallRepository(SetGlue vetoedRepositories,
          IStackElement invocationData, long nowInMillis,
          IOldModeStallSubscriber stallSub, bool isSubscriber) {

            // The flag is inverted. Self updates (false) request true, and upstream updates (true)
            // request false.
            IIntegerFluctuatingCounterDataAccumulatorWrapper cdw =
      stallSub.getSubscriptionStallAccumulator(!isSubscriber);
            if (cdw != null) {
                // The set is checked against the wrapper object itself. If the same wrapper is
                // reached from another element in the walk, the increment, the recording and
                // setStalled are all skipped for it.
                if (!vetoedRepositories.contains(cdw)) {
                    cdw.getAccumulator().IIntegerFluctuatingCounterDataAccumulator_increment(cdw.getSnapshot());
                    vetoedRepositories.add(cdw);
                    StallFeatureBase.addReportingInvocationData(invocationData, cdw);
                    invocationData.setStalled();
                }
            }
            else {
                // When there is no accumulator, nothing is counted and the element is not marked
                // stalled. Only this debug line records the case.
                MelsabexTransactionStructure.getInstance().getAgent().IAgent_getModuleFeedback().debug(
                  "startsub " + stallSub.ToString() + " does not have a local stall repository");
            }
        }

        /// <summary>
        /// This overload, used for stall subscribers, works like the accumulator version but with a
        /// repository. A missing repository is skipped without logging.
        /// </summary>
        private static void updateStallRepository(SetGlue vetoedRepositories,
          IStackElement invocationData, long nowInMillis,
          IStallSubscriber stallSub, bool isSubscriber) {
            IRepository repo = stallSub.getLocalStallRepository();
            if (repo != null && !vetoedRepositories.contains(repo)) {
                // The element's hash code goes into the update as the snapshot identifier, paired
                // with the tick time as the timestamp.
                int snapshotHash = invocationData.GetHashCode();
                repo.update(UpdaterFactory.getIncreasingUpdater(), 0, nowInMillis, snapshotHash);
                vetoedRepositories.add(repo);
                // Records which element's stall this repository was counted for, paired with the
                // repository that was updated.
                StallFeatureBase.addReportingInvocationData(invocationData, repo);
                invocationData.setStalled();
            }
        }
    }
}
