namespace com.melsabex.introscope.agent.filter {




using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.transactiontrace;
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.spec.server.transactiontrace;
using CopyOnWriteArraySet = com.melsabex.dotnetglue.java.util.CopyOnWriteArraySet;
using CollectionGlue = com.melsabex.dotnetglue.java.util.CollectionGlue;
using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
using SetGlue = com.melsabex.dotnetglue.java.util.SetGlue;
using ListGlue = com.melsabex.dotnetglue.java.util.ListGlue;
using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
using MapEntryGlue = com.melsabex.dotnetglue.java.util.MapEntryGlue;
using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
using ArrayListGlue = com.melsabex.dotnetglue.java.util.ArrayListGlue;
using IntegerGlue = com.melsabex.dotnetglue.java.lang.IntegerGlue;
using BooleanGlue = com.melsabex.dotnetglue.java.lang.BooleanGlue;
using LongGlue = com.melsabex.dotnetglue.java.lang.LongGlue;
using ConcurrentHashMap = com.melsabex.EDU.oswego.cs.dl.util.concurrent.ConcurrentHashMap;
using SimpleEntry = com.melsabex.util.adt.SimpleEntry;
using Module = com.melsabex.util.feedback.Module;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;
using ConfigurationManager = com.melsabex.util.properties.hot.ConfigurationManager;
using BooleanConfigurationProperty = com.melsabex.util.properties.hot.BooleanConfigurationProperty;
using PositiveIntegerConfigurationProperty = com.melsabex.util.properties.hot.PositiveIntegerConfigurationProperty;
using KIntroscopeConfigConstants = com.melsabex.introscope.install.KIntroscopeConfigConstants;



/// <summary>
/// A class to hold the transaction trace filters specified by the user and the code to
/// apply each different kind.  The methods you care about here are those used to modify
/// filters and those used to pessimistically -or- optimistically evaluate whether
/// we should collect a transaction trace for a given transaction.
/// </summary>
public class FilterController
{
    /// <summary>
    /// Clamp on the number of component instances to trace per single transaction.
    /// NOTE: To support hot changes that apply to any transaction, we need this to
    /// be a static member variable that gets adjusted, _not_ a local var in a given
    /// transaction's TransactionCollectStatus object.
    /// </summary>
    private static volatile int fComponentCountClamp;
    /// <summary>
    /// Upper bound on the components a head filter may inspect per transaction; set only by the hot
    /// property defined with a default of 30, and changing it re-arms the one-time clamp event log.
    /// </summary>
    private static volatile int fHeadFilterClamp;
    /// <summary>
    /// Hot flag, default true; when off, a transaction still waiting on a tail filter is not
    /// propagated across processes unless it is already marked for tracing.
    /// </summary>
    private static volatile bool fTailFilterPropagate;

    /// <summary>
    /// Optimization for a tail-filter condition check: keep track of whether we have ever
    /// accessed the permanent filter controller for an update; this lets us avoid unnecessary
    /// transaction delays for both apps w/ and w/o permanent filter sets.
    /// </summary>
    private static long lastFetchedPermanentFilters;

    /// <summary>
    /// Keys are always fail-fast filters (plain filters are wrapped on insert) and values are
    /// LongGlue encodings from FilterEncodeHelper; removal relies on the wrapper matching the
    /// wrapped filter as a key.
    /// </summary>
    private static readonly ConcurrentHashMap
        fFilters = new ConcurrentHashMap();

    /// <summary>
    /// Map of filters to associated masks. This separation allows the TransactionCollectStatus
    /// to store just a filter array. This map would need to be recreated in the event of
    /// a second transaction starting on the same thread and updating the filter list;
    /// if this transaction retrieved the filter information in the middle of validating
    /// another transaction, it would NOT be thread-safe for the map object to be directly
    /// accessible.  In the same scenario, the information in the array might change, but
    /// we know that the filter objects will not be modified in the middle of an executing
    /// transaction.
    /// </summary>
    private static readonly CopyOnWriteArraySet
        fFilterArray = new CopyOnWriteArraySet();

    /// <summary>
    /// Optimization flag - we get called alot - this is quicker than fetching the size of the
    /// filters array each time. This gets updated every time the filters get updated.
    /// 
    /// Note that this is safe because we are not attempting to make AN EXACT per-txn transaction
    /// start/end accounting mechanism for monitoring apps using dynamic filters; we need the truth to be
    /// along the order of seconds, not exact per-txn accounting.
    /// </summary>
    private static volatile bool sDynamicFilterPresence = false;

    /// <summary>
    /// Optimization flag; if we have a tail filter present, we need to do the check on each
    /// head filter-passed occurrence.
    /// </summary>
    private static volatile bool sTailFilterPresence = false;

