/*
 * An ordered repository holds the transaction trace filters, each marked permanent or transient.
 * After every change the whole list is pushed as an array into the
 * TransactionRecordingBlameStackAllocator. That allocator gets this controller as its listener, so
 * finished transactions come back through reportTransaction. There they are counted against the
 * antiflood limit, whose count a heartbeat resets every 15 seconds, and forwarded downstream while
 * under the limit. Permanent sampling and cross-JVM filters are added lazily by
 * initializePermanentFilters. Separate locks guard the filter state, the reporting counters and
 * the change-listener set, and change listeners are called from a copy after those locks are
 * released. Two hot boolean properties hold the tail-filter propagation flag and the session-id
 * capture flag.
 */
using System;
using Assertion = com.melsabex.wilyassert.Assertion;
using FilterController = com.melsabex.introscope.agent.filter.FilterController;
using MetricRecordingAdministrator = com.melsabex.introscope.agent.recording.MetricRecordingAdministrator;
using IAgent = com.melsabex.introscope.agent.IAgent;
using BlameStackSnapshotPolicy = com.melsabex.introscope.stat.blame.BlameStackSnapshotPolicy;
using KTransactionTraceConstants = com.melsabex.introscope.spec.server.transactiontrace.KTransactionTraceConstants;
using ITransactionTraceFilter = com.melsabex.introscope.spec.server.transactiontrace.ITransactionTraceFilter;
using TransactionComponentData = com.melsabex.introscope.spec.server.transactiontrace.TransactionComponentData;
using IndexedProperties = com.melsabex.util.properties.IndexedProperties;
using ConfigurationManager = com.melsabex.util.properties.hot.ConfigurationManager;
using ConfigurationProperty = com.melsabex.util.properties.hot.ConfigurationProperty;
using BooleanConfigurationProperty = com.melsabex.util.properties.hot.BooleanConfigurationProperty;
using IntervalHeartbeat = com.melsabex.util.heartbeat.IntervalHeartbeat;
using ITimestampedRunnable = com.melsabex.util.heartbeat.ITimestampedRunnable;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
using Module = com.melsabex.util.feedback.Module;
using WeakHashSet = com.melsabex.util.adt.WeakHashSet;
using SetGlue = com.melsabex.dotnetglue.java.util.SetGlue;
using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;
using HashSetGlue = com.melsabex.dotnetglue.java.util.HashSetGlue;
using CollectionsGlue = com.melsabex.dotnetglue.java.util.CollectionsGlue;
using ArrayListGlue = com.melsabex.dotnetglue.java.util.ArrayListGlue;
using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;
using BooleanGlue = com.melsabex.dotnetglue.java.lang.BooleanGlue;
using IntegerGlue = com.melsabex.dotnetglue.java.lang.IntegerGlue;
using SystemGlue = com.melsabex.dotnetglue.java.lang.SystemGlue;
namespace com.melsabex.introscope.agent.transactiontrace
{
    /// <summary> Responsible for managing the filters that affect which transactions get detected as TransactionComponents.
    /// </summary>
    public sealed class TransactionTraceController : ITransactionTraceListener
    {
        /// <summary>
        /// An ArrayListGlue keeps every filter in order, and the permanent set marks which of them
        /// are permanent. Its mutating methods stamp lastUpdatedPermanent with the current time in
        /// milliseconds.
        /// </summary>
        internal class FilterRepository : ArrayListGlue
        {
            private void InitBlock(TransactionTraceController enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private TransactionTraceController enclosingInstance;
            private SetGlue permanent;
            /// <summary>
            /// Every add and remove path updates this stamp, including transient ones;
            /// removeTransient updates it only when it actually drops something.
            /// </summary>
            public long lastUpdatedPermanent;

            public TransactionTraceController Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }

            internal FilterRepository(TransactionTraceController enclosingInstance) : base()
            {
                InitBlock(enclosingInstance);
                lastUpdatedPermanent = SystemGlue.currentTimeMillis();
                permanent = new HashSetGlue();
            }

            /// <summary>
            /// remove is declared with new, so the timestamp and permanent-set bookkeeping happen
            /// only when the call goes through a FilterRepository-typed reference.
            /// </summary>
            public new System.Object remove(int index)
            {
                lastUpdatedPermanent = SystemGlue.currentTimeMillis();
                System.Object removed = base.remove(index);
                permanent.remove(removed);
                return removed;
            }

            public new bool remove(System.Object filter)
            {
                lastUpdatedPermanent = SystemGlue.currentTimeMillis();
                bool removed = base.remove(filter);
                permanent.remove(filter);
                return removed;
            }

            /// <summary>
            /// Appends even when the filter is already in the list, so the list can hold duplicates
            /// while the set holds one mark.
            /// </summary>
            public void  addPermanent(ITransactionTraceFilter filter)
            {
                lastUpdatedPermanent = SystemGlue.currentTimeMillis();
                base.add((System.Object)filter);
                permanent.add(filter);
            }

            /// <summary>
            /// If the filter was already marked permanent, that mark is removed, so every
            /// occurrence of it in the list now counts as transient.
            /// </summary>
            public void  addTransient(ITransactionTraceFilter filter)
            {
                lastUpdatedPermanent = SystemGlue.currentTimeMillis();
                base.add((System.Object)filter);
                permanent.remove(filter);
            }

            public SetGlue getPermanentFilters()
            {
                return permanent;
            }

            /// <summary>
            /// Returns the index of the first entry without a permanent mark, or size() when all
            /// are permanent. Permanent filters need not come first: for the list [p1, t1, p2] this
            /// returns 1.
            /// </summary>
            public int getFirstNonPermanentFilterIndex()
            {
                for (int i = 0; i < size(); i++)
                {
                    if (!permanent.contains(getValue(i)))
                    {
                        return i;
                    }
                }

                return size();
            }

            /// <summary>
            /// Removing through the iterator lets entries be dropped during the walk without
            /// skipping any.
            /// </summary>
            public void  removeTransient()
            {
                IteratorGlue it = iterator();
                while (it.hasNext())
                {
                    System.Object next = it.next();
                    if (!(permanent.contains(next)))
                    {
                        lastUpdatedPermanent = SystemGlue.currentTimeMillis();
                        it.remove();
                    }
                }
            }

            /// <summary>
            /// Builds a text from the list, the permanent set and the last-update timestamp.
            /// </summary>
            public System.String toString()
            {
                return SupportClass.CollectionToString(this) + ", permanent: " + SupportClass.CollectionToString(permanent) + ", last updated: " + lastUpdatedPermanent;
            }
        }

        /// <summary>
        /// addEMFilter increments this counter and removeFilter decrements it, both under
        /// fFilterLock; getDynamicFilterPresence checks whether it is above zero.
        /// </summary>
        private volatile int fDynamicFilterCount = 0;
        private TransactionRecordingBlameStackAllocator fAllocator;
        private ITransactionTraceListener fListener;
        private MetricRecordingAdministrator fAdministrator;
        private IntervalHeartbeat fHeartbeat;
        private IModuleFeedbackChannel fFeedback;
        private IStringLocalizer fLocalizer;
        private ITransactionEnvironment fTransactionEnv;
        private FilterRepository fFilterRepository;
        /// <summary>
        /// fReportingLimit comes from loadConfiguration. fReportedTransactions and fLoggedOverLimit
        /// are changed only under fReportingLock.
        /// </summary>
        private int fReportingLimit;
        private int fReportedTransactions;
        private bool fLoggedOverLimit;

        /// <summary>
        /// Stays null until initializePermanentFilters runs with sampling enabled. While it is
        /// null, isTransactionTracingSetInAgent returns false and setTTSamplingProperties does
        /// nothing.
        /// </summary>
        private FirstNPerIntervalSamplingFilter fFirstNPerIntervalSamplingFilter;