    /// <summary>
    /// Optimization flag to determine when we should stamp error information;
    /// can be (and is) a singleton across all threads
    /// </summary>
    private static volatile bool sErrorFilterPresence = false; //separate out fattest client case where no error filter present
    /// <summary>
    /// Replaced as a whole new map rather than edited in place, so readers holding the old
    /// reference keep a consistent snapshot; volatile makes the swap visible to other threads.
    /// </summary>
    private static volatile HashMapGlue
        sPermanentFilters = new HashMapGlue();
    /// <summary>
    /// Unreferenced in the code shown.
    /// </summary>
    private static readonly HashMapGlue emptyMap = new HashMapGlue(0);

    /// <summary>
    /// Update the filter transaction collection status object, overriding the values the object
    /// calculated at construction through the methods it supports.  Also assign the
    /// transaction collection status instance to the stack element.
    /// </summary>
    /// <param name="data"> </param>
    /// <returns> status </returns>
    public static TransactionCollectStatus updateTransactionCollectStatus(IStackElement data, bool stopTracingFlag, bool stopCheckingFlag, int headComponentCount)
    {
        // A fresh status per call, so a status already attached to another stack element is not
        // shared.
        TransactionCollectStatus status = new TransactionCollectStatus();
        SharedCrossProcessData scpData = null;

        // A WrappedInvocationData that is also an InvocationData takes the inner invocation's
        // cache, because the second check runs after the first and overwrites it.
        if (data is InvocationData)
        {
            scpData = ((InvocationData)data).getSharedCrossProcessData();
        }
        if (data is WrappedInvocationData)
        {
            scpData = ((WrappedInvocationData)data).getInvocationData().getSharedCrossProcessData();
        }
        // Falls back to the process-wide correlation cache, so status.cache is non-null whenever
        // that cache is.
        if (scpData == null)
        {
            scpData = CrossProcessCorrelationAdmin.getCrossProcessCorrelationCache();
        }
        status.cache = scpData;
        resetTransactionCollectStatusValues(status, stopTracingFlag, stopCheckingFlag, headComponentCount);
        // Attach only after all fields are reset, so a reader of the stack element never sees a
        // half-initialised status.
        data.setTransactionCollectStatus(status);

        return status;
    }

    /// <summary>
    /// Puts a reused status back to a fresh-transaction state; every per-transaction counter and
    /// flag is cleared here, so any new field must be reset here as well.
    /// </summary>
    public static void resetTransactionCollectStatusValues(TransactionCollectStatus tcs, bool stopTracingFlag, bool stopCheckingFlag, int headComponentCount)
    {
        tcs.stopCheckingFlag = stopCheckingFlag;
        tcs.startedTrackingOnStartTransaction = false;
        tcs.stopTracingFlag = stopTracingFlag;
        tcs.doTraceFlag = false;
        tcs.headComponentCount = headComponentCount;
        tcs.fComponentCountInTT = 0;
        tcs.fComponentClampAlreadyHitForTT = false;
        tcs.fTriggerHeadFilterPass = false;
    }


    /// <summary>
    /// Update the filters we maintain for a specific transaction trace; do hot copy of the filters.
    /// This must be does this on the transaction instrumentaion level (not the individual
    /// component level) because otherwise a hot update of the filters would
    /// mess us up a bunch.  We're trying to make the filters able to be saved
    /// on the TransactionCollectStatus object for the transaction trace to
    /// consult after its collection is done.
    /// <para>
    /// Also, do per-instance updates of the headFilterPassed and triggeredCollection values.
    /// We shouldn't need to do this, i.e. we could save the filters on a per-thread basis,
    /// except that we do one-time instantiation of a TransactionInstrumentation
    /// (subclass)'s TransactionCollectStatus at class instantiation time. (This is a 
    /// constraint of the migration path from the 2.x agent to the 3.x agent baseline
    /// release).  Something to cover in refactoring for 3.1.
    /// </para>
    /// </summary>
    public static void prepareFiltersForTransaction(TransactionCollectStatus status, IAgent agent)
    {
        //Reset flags (this also happens in reset() but the CollectStatus might be being used as a backup in this case).
        status.stopCheckingFlag = false;
        // Both flags must be false before filters run; otherwise a status reused from an earlier
        // transaction would keep that transaction's verdict.
        status.stopTracingFlag = false;
        status.doTraceFlag = false;

        // Must run before the pending filters are copied, so that newly fetched permanent filters
        // are part of this transaction's set.
        updatePermanentFilters(agent);

        // assign the filter status array - reference the same objects
        status.addPendingFilters(fFilterArray);
        // Stateful filters get their per-transaction state only after the pending array exists;
        // calling this first would find nothing to initialise.
        initializePendingFilterStatus(status);
    }