        /// <summary>
        /// Registered ITransactionTraceFilterChangeListener objects, accessed under fListenerLock.
        /// </summary>
        private WeakHashSet fFilterChangeListeners;
        private SetGlue fSupportedFilterTypes;
        private object fFilterLock = new object();
        private object fReportingLock = new object();
        private object fListenerLock = new object();
        private IAgent fAgent;
        /// <summary>
        /// Volatile because getLastUpdatedPermanentFilters and getPermanentFilters read it without
        /// taking fFilterLock.
        /// </summary>
        private volatile bool fAreFiltersInitialized;
        private const int kReportingLimitPeriodInSeconds = 15;
        private const int kDefaultReportingLimit = 200;
        /// <summary>
        /// Static, so constructing another controller overwrites it. The constructor assigns it
        /// before creating the two nested properties, whose base constructors read it.
        /// </summary>
        private static Module fModule;

        private TransactionPropagationConfigurationProperty fIsTailFilterPropagateEnabledProperty;
        private volatile bool fIsSessionEnabled;

        public TransactionTraceController(ConfigurationManager configManager, Module module, ITransactionTraceListener listener, IAgent agent, MetricRecordingAdministrator administrator, com.melsabex.introscope.agent.blame.ComponentTracer componentTracer, IntervalHeartbeat heartbeat, IModuleFeedbackChannel feedback, IStringLocalizer localizer)
            : base()
        {
            fAgent = agent;
            // The allocator starts with an empty filter array and gets this controller as its
            // trace listener and componentTracer as its environment.
            fAllocator = new TransactionRecordingBlameStackAllocator(agent, configManager, module, feedback, localizer, this, new ITransactionTraceFilter[0], componentTracer);
            fListener = listener;
            fAdministrator = administrator;
            fHeartbeat = heartbeat;
            fFeedback = feedback;
            fLocalizer = localizer;
            fTransactionEnv = componentTracer;
            // getModuleFeedback and getStringLocalizer are used inside loadReportingLimit, so
            // fFeedback and fLocalizer must be assigned before this call.
            loadConfiguration(fAgent.IAgent_getIndexedProperties());
            fAreFiltersInitialized = false;
            // The period is 15 * 1000 = 15000 ms; each tick calls resetReportedTransactionCount.
            fHeartbeat.addBehavior(new ReportingLimitResetBehavior(this), "Reporting Limit Reset Behavior", true, kReportingLimitPeriodInSeconds * 1000, true);
            fFilterRepository = new FilterRepository(this);
            fReportedTransactions = 0;
            fLoggedOverLimit = false;
            fDynamicFilterCount = 0;

            fSupportedFilterTypes = new HashSetGlue();
            addDefaultFilterTypes();
            fFilterChangeListeners = new WeakHashSet();
            fModule = module;
            // fModule was assigned just above, which this property's base constructor needs.
            fIsTailFilterPropagateEnabledProperty = new TransactionPropagationConfigurationProperty(this, agent);
            fAgent.IAgent_getConfigurationManager().add(fIsTailFilterPropagateEnabledProperty, true);

            SessionIdPropagationConfigurationProperty sessionIdPropagateProp = new SessionIdPropagationConfigurationProperty(this, agent);
            fAgent.IAgent_getConfigurationManager().add(sessionIdPropagateProp, true);
        }

        /// <summary>
        /// Copies each constant filter type into the supported set as an IntegerGlue.
        /// </summary>
        private void addDefaultFilterTypes()
        {
            for (int i = 0; i < KTransactionTraceConstants.kAgentTransactionTraceFilterTypes.Length; i++)
            {
                fSupportedFilterTypes.add(new IntegerGlue(KTransactionTraceConstants.kAgentTransactionTraceFilterTypes[i]));
            }
        }

        public void registerTransactionTraceFilterChangeListener(ITransactionTraceFilterChangeListener listener)
        {
            lock (getListenerLock())
            {
                fFilterChangeListeners.add(listener);
            }
        }