    public static void triggerTxnTraceCollectionAtHeadFilterTime()
    {
        // Acts on the current thread's transaction cache, not on a passed-in status.
        VirtualStack.getTransactionCache().setfTriggerHeadFilterPass(true);
    }

    public static void resetTxnTraceCollectionAtHeadFilterTime()
    {
        VirtualStack.getTransactionCache().setfTriggerHeadFilterPass(false);
    }

    public static bool shouldTraceTransactionInstances()
    {
        return shouldTraceTransaction(VirtualStack.getTransactionCollectStatus());
    }

    public static bool shouldTraceTransactionInstances(IStackElement data)
    {
        return shouldTraceTransaction(data.getTransactionCollectionStatus());
    }

    public static bool shouldTraceTransactionInstances(ITransactionCache cache)
    {
        return shouldTraceTransaction(cache.getTransactionCollectionStatus());
    }

    /// <summary>
    /// A null status falls back to the current thread's status; with no status at all the answer is
    /// true, so tracing is allowed by default.
    /// </summary>
    private static bool shouldTraceTransaction(TransactionCollectStatus tcs)
    {
        if (tcs == null)
        {
            tcs = VirtualStack.getTransactionCollectStatus();
        }
        // Only an explicit stop flag blocks tracing; a missing status does not.
        return tcs == null || !tcs.stopTracingFlag;
    }

    /// <summary>
    /// Are the transactions marked for collection by any filter
    /// matching the data using pessimistic approach.
    /// </summary>
    /// <returns> true if current transaction matches the required markers </returns>
    public static bool canCurrentTransactionBeMarkedForCollection(ITransactionCache cache)
    {
        return canTransactionBeMarkedForCollection(cache.getTransactionCollectionStatus());
    }

    /// <summary>
    /// Are the transactions marked for collection by any filter
    /// matching the data using pessimistic approach.
    /// </summary>
    /// <returns> true if current transaction matches the required markers </returns>
    public static bool canCurrentTransactionBeMarkedForCollection(IStackElement data)
    {
        return canTransactionBeMarkedForCollection(data.getTransactionCollectionStatus());
    }

    /// <summary>
    /// Are the transactions marked for collection by any filter
    /// matching the data using pessimistic approach.
    /// </summary>
    /// <returns> true if current transaction matches the required markers </returns>
    public static bool isCurrentTransactionMarkedForCollection()
    {
        return canTransactionBeMarkedForCollection(VirtualStack.getTransactionCollectStatus());
    }

    /// <summary>
    /// Unlike shouldTraceTransaction, a missing status yields false: nothing is marked for
    /// collection unless a filter set the flag.
    /// </summary>
    private static bool canTransactionBeMarkedForCollection(TransactionCollectStatus tcs)
    {
        if (tcs == null)
        {
            tcs = VirtualStack.getTransactionCollectStatus();
        }
        return tcs != null && tcs.getDoTraceFlag();
    }



    /// <summary>
    /// Add an existing filter to the transaction trace filter list.
    /// </summary>
    /// <param name="filter"> filter to add </param>
    public static void addFilter(ITransactionTraceFilter filter)
    {

        //Categorize it and add it to our maps.
        categorizeAndAddFilter(fFilters, filter);

        //We don't expose an iterator to callers, so this iterator should be safe from gets during hot copyout operations.
        IteratorGlue setIter = fFilters.entrySet().iterator();
        // The whole map is re-added, not just the new entry; the set ignores entries equal to ones
        // already present, so earlier filters are not duplicated.
        while (setIter.hasNext())
        {
            MapEntryGlue entry = (MapEntryGlue)setIter.next();
            // A copy of each pair is stored so later map updates cannot change entries that
            // transactions already took.
            fFilterArray.add(new SimpleEntry(entry.getKey(), entry.getValue()));
        }
        // Both presence flags are derived from fFilters and must be recomputed after every change,
        // or the fast paths would skip filters or check stale ones.
        updateTailFilterPresenceStatus();
        updateErrorFilterPresenceStatus();
    }

    /// <summary>
    /// Remove a filter from the transaction trace filter list.
    /// </summary>
    public static void removeFilter(ITransactionTraceFilter filter)
    {
        // The map key has the same form used when adding (fail-fast filters as is, others
        // wrapped), so the lookup finds the entry whichever kind was passed in.
        if (filter is IFailFastTransactionTraceFilter)
        {
            fFilters.remove(filter);
        }
        else
        {
            //Wrap filter even for remove operations so that it removes all kinds of filters, i.e. failfast and non-failfast
            fFilters.remove(new AFailFastTransactionTraceFilter(filter));
        }
        // be safe here, remove the objects not the map entries
        fFilterArray.retainAll(fFilters.entrySet());

        // partially recreate the fFilterArray to pick up any
        // permanent filters that will now take precedence
        fFilterArray.addAll(sPermanentFilters.entrySet());


        // Called after fFilterArray is rebuilt, so the flags and the array reflect the same filter
        // set.
        updateTailFilterPresenceStatus();
        updateErrorFilterPresenceStatus();
    }

    public static bool shouldCurrentTraceBePropagated()
    {
        return shouldTraceBePropagated(VirtualStack.getTransactionCollectStatus());
    }

    public static bool shouldCurrentTraceBePropagated(IStackElement data)
    {
        return shouldTraceBePropagated(data.getTransactionCollectionStatus());
    }

    public static bool shouldCurrentTraceBePropagated(ITransactionCache cache)
    {
        return shouldTraceBePropagated(cache.getTransactionCollectionStatus());
    }

    private static bool shouldTraceBePropagated(TransactionCollectStatus tcs)
    {
        if (tcs == null)
        {
            tcs = VirtualStack.getTransactionCollectStatus();
        }
        // Propagate when already marked, or when a tail filter might still mark it later, provided
        // tracing isn't stopped and propagation is enabled.
        return tcs != null && (tcs.getDoTraceFlag() || (!tcs.getStopTracingFlag() && fTailFilterPropagate && FilterController.getTailFilterPresence()));
    }

    /// <summary>
    /// Sets sDynamicFilterPresence when the map has any entry, and sTailFilterPresence when any key
    /// is not a head filter. The loop returns at the first tail filter, so dynamic presence is
    /// already true by then. An empty map clears both flags.
    /// </summary>
    private static void updateTailFilterPresenceStatus()
    {
        sDynamicFilterPresence = false;
        SetGlue filterSet = fFilters.entrySet();
        IteratorGlue setIter = filterSet.iterator();
        while (setIter.hasNext())
        {
            sDynamicFilterPresence = true;
            MapEntryGlue entry = (MapEntryGlue)setIter.next();
            object filter = entry.getKey();
            if (!((ITransactionTraceFilter)filter).isHeadFilter())
            {
                sTailFilterPresence = true;
                // Stops at the first match; dynamic presence was already set earlier in this
                // iteration.
                return;
            }
        }
        sTailFilterPresence = false;
    }

    /// <summary>
    /// Filter type 4 is the one errorFilterExecute evaluates; the flag lets it skip iterating the
    /// map when no such filter exists.
    /// </summary>
    private static void updateErrorFilterPresenceStatus()
    {
        SetGlue filterSet = fFilters.entrySet();
        IteratorGlue setIter = filterSet.iterator();
        while (setIter.hasNext())
        {
            MapEntryGlue entry = (MapEntryGlue)setIter.next();
            object filter = entry.getKey();
            int filterType = ((ITransactionTraceFilter)filter).ITransactionTraceFilter_getFilterType();
            if (filterType == 4)
            {
                sErrorFilterPresence = true;
                return;
            }
        }
        sErrorFilterPresence = false;
    }

    public static bool getDynamicFilterPresence()
    {
        return sDynamicFilterPresence;
    }

    public static bool getTailFilterPresence()
    {
        return sTailFilterPresence;
    }

    public static bool getPermanentFilterMayBePresent(IAgent agent)
    {
        long lastFetchedUpdatedFilters = agent.IAgent_getTransactionTraceController().getLastUpdatedPermanentFilters();
        // True while permanent filters are held, or while newer ones exist on the controller but
        // have not been fetched yet.
        return sPermanentFilters.size() > 0 || lastFetchedPermanentFilters < lastFetchedUpdatedFilters;
    }

    public static bool getErrorFilterPresence()
    {
        return sErrorFilterPresence;
    }

    /// <summary>
    /// Non-fail-fast filters are wrapped so every key can be cast to
    /// IFailFastTransactionTraceFilter; the encoding is computed from the unwrapped filter.
    /// </summary>
    private static void categorizeAndAddFilter(MapGlue filterMap, ITransactionTraceFilter filter)
    {
        long filterEncoding = FilterEncodeHelper.getFilterEncoding(filter);
        if (filter is IFailFastTransactionTraceFilter)
        {
            filterMap.put(filter, new LongGlue(filterEncoding));
        }
        else
        {
            //Wrap filter for compatibility
            filterMap.put(new AFailFastTransactionTraceFilter(filter), new LongGlue(filterEncoding));
        }
    }
    /// <summary>
    /// Determine whether or not the first n transactions per interval will be whacked.
    /// </summary>
    /// <param name="filterEnablerKey"> </param>
    /// <returns> true if sampling filter criteria passed </returns>