        public bool unregisterTransactionTraceFilterChangeListener(ITransactionTraceFilterChangeListener listener)
        {
            bool removed = false;
            lock (getListenerLock())
            {
                removed = fFilterChangeListeners.remove(listener);
            }

            return removed;
        }

        public int getFirstNonPermanentFilterIndex()
        {
            int firstNonPermanentFilterIndex;
            lock (getFilterLock())
            {
                firstNonPermanentFilterIndex = fFilterRepository.getFirstNonPermanentFilterIndex();
            }

            return firstNonPermanentFilterIndex;
        }

        /// <summary>
        /// An index at or past the end throws IndexOutOfRangeException while the lock is held.
        /// </summary>
        public ITransactionTraceFilter getFilterAt(int index)
        {
            ITransactionTraceFilter filter;
            lock (getFilterLock())
            {
                if (index >= fFilterRepository.size())
                {
                    throw new System.IndexOutOfRangeException();
                }

                filter = (ITransactionTraceFilter)fFilterRepository.getValue(index);
            }

            return filter;
        }

        /// <summary>
        /// Returns 0 until the permanent filters are initialized. After that it returns the
        /// repository stamp, which transient changes also move.
        /// </summary>
        public long getLastUpdatedPermanentFilters()
        {
            long permanentLastUpdate = 0;
            if (fAreFiltersInitialized)
            {
                permanentLastUpdate = fFilterRepository.lastUpdatedPermanent;
            }

            return permanentLastUpdate;
        }

        /// <summary>
        /// Returns a copy, so callers cannot change the repository's permanent set; the copy is
        /// empty before initialization.
        /// </summary>
        public SetGlue getPermanentFilters()
        {
            SetGlue permanentFilters;
            if (fAreFiltersInitialized)
            {
                permanentFilters = new HashSetGlue(fFilterRepository.getPermanentFilters());
            }
            else
            {
                permanentFilters = new HashSetGlue();
            }

            return permanentFilters;
        }

        /// <summary>
        /// Runs at most once because fAreFiltersInitialized is checked and set under fFilterLock.
        /// When the sampling property is true or absent, the filters are added in this order: URL
        /// sampling at index 0, FirstN sampling, then cross-JVM. Otherwise only the cross-JVM
        /// filter is added and fFirstNPerIntervalSamplingFilter stays null.
        /// </summary>
        internal void initializePermanentFilters()
        {
            lock (getFilterLock())
            {
                if (!fAreFiltersInitialized)
                {
                    getModuleFeedback().debug("Initializing Permanent Filters");
                    bool shouldSamplingBeEnabled = fAgent.IAgent_getIndexedProperties().safeGetBooleanProperty("introscope.agent.transactiontracer.sampling.enabled", true, fFeedback, fLocalizer);
                    if (shouldSamplingBeEnabled)
                    {
                        fFilterRepository.addPermanent(new URLSamplingTransactionTraceFilter(fFeedback, fLocalizer, fAgent));
                        fFirstNPerIntervalSamplingFilter = new FirstNPerIntervalSamplingFilter(fHeartbeat, fAgent.IAgent_getIndexedProperties(), fTransactionEnv, getModuleFeedback(), getStringLocalizer());
                        fFilterRepository.addPermanent(fFirstNPerIntervalSamplingFilter);
                        fFeedback.info("Started transaction sampling service");
                    }

                    fFilterRepository.addPermanent(new CrossJVMSympatheticTransactionTraceFilter(fFeedback, fTransactionEnv));

                    fAreFiltersInitialized = true;
                    updateAllocator();
                }
            }
        }