    public static bool samplingExecute(long filterEnablerKey, IAgent agent)
    {
        // Sampling happens only when the servlet bit is set in the transaction's enabler key;
        // checking the key first avoids spending a sample on transactions it cannot apply to.
        bool gotSample = FilterMaskEnablerUtil.checkIfFilterBitEnabledInField(FilterEncodeHelper.sServletFilterEnablerBit, filterEnablerKey) &&
                         FirstNPerIntervalSampler.shouldSample();
        return gotSample;
    }

    public static bool alwaysCheckSampling()
    {
        return FirstNPerIntervalSampler.shouldSample();
    }

    public static bool errorFilterExecute(TransactionComponentData root)
    {

        bool checksOut = false;
        // The flag lets the common case with no error filters return without iterating the map.
        if (sErrorFilterPresence)
        {
            SetGlue filterSet = fFilters.entrySet();
            IteratorGlue setIter = filterSet.iterator();
            while (setIter.hasNext())
            {
                MapEntryGlue entry = (MapEntryGlue)setIter.next();
                object filter = entry.getKey();
                int filterType = ((ITransactionTraceFilter)filter).ITransactionTraceFilter_getFilterType();
                if (filterType == 4)
                {
                    if (((ITransactionTraceFilter)filter).ITransactionTraceFilter_passesFilter(root))
                    {
                        return true;
                    }
                }
            }
        }
        return checksOut;
    }

    /// <summary>
    /// Execute filters that can collect at the start of the transaction;
    /// these are the lowest-overhead filters for the dynamic filters and
    /// sampling filter.
    /// </summary>
    /// <param name="filterEnablerKey"> </param>
    /// <returns> true if head filter criteria passed </returns>
    public static bool optimisticFilterExecute(long filterEnablerKey, TransactionCollectStatus tcs, IStackElement data, IAgent agent)
    {
        // Indexes in the pending array line up with the status array, so filterStatus[i] belongs
        // to filters[i].
        MapEntryGlue[] filters = tcs.getPendingFilters();
        object[] filterStatus = tcs.getPendingFilterStatus();
        //We want only properly marked AND nodes to continue to tail check
        //level here; otherwise we whack nodes that should still be checked.
        //Essentially we do collective AND node checking until a head filter
        //passes.  After that we can whack the AND nodes we don't need to check
        //validateComponent again on.

        //Append a check at the beginning to drop if no pending filters; AND node checking can fail
        //due to this
        if (!tcs.anyPendingHeadFilters())
        {
            return false;
        }

        // Parameters are fetched once here and shared by every filter checked in the loop.
        MapGlue parameters = tcs.getParameters(data);
        VirtualStack.addParameterCallbacks(parameters, data);

        for (int i = 0; i < filters.Length; i++)
        {
            MapEntryGlue filterPair = filters[i];
            // Entries removed for this transaction are null and skipped.
            if (filterPair != null)
            {
                IFailFastTransactionTraceFilter filter = (IFailFastTransactionTraceFilter)filterPair.getKey();
                object obj = filterPair.getValue();
                long filterMask = ((LongGlue)obj).longValue();
                // Non-head filters are composites or tail filters. AND nodes go on to the tail
                // check only if their head part passes. OR nodes pass outright, or fall back to
                // the tail check. Any other filter is always deferred to the tail check.
                if (!filter.isHeadFilter())
                {
                    if (filter is AndTransactionTraceFilter)
                    {
                        // A filter whose mask does not match the enabler key is left pending, so a
                        // later component with matching bits can still evaluate it.
                        if (FilterMaskEnablerUtil.checkIfFilterBitEnabledInField(filterMask, filterEnablerKey))
                        {
                            BooleanGlue pass = shouldCollectHead(filter, parameters, filterStatus[i]);
                            //Instead of breaking out of the loop here, just
                            //remove the pending head filter instead of setting it to null.
                            //This avoids a bug with required head filter checks
                            if (pass != null)
                            {
                                if (pass.booleanValue())
                                {
                                    tcs.addFilterForTailCheck(filter);
                                    tcs.removePendingHeadFilter(i);
                                }
                                else
                                {
                                    tcs.removePendingHeadFilter(i);
                                }
                            }
                        }
                    }
                    else if (filter is OrTransactionTraceFilter)
                    {
                        if (FilterMaskEnablerUtil.checkIfFilterBitEnabledInField(filterMask, filterEnablerKey))
                        {
                            BooleanGlue pass = shouldCollectHead(filter, parameters, filterStatus[i]);
                            if (pass != null)
                            {
                                if (pass.booleanValue())
                                {
                                    return true;
                                }
                                else
                                {
                                    tcs.addFilterForTailCheck(filter);
                                    tcs.removePendingHeadFilter(i);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A plain tail filter cannot decide at the head, so it goes straight to
                        // the tail check.
                        tcs.addFilterForTailCheck(filter);
                        tcs.removePendingHeadFilter(i);
                    }
                }
                else
                {
                    if (FilterMaskEnablerUtil.checkIfFilterBitEnabledInField(filterMask, filterEnablerKey))
                    {
                        BooleanGlue pass = shouldCollectHead(filter, parameters, filterStatus[i]);
                        if (pass != null)
                        {
                            if (pass.booleanValue())
                            {
                                // The first head filter that passes decides; filters later in the
                                // array are not evaluated.
                                return true;
                            }
                            else
                            {
                                tcs.removePendingHeadFilter(i);
                            }
                        }
                    }
                }
            }
        }

        return false;

    }

    /// <summary>
    /// Rebuilds the permanent set only when the controller's update stamp is newer than the last
    /// one fetched. This keeps the common path to a single long comparison. The static stamp is
    /// read and written without locking.
    /// </summary>
    private static bool updatePermanentFilters(IAgent agent)
    {
        long lastFetchedUpdatedFilters = agent.IAgent_getTransactionTraceController().getLastUpdatedPermanentFilters();
        if (lastFetchedPermanentFilters < lastFetchedUpdatedFilters)
        {
            // The stamp is advanced before the rebuild. A second thread arriving mid-rebuild sees
            // no update pending and uses the old sPermanentFilters until the swap.
            lastFetchedPermanentFilters = lastFetchedUpdatedFilters;
            CollectionGlue transactionTraceFilters = agent.IAgent_getTransactionTraceController().getPermanentFilters();
            ListGlue ttFilters = new ArrayListGlue();

            IteratorGlue filterIterator = transactionTraceFilters.iterator();
            while (filterIterator.hasNext())
            {
                object filter = filterIterator.next();
                // Sampling filters are excluded here; sampling is driven separately through
                // FirstNPerIntervalSampler.
                if (!(filter is FirstNPerIntervalSamplingFilter) && !(filter is URLSamplingTransactionTraceFilter))
                {
                    ttFilters.add(filter);
                }
            }

            HashMapGlue tempPermFilters = new HashMapGlue();

            for (int i = 0; i < ttFilters.size(); i++)
            {
                categorizeAndAddFilter(tempPermFilters, (ITransactionTraceFilter)ttFilters.getValue(i));
            }
            // Publish the finished map in one assignment, so readers never see it half-filled.
            sPermanentFilters = tempPermFilters;

            // rebuild the fFilterArray to pick up any
            // permanent filters that will now take precedence
            fFilterArray.retainAll(fFilters.entrySet());
            fFilterArray.addAll(sPermanentFilters.entrySet());

        }
        return sPermanentFilters.size() > 0;
    }


    private static void initializePendingFilterStatus(TransactionCollectStatus tcs)
    {
        MapEntryGlue[] filters = tcs.getPendingFilters();
        if (filters == null)
        {
            return;
        }
        object[] filterState = tcs.getPendingFilterStatus();
        // Both bounds are checked because the status array may be shorter than the filter array.
        for (int j = 0; j < filters.Length && j < filterState.Length; j++)
        {
            MapEntryGlue filterPair = filters[j];

            //Account for the fact that not all pending filters may require stateful filter info.
            //This is a possibility given that there is no guarantee on ordering of the ConcurrentHashMap keys
            //when the map is iterated on.
            if (filterPair != null)
            {
                object filter = filters[j].getKey();
                if (filter is IStatefulTransactionTraceFilter)
                {
                    // Stateful filters may return a new state object, so the slot is replaced
                    // rather than changed in place.
                    filterState[j] = ((IStatefulTransactionTraceFilter)filter).initializeFilterState(filterState[j]);
                }
            }
        }
    }

    /// <summary>
    /// Dispatches stateful filters to the overload that takes their per-transaction state; a null
    /// result means undecided.
    /// </summary>
    private static BooleanGlue shouldCollectHead(IFailFastTransactionTraceFilter filter, MapGlue parameters, object status)
    {
        if (filter is IStatefulTransactionTraceFilter)
        {
            return ((IStatefulTransactionTraceFilter)filter).shouldCollectHead(parameters, status);
        }
        return filter.shouldCollectHead(parameters);
    }

    private static bool shouldCollectFinal(IFailFastTransactionTraceFilter filter, object status)
    {
        if (filter is IStatefulTransactionTraceFilter)
        {
            return ((IStatefulTransactionTraceFilter)filter).shouldCollectFinal(status);
        }
        return filter.shouldCollectFinal();
    }



    public static bool finalFiltersExecute(TransactionCollectStatus tcs)
    {
        MapEntryGlue[] filters = tcs.getPendingFilters();
        object[] filterStatus = tcs.getPendingFilterStatus();

        // The early return happens only when no head filters are pending, even though this method
        // also looks at non-head entries.
        if (!tcs.anyPendingHeadFilters())
        {
            return false;
        }

        for (int j = 0; j < filters.Length; j++)
        {
            MapEntryGlue filterPair = filters[j];
            if (filterPair != null)
            {
                IFailFastTransactionTraceFilter filter = (IFailFastTransactionTraceFilter)filterPair.getKey();
                if (!filter.isHeadFilter())
                {
                    //I'm not sure we'll ever receive such an object, but we're going to
                    //let it through seeing as we'll need to evaluate it from the root node.
                    if (filter is AndTransactionTraceFilter)
                    {
                        bool pass = shouldCollectFinal(filter, filterStatus[j]);
                        if (pass)
                        {
                            // Uses the IfMissing form because the head pass may already have
                            // queued this filter.
                            tcs.addFilterForTailCheckIfMissing(filter);
                        }
                    }
                    else if (filter is OrTransactionTraceFilter)
                    {
                        bool pass = shouldCollectFinal(filter, filterStatus[j]);
                        if (pass)
                        {
                            return true;
                        }
                        else
                        {
                            tcs.addFilterForTailCheckIfMissing(filter);
                        }

                    }
                }
                else
                {
                    bool pass = shouldCollectFinal(filter, filterStatus[j]);
                    if (pass)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Execute a filter object based on cached parameters and a specified
    /// validation algorithm off of the transaction trace filter itself;
    /// Use parameters from the top of the stack for the current transaction.
    /// </summary>
    /// <param name="rootTcdData"> the stackelement at the root of this transaction </param>
    /// <param name="tcs"> the status structure w/ its cached data </param>
    public static bool pessimisticLegacyFiltersExecute(TransactionComponentData rootTcdData, TransactionCollectStatus tcs)
    {

        //We have to check for both cases here because when we get here, we may have only copied out a few tail filters
        //or the full filter set.
        if (!tcs.anyPendingTailFilters())
        {
            return false;
        }

        // Tail filters are tried in order; the first that passes decides.
        ITransactionTraceFilter[] filterArray = tcs.getFiltersForTailCheck();
        if (filterArray == null || filterArray.Length == 0)
        {
            return false;
        }

        bool shouldTriggerTrace = false;
        for (int i = 0; i < filterArray.Length; i++)
        {
            ITransactionTraceFilter currentFilter = filterArray[i];
            if (currentFilter != null)
            {
                if (currentFilter is AFilterListTransactionTraceFilter)
                {
                    // List filters are evaluated through their tail-specific check against the
                    // root component.
                    shouldTriggerTrace = ((AFilterListTransactionTraceFilter)currentFilter).passesTailFilter(rootTcdData);
                }
                else
                {
                    shouldTriggerTrace = currentFilter.ITransactionTraceFilter_passesFilter(rootTcdData);
                }
                if (shouldTriggerTrace)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public static bool pessimisticFiltersExecute(TransactionCollectStatus tcs)
    {
        //We have to check for both cases here because when we get here, we may have only copied out a few tail filters
        //or the full filter set.
        if (!tcs.anyPendingTailFilters())
        {
            return false;
        }

        ITransactionTraceFilter[] filterArray = tcs.getFiltersForTailCheck();
        if (filterArray == null || filterArray.Length == 0)
        {
            return false;
        }

        bool shouldTriggerTrace = false;
        for (int i = 0; i < filterArray.Length; i++)
        {
            // Only filters actually evaluated here are removed when they fail. Filters with a
            // custom legacy tail check stay pending for the legacy pass.
            bool compare = false;
            ITransactionTraceFilter currentFilter = filterArray[i];
            if (currentFilter != null)
            {
                if (currentFilter is AFilterListTransactionTraceFilter)
                {
                    if (!((AFilterListTransactionTraceFilter)currentFilter).hasCustomLegacyTailFilter())
                    {
                        compare = true;
                        shouldTriggerTrace = ((ITailParameterTransactionTraceFilter)currentFilter).ITailParameterTransactionTraceFilter_passesFilter(tcs.getFilterParameters());
                    }
                }
                else if (currentFilter is AFailFastTransactionTraceFilter)
                {
                    if (!((AFailFastTransactionTraceFilter)currentFilter).hasCustomLegacyTailFilter())
                    {
                        compare = true;
                        shouldTriggerTrace = ((AFailFastTransactionTraceFilter)currentFilter).ITailParameterTransactionTraceFilter_passesFilter(tcs.getFilterParameters());
                    }
                }
                if (shouldTriggerTrace)
                {
                    return true;
                }
                else if (compare)
                {
                    // The failed filter is dropped so later passes over this transaction skip it.
                    tcs.removePendingTailFilter(i);
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Execute a filter object based on cached parameters and a specified
    /// validation algorithm off of the transaction trace filter itself;
    /// Uses the old algorithm of validation by retrieving the parameters from the same method.
    /// </summary>
    /// <param name="rootTcdData"> the stackelement at the root of this transaction </param>
    public static bool pessimisticLegacyFiltersExecute(TransactionComponentData rootTcdData)
    {


        //In the case that there are no dynamic filters, we can avoid the expense
        //of iterating the ConcurrentHashmap here.
        if (sDynamicFilterPresence)
        {
            SetGlue filterSet = fFilters.entrySet();
            IteratorGlue setIter = filterSet.iterator();
            while (setIter.hasNext())
            {
                MapEntryGlue entry = (MapEntryGlue)setIter.next();
                ITransactionTraceFilter currentFilter = (ITransactionTraceFilter)entry.getKey();
                bool shouldTriggerTrace = currentFilter.ITransactionTraceFilter_passesFilter(rootTcdData);
                if (shouldTriggerTrace)
                {
                    return true;
                }
            }
        }

        return false;
    }

    public static int getComponentCountLimit()
    {
        return FilterController.fComponentCountClamp;
    }

    public static int getHeadFilterComponentLimit()
    {
        return FilterController.fHeadFilterClamp;
    }


    /// <summary>
    /// Called by the agent on startup to install configuration properties on the
    /// configuration manager that may get adjusted over the course of an agent's
    /// life cycle. 
    /// </summary>
    public static void init(IAgent agent)
    {
        ConfigurationManager configManager = agent.IAgent_getConfigurationManager();
        if (configManager != null)
        {
            defineConfigurationProperties(configManager, agent.IAgent_getModule(), agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
        }
        else
        {
            agent.IAgent_getModuleFeedback().warn("Filter Controller properties could not be initialized because the configuration manager was not found");
        }
    }


    private static void defineConfigurationProperties(ConfigurationManager configManager, Module module, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
    {

        // Default of 5000 components per traced transaction; the positive-integer property is
        // expected to refuse zero and negatives.
        configManager.add(new AnonymousClassPositiveIntegerConfigurationProperty("introscope.agent.transactiontrace.componentCountClamp", new IntegerGlue(KIntroscopeConfigConstants.kTransactionTraceComponentCountDefaultLimit), "TT_Component_Count_Limit", feedback, module, localizer));

        configManager.add(new AnonymousClassPositiveIntegerConfigurationProperty1("introscope.agent.transactiontrace.headFilterClamp", new IntegerGlue(KIntroscopeConfigConstants.kTransactionTraceHeadFilterDefaultLimit), "TT_Head_Filter_Limit", feedback, module, localizer));


        // The setters below write straight into the static volatile fields, so changes take effect
        // on the next read without a restart.
        configManager.add(new AnonymousClassBooleanConfigurationProperty("introscope.agent.transactiontracer.tailfilterPropagate.enable", new BooleanGlue(true), feedback, module, localizer));
    }

    private class AnonymousClassPositiveIntegerConfigurationProperty : PositiveIntegerConfigurationProperty
    {
        internal AnonymousClassPositiveIntegerConfigurationProperty(string Param1, IntegerGlue Param2, string Param3, IModuleFeedbackChannel Param4, Module Param5, IStringLocalizer Param6)
            : base(Param1, Param2, Param3, Param4, Param5, Param6)
        {
        }
        public override void set_Renamed(object value_Renamed)
        {
            FilterController.fComponentCountClamp = ((IntegerGlue)value_Renamed).intValue();
        }
    }
    private class AnonymousClassPositiveIntegerConfigurationProperty1 : PositiveIntegerConfigurationProperty
    {
        internal AnonymousClassPositiveIntegerConfigurationProperty1(string Param1, IntegerGlue Param2, string Param3, IModuleFeedbackChannel Param4, Module Param5, IStringLocalizer Param6)
            : base(Param1, Param2, Param3, Param4, Param5, Param6)
        {
        }
        public override void set_Renamed(object value_Renamed)
        {
            FilterController.fHeadFilterClamp = ((IntegerGlue)value_Renamed).intValue();
            com.melsabex.introscope.agent.trace.hc2.MelsabexTransactionStructure.fHeadFilterClampEventLogged = false;
        }
    }
    private class AnonymousClassBooleanConfigurationProperty : BooleanConfigurationProperty
    {
        internal AnonymousClassBooleanConfigurationProperty(string Param1, BooleanGlue Param2, IModuleFeedbackChannel Param3, Module Param4, IStringLocalizer Param5)
            : base(Param1, Param2, Param3, Param4, Param5)
        {
        }
        public override void set_Renamed(object value_Renamed)
        {
            FilterController.fTailFilterPropagate = ((BooleanGlue)value_Renamed).booleanValue();
        }
    }
}
}