        /// <summary> Wires configuration properties to runtime-settable properties</summary>
        public void setTTSamplingProperties(long samplingInterval, int samplesPerInterval)
        {
            // Repeated calls are harmless because initialization is guarded. If sampling is
            // disabled, the filter is still null afterwards and the method returns at the check
            // below.
            if (!isTransactionTracingSetInAgent())
            {
                initializePermanentFilters();
            }

            if (fFirstNPerIntervalSamplingFilter == null)
            {
                getModuleFeedback().debug("TT Sampling not initialized");
                return;
            }

            // Each argument is checked on its own. For example, (0, 10) warns about the interval
            // and updates only the samples per interval, while (-1, -1) warns twice, updates
            // nothing and does not refresh the allocator.
            if (samplingInterval <= 0)
            {
                getModuleFeedback().warn(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Transaction_Trace_Sampling_Interval_Negative_Value_Message", System.Convert.ToString(samplingInterval)));
            }

            if (samplesPerInterval <= 0)
            {
                getModuleFeedback().warn(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Transaction_Trace_Samples_Per_Interval_Negative_Value_Message", System.Convert.ToString(samplesPerInterval)));
            }

            if (samplingInterval > 0 || samplesPerInterval > 0)
            {
                lock (getFilterLock())
                {
                    if (samplingInterval > 0)
                    {
                        fFirstNPerIntervalSamplingFilter.updateSamplingInteval(samplingInterval);
                        getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Transaction_Trace_Sampling_Interval_Set_Message", System.Convert.ToString(samplingInterval)));
                    }

                    if (samplesPerInterval > 0)
                    {
                        fFirstNPerIntervalSamplingFilter.updateSamplesPerInterval(samplesPerInterval);
                        getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Transaction_Trace_Samples_Per_Interval_Set_Message", System.Convert.ToString(samplesPerInterval)));
                    }

                    updateAllocator(); // Need to reset the filter list
                }
            }
        }

        public bool isTransactionTracingSetInAgent()
        {
            if (fFirstNPerIntervalSamplingFilter == null)
            {
                return false;
            }

            return fFirstNPerIntervalSamplingFilter.isSamplingSetInAgentProperties();
        }

        private IModuleFeedbackChannel getModuleFeedback()
        {
            return fFeedback;
        }

        private IStringLocalizer getStringLocalizer()
        {
            return fLocalizer;
        }

        private System.Object getFilterLock()
        {
            return fFilterLock;
        }

        private System.Object getReportingLock()
        {
            return fReportingLock;
        }

        private System.Object getListenerLock()
        {
            return fListenerLock;
        }

        /// <summary> Resets configurable instance variables based on values in the given Properties object</summary>
        public void loadConfiguration(IndexedProperties properties)
        {
            fReportingLimit = loadReportingLimit(properties);
        }

        /// <summary>
        /// When the property is absent the limit is 200 and nothing is logged. When it is present,
        /// it is parsed with 200 as the fallback and the result is logged together with the
        /// 15-second period.
        /// </summary>
        private int loadReportingLimit(IndexedProperties properties)
        {
            // the default
            int reportingLimit = kDefaultReportingLimit;

            // only load the value if it is explicitly defined, so we
            // can take advantage of Property.commitNewProperties
            if (properties.getProperty("introscope.agent.transactiontracer.antifloodthreshold") != null)
            {
                reportingLimit = properties.safeGetPositiveIntProperty("introscope.agent.transactiontracer.antifloodthreshold", kDefaultReportingLimit, getModuleFeedback(), getStringLocalizer());
                getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Transaction_Trace_Reporting_Limit_Configured", System.Convert.ToString(reportingLimit), System.Convert.ToString(kReportingLimitPeriodInSeconds)));
            }

            return reportingLimit;
        }

        /// <summary>
        /// No lock is taken here; the type is added to the set that
        /// getSupportedTransactionTraceFilterTypes exposes read-only.
        /// </summary>
        public void registerTransactionTraceFilterType(int type)
        {
            fSupportedFilterTypes.add(new IntegerGlue(type));
        }

        public SetGlue getSupportedTransactionTraceFilterTypes()
        {
            return CollectionsGlue.unmodifiableSet(fSupportedFilterTypes);
        }

        public int getFilterCount()
        {
            int filterCount;
            lock (getFilterLock())
            {
                filterCount = fFilterRepository.size();
            }

            return filterCount;
        }

        /// <summary>
        /// Copies the list into a new array under the lock; a null repository gives an empty array.
        /// </summary>
        public ITransactionTraceFilter[] getCurrentlyActiveTransactionTraceFilters()
        {
            ITransactionTraceFilter[] filters = null;
            int count = 0;
            lock (getFilterLock())
            {
                if (fFilterRepository != null)
                {
                    count = fFilterRepository.size();
                }

                filters = new ITransactionTraceFilter[count];
                for (int i = 0; i < count; i++)
                {
                    filters[i] = (ITransactionTraceFilter)fFilterRepository.getValue(i);
                }

                return filters;
            }
        }

        /// <summary>
        /// Adds the filter as permanent. Unlike addEMFilter, it does not initialize the permanent
        /// filters, change the dynamic count, register the filter with FilterController or notify
        /// change listeners.
        /// </summary>
        public void addFilter(ITransactionTraceFilter filter)
        {
            if (getModuleFeedback().isDebugEnabled())
            {
                getModuleFeedback().debug("addFilter: " + filter);
            }

            lock (getFilterLock())
            {
                fFilterRepository.addPermanent(filter);
                updateAllocator();
            }
        }

        public void addEMFilter(ITransactionTraceFilter filter)
        {
            if (getModuleFeedback().isDebugEnabled())
            {
                getModuleFeedback().debug("addEMFilter: " + filter);
            }

            // Initializing first puts the sampling and cross-JVM filters ahead of this transient
            // one in the list.
            if (!isTransactionTracingSetInAgent())
            {
                initializePermanentFilters();
            }

            lock (getFilterLock())
            {
                fFilterRepository.addTransient(filter);
                updateAllocator();
                FilterController.addFilter(filter);
                fDynamicFilterCount++;
            }

            // notifyListeners
            SetGlue copy = null;
            // Listeners are copied under fListenerLock and then called with neither lock held, so
            // a callback can register or unregister listeners.
            lock (getListenerLock())
            {
                if (fFilterChangeListeners.size() > 0)
                {
                    copy = new HashSetGlue(fFilterChangeListeners.keySet());
                }
            }

            if (copy != null)
            {
                IteratorGlue setIterator = copy.iterator();
                while (setIterator.hasNext())
                {
                    ITransactionTraceFilterChangeListener l = (ITransactionTraceFilterChangeListener)setIterator.next();
                    l.sessionFilterAdd(filter);
                }
            }
        }

        /// <summary>
        /// Removes the filter from the repository and from FilterController, pushes the new list
        /// and decrements the dynamic count, then tells listeners through sessionFilterRemove.
        /// </summary>
        public void removeFilter(ITransactionTraceFilter filter)
        {
            if (getModuleFeedback().isDebugEnabled())
            {
                getModuleFeedback().debug("removeFilter: " + filter);
            }

            lock (getFilterLock())
            {
                fFilterRepository.remove(filter);
                updateAllocator();
                FilterController.removeFilter(filter);
                fDynamicFilterCount--;
            }

            // notifyListeners
            SetGlue copy = null;
            lock (getListenerLock())
            {
                if (fFilterChangeListeners.size() > 0)
                {
                    copy = new HashSetGlue(fFilterChangeListeners.keySet());
                }
            }

            if (copy != null)
            {
                IteratorGlue setIterator = copy.iterator();
                while (setIterator.hasNext())
                {
                    ITransactionTraceFilterChangeListener l = (ITransactionTraceFilterChangeListener)setIterator.next();
                    l.sessionFilterRemove(filter);
                }
            }
        }

        /// <summary> Indicates if there are any dynamic (not persisted) transaction trace filters in play.
        /// 
        /// </summary>
        /// <returns> true if there are dynamic filters in place, false otherwise.
        /// </returns>
        public bool getDynamicFilterPresence()
        {
            bool dynamicFilterPresent = false;
            lock (getFilterLock())
            {
                if (fDynamicFilterCount > 0)
                {
                    dynamicFilterPresent = true;
                }
            }

            return dynamicFilterPresent;
        }

        /// <summary> Stops transaction tracing</summary>
        public void stopRecording()
        {
            getModuleFeedback().debug("stopRecording");

            lock (getFilterLock())
            {
                // Transient filters leave the repository, but the allocator gets an empty array,
                // so even the remaining permanent filters are not applied until restartRecording
                // pushes the repository again.
                fFilterRepository.removeTransient();
                // Clear out the filter list.
                fAllocator.setFilters(new ITransactionTraceFilter[0]);
            }

            // notifyListeners
            SetGlue copy = null;
            lock (getListenerLock())
            {
                if (fFilterChangeListeners.size() > 0)
                {
                    copy = new HashSetGlue(fFilterChangeListeners.keySet());
                }
            }

            if (copy != null)
            {
                IteratorGlue setIterator = copy.iterator();
                while (setIterator.hasNext())
                {
                    ITransactionTraceFilterChangeListener l = (ITransactionTraceFilterChangeListener)setIterator.next();
                    // Listeners receive a reset rather than one removal per filter.
                    l.sessionFilterReset();
                }
            }
        }

        public void restartRecording()
        {
            getModuleFeedback().debug("restartRecording");

            lock (getFilterLock())
            {
                // Initializes the permanent filters if needed, then re-pushes the current
                // filters to the allocator.
                initializePermanentFilters();
                updateAllocator();
            }
        }

        /// <summary>
        /// Every caller holds fFilterLock. A new array sized to the repository is filled by toArray
        /// and passed to setFilters, which also fires the allocator's change listener.
        /// </summary>
        private void updateAllocator()
        {
            if (getModuleFeedback().isDebugEnabled())
            {
                getModuleFeedback().debug("Update Allocator with Filter Repository: " + fFilterRepository);
            }

            ITransactionTraceFilter[] filters = new ITransactionTraceFilter[fFilterRepository.size()];
            FilterRepository repository = fFilterRepository;
            System.Object[] target;
            target = filters;
            filters = (ITransactionTraceFilter[])repository.toArray(target);
            fAllocator.setFilters(filters);
        }

        // ---------------------------------
        // implement ITransactionTraceListener
        // ---------------------------------

        public void ITransactionTraceListener_reportTransaction(TransactionComponentData root)
        {
            // only report if we're not turned off
            if (!fAdministrator.getGlobalShutOff())
            {
                // Within one 15-second window, with the default limit of 200, the first 200
                // transactions are forwarded. The 201st and later are dropped, and only the first
                // drop sets logError.
                bool reportTransaction = false;
                bool logError = false;
                lock (getReportingLock())
                {
                    if (fReportedTransactions < fReportingLimit)
                    {
                        ++fReportedTransactions;
                        reportTransaction = true;
                    }
                    else
                    {
                        if (!fLoggedOverLimit)
                        {
                            logError = true;
                            fLoggedOverLimit = true;
                        }
                        reportTransaction = false;

                        // the transaction that's being dumped is a sampling transaction
                        // remove it from the cache
                        System.String typeStr = root.getParameterValue("Trace Type");
                        // This applies only to a dropped transaction whose Trace Type parameter is
                        // Sampled, and only when the first filter in the list is a
                        // URLSamplingTransactionTraceFilter. That filter's entry for the
                        // transaction's Normalized URL is then cleared.
                        if ("Sampled".Equals(typeStr) && fFilterRepository.size() > 0 && fFilterRepository.getValue(0) is URLSamplingTransactionTraceFilter)
                        {
                            URLSamplingTransactionTraceFilter urlFilter = (URLSamplingTransactionTraceFilter)fFilterRepository.getValue(0);
                            System.String normalizedURL = root.getParameterValue("Normalized URL");
                            urlFilter.clearSingleEntry(normalizedURL);
                        }
                    }
                }

                // Report the transaction outside the reporting lock to avoid a contention point.
                if (reportTransaction)
                {
                    fListener.ITransactionTraceListener_reportTransaction(root);
                }

                if (logError)
                {
                    // The message is logged once per window, outside the reporting lock, and
                    // quotes the limit and the period.
                    getModuleFeedback().info(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Transaction_Trace_Reporting_Limit_Reached", System.Convert.ToString(fReportingLimit), System.Convert.ToString(kReportingLimitPeriodInSeconds)));
                }
            }
        }

        // -------------
        // heartbeats
        // -------------

        private sealed class ReportingLimitResetBehavior : ITimestampedRunnable
        {
            private void InitBlock(TransactionTraceController enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            private TransactionTraceController enclosingInstance;

            public ReportingLimitResetBehavior(TransactionTraceController enclosingInstance)
            {
                InitBlock(enclosingInstance);
            }

            /// <summary>
            /// Called by the heartbeat every 15 seconds; the timestamp argument is not used.
            /// </summary>
            public void ITimestampedRunnable_execute(long nowInMillis)
            {
                Enclosing_Instance.resetReportedTransactionCount();
            }

            public TransactionTraceController Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
        }

        /// <summary>
        /// Clearing both fields together lets the next window forward up to the limit again and log
        /// its own over-limit message.
        /// </summary>
        private void resetReportedTransactionCount()
        {
            lock (getReportingLock())
            {
                fReportedTransactions = 0;
                fLoggedOverLimit = false;
            }
        }

        public TransactionRecordingBlameStackAllocator getBlameStackAllocator()
        {
            return fAllocator;
        }

        /// <summary>
        /// The default passed to the base is true, but isEnabled returns value_Renamed, which holds
        /// false until set_Renamed is first called.
        /// </summary>
        private sealed class TransactionPropagationConfigurationProperty : BooleanConfigurationProperty
        {
            private TransactionTraceController enclosingInstance;
            internal bool value_Renamed;

            private void InitBlock(TransactionTraceController enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public TransactionTraceController Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }

            internal TransactionPropagationConfigurationProperty(TransactionTraceController enclosingInstance, IAgent agent)
                : base("introscope.agent.transactiontracer.tailfilterPropagate.enable", new BooleanGlue(true), agent.IAgent_getModuleFeedback(), TransactionTraceController.fModule, agent.IAgent_getStringLocalizer())
            {
                InitBlock(enclosingInstance);
            }

            public bool isEnabled()
            {
                return value_Renamed;
            }

            public override void set_Renamed(System.Object newValue)
            {
                value_Renamed = ((BooleanGlue)newValue).booleanValue();
            }
        }

        private sealed class SessionIdPropagationConfigurationProperty : BooleanConfigurationProperty
        {
            private TransactionTraceController enclosingInstance;

            private void InitBlock(TransactionTraceController enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public TransactionTraceController Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }

            internal SessionIdPropagationConfigurationProperty(TransactionTraceController enclosingInstance, IAgent agent)
                : base("introscope.agent.transactiontracer.parameter.capture.sessionid", BooleanGlue.kTrue, "Hot_Property_Configuration_Property", true, false, agent.IAgent_getModuleFeedback(), TransactionTraceController.fModule, agent.IAgent_getStringLocalizer())
            {
                InitBlock(enclosingInstance);
            }

            public override void set_Renamed(System.Object newValue)
            {
                // Writes the controller's volatile field, which isSessionIdPropagationEnabled
                // reads.
                Enclosing_Instance.fIsSessionEnabled = ((BooleanGlue)newValue).booleanValue();
            }
        }

        public bool isTailFilterPropagationEnabled()
        {
            return fIsTailFilterPropagateEnabledProperty.isEnabled();
        }

        public bool isSessionIdPropagationEnabled()
        {
            return fIsSessionEnabled;
        }
    }
}
