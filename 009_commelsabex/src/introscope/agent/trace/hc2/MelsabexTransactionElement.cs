/*
 * Models one node of a traced transaction tree for blame reporting. It holds the repositories that
 * receive its timer, per-interval, error, stall and concurrent-invocation metrics. The constructor
 * picks one of two concurrent-invocation modes, based on whether agent metrics are given. In one
 * mode a growable set is mirrored into a volatile array; in the other a single counter is kept
 * beside the shared static set. notifyPublished registers this element as a referrer of each
 * repository through MelsabexTransactionStructure, and notifyRemoved unregisters it along the same
 * branches. The element acts as its own error and stall subscriber.
 */
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.dotnetglue.java.util;
using System;

namespace com.melsabex.introscope.agent.trace.hc2 {


    public class MelsabexTransactionElement : com.melsabex.introscope.agent.trace.cas.BlameTransactionElement, com.melsabex.introscope.agent.trace.cas.IErrorSubscriber, com.melsabex.introscope.agent.trace.cas.IStallSubscriber, com.melsabex.introscope.agent.trace.cas.IStringRepresentable {

        internal com.melsabex.introscope.agent.trace.cas.IRepository fTimerDataStructure;
        internal com.melsabex.introscope.agent.trace.cas.IRepository fPerIntervalDataStructure;
        internal com.melsabex.introscope.agent.trace.cas.ICounterRepository fConcurrentInvocationDataStructure;
        /// <summary>
        /// Distinct concurrent-invocation repositories when agent metrics were given; otherwise
        /// this is kStaticRepository, which addConcurrentInvocation checks by reference before
        /// adding anything.
        /// </summary>
        internal com.melsabex.dotnetglue.java.util.CopyOnWriteArraySet fConcurrentInvocationSet;
        /// <summary>
        /// Array snapshot of fConcurrentInvocationSet, replaced whole rather than changed in place,
        /// so a reader of the volatile reference always gets a complete array; empty when agent
        /// metrics are absent.
        /// </summary>
        internal volatile com.melsabex.introscope.agent.trace.cas.ICounterRepository[] fConcurrentInvocation;
        internal volatile int invocationSetSize;
        internal com.melsabex.introscope.agent.trace.cas.IRepository fErrorsDataStructure;
        public com.melsabex.introscope.agent.trace.cas.IRepository fStallsDataStructure;
        public ProbeInformation fInfo;
        /// <summary>
        /// Fixed at construction and returned by subscribeToDownstreamErrors; the stall flag below
        /// works the same way for subscribeToDownstreamStalls.
        /// </summary>
        internal bool isSubscribedForDownstreamErrors;
        internal bool isSubscribedForDownstreamStalls;
        private volatile bool hasCalledBackendMetrics;
        /// <summary>
        /// Defaults to long.MaxValue through InitBlock, which sets every bit except the sign bit;
        /// only the constructor taking filterEnablerBit replaces it.
        /// </summary>
        private long fFilterEnablerBit;
        /// <summary>
        /// Shared by every element built without agent metrics; since addConcurrentInvocation skips
        /// that case, elements do not add to it through that method.
        /// </summary>
        internal static readonly com.melsabex.dotnetglue.java.util.CopyOnWriteArraySet kStaticRepository = new com.melsabex.dotnetglue.java.util.CopyOnWriteArraySet();
        private void InitBlock() {

            fFilterEnablerBit = long.MaxValue;

        }

        /// <summary>
        /// The key argument is not stored. The casts to ICounterRepository throw
        /// InvalidCastException if the repository does not implement it; a null passes.
        /// </summary>
        public MelsabexTransactionElement(object key, string componentName, int blameStatus, bool isStartTrace, com.melsabex.introscope.agent.trace.cas.ITransactionElement parent, com.melsabex.introscope.agent.trace.cas.IBlameTransactionElement previous, com.melsabex.introscope.agent.trace.cas.IBlameTransactionElement start, com.melsabex.dotnetglue.java.util.MapGlue agentMetrics, com.melsabex.introscope.agent.trace.cas.IRepository fTimerDataStructure, com.melsabex.introscope.agent.trace.cas.IRepository fPerIntervalDataStructure, com.melsabex.introscope.agent.trace.cas.IRepository fConcurrentInvocationDataStructure, com.melsabex.introscope.agent.trace.cas.IRepository fErrorsDataStructure, com.melsabex.introscope.agent.trace.cas.IRepository fStallsDataStructure, ProbeInformation info, bool isSubscribedForDownstreamErrors, bool isSubscribedForDownstreamStalls) : base(componentName, isStartTrace, blameStatus, parent, previous, start, agentMetrics) {
            // Runs first so the default filter bit is in place before the chaining constructor
            // with filterEnablerBit overwrites it.
            InitBlock();


            this.fTimerDataStructure = fTimerDataStructure;
            this.fPerIntervalDataStructure = fPerIntervalDataStructure;
            if (agentMetrics != null) {
                // With agent metrics, the given repository becomes the first entry of both the
                // array and the set.
                this.fConcurrentInvocation = new com.melsabex.introscope.agent.trace.cas.ICounterRepository[1];
                this.fConcurrentInvocation[0] = (com.melsabex.introscope.agent.trace.cas.ICounterRepository)fConcurrentInvocationDataStructure;
                this.fConcurrentInvocationSet = new CopyOnWriteArraySet();
                this.fConcurrentInvocationSet.add(fConcurrentInvocationDataStructure);
                // Null here marks set/array mode; notifyPublished and notifyRemoved branch on it.
                this.fConcurrentInvocationDataStructure = null;
            } else {
                // Without agent metrics the array stays empty and the repository is kept as the
                // single counter.
                this.fConcurrentInvocation = new com.melsabex.introscope.agent.trace.cas.ICounterRepository[0];
                this.fConcurrentInvocationSet = kStaticRepository;
                this.fConcurrentInvocationDataStructure = (com.melsabex.introscope.agent.trace.cas.ICounterRepository)fConcurrentInvocationDataStructure;
            }
            this.fErrorsDataStructure = fErrorsDataStructure;
            this.fStallsDataStructure = fStallsDataStructure;
            this.isSubscribedForDownstreamErrors = isSubscribedForDownstreamErrors;
            this.isSubscribedForDownstreamStalls = isSubscribedForDownstreamStalls;
            this.fInfo = info;
        }

        public MelsabexTransactionElement(object key, string componentName, int blameStatus, bool isStartTrace, com.melsabex.introscope.agent.trace.cas.ITransactionElement parent, com.melsabex.introscope.agent.trace.cas.IBlameTransactionElement previous, com.melsabex.introscope.agent.trace.cas.IBlameTransactionElement start, com.melsabex.dotnetglue.java.util.MapGlue agentMetrics, com.melsabex.introscope.agent.trace.cas.IRepository fTimerDataStructure, com.melsabex.introscope.agent.trace.cas.IRepository fPerIntervalDataStructure, com.melsabex.introscope.agent.trace.cas.IRepository fConcurrentInvocationDataStructure, com.melsabex.introscope.agent.trace.cas.IRepository fErrorsDataStructure, com.melsabex.introscope.agent.trace.cas.IRepository fStallsDataStructure, ProbeInformation info, bool isSubscribedForDownstreamErrors, bool isSubscribedForDownstreamStalls, long filterEnablerBit) 
            : this(key, componentName, blameStatus, isStartTrace, parent, previous, start, agentMetrics, fTimerDataStructure, fPerIntervalDataStructure, fConcurrentInvocationDataStructure, fErrorsDataStructure, fStallsDataStructure, info, isSubscribedForDownstreamErrors, isSubscribedForDownstreamStalls) {
            this.fFilterEnablerBit = filterEnablerBit;
        }

        /// <summary>
        /// The node, owner, map, level and boundary type strings are accepted but unused; both
        /// downstream subscriptions are turned off.
        /// </summary>
        public MelsabexTransactionElement(object key, string componentName, int blameStatus, bool isStartTrace, com.melsabex.introscope.agent.trace.cas.ITransactionElement parent, com.melsabex.introscope.agent.trace.cas.IBlameTransactionElement previous, com.melsabex.introscope.agent.trace.cas.IBlameTransactionElement start, com.melsabex.dotnetglue.java.util.MapGlue agentMetrics, com.melsabex.introscope.agent.trace.cas.IRepository fTimerDataStructure, com.melsabex.introscope.agent.trace.cas.IRepository fPerIntervalDataStructure, com.melsabex.introscope.agent.trace.cas.IRepository fConcurrentInvocationDataStructure, com.melsabex.introscope.agent.trace.cas.IRepository fErrorsDataStructure, com.melsabex.introscope.agent.trace.cas.IRepository fStallsDataStructure, ProbeInformation info, string nodeType, string ownerType, string appMapName, string btcMapName, string nodeLevel, string boundaryType) : this(key, componentName, blameStatus, isStartTrace, parent, previous, start, agentMetrics, fTimerDataStructure, fPerIntervalDataStructure, fConcurrentInvocationDataStructure, fErrorsDataStructure, fStallsDataStructure, info, false, false) {
        }

        public override String ToString() {
            // Prefixes the parent's text to this element's; with no parent the null-conditional
            // yields null, which concatenates as an empty string.
            return getParent()?.ToString() + getStringRepresentation();
        }

        public virtual string getStringRepresentation() {
            // For a start-trace backend named Db this gives "(WTE-S)Db;[B]". Child count and map
            // flag are appended only in the non-backend branch, so a frontend end element Web with
            // two children and fUseMap set gives "(WTE-E)Web;[F][2]+".
            return "(WTE" + (isStartTrace() ? "-S)" : "-E)") + fComponentName + ";" + (isBackend() ? "[B]" : (isFrontend() ? "[F]" : isFragment() ? "[FG]" : "[N]") + "[" + countChildren() + "]" + (this.fUseMap ? "+" : "-"));
        }

        public virtual string getBlameName() {
            return fComponentName;
        }

        public virtual void addConcurrentInvocation(IRepository concurrentSds) {
            // Does nothing for elements built without agent metrics.
            if (fConcurrentInvocationSet != kStaticRepository) {
                // The referrer is registered only when the repository is new to the set, so adding
                // a duplicate creates no second reference.
                if (fConcurrentInvocationSet.add(concurrentSds)) {
                    MelsabexTransactionStructure.addTransactionElementReferrer(concurrentSds, this);
                }
                int sZ;
                ICounterRepository[] alocal;
                // Copies the set into a new array and repeats if the size changed meanwhile. For
                // example, if the size is 2 when the copy starts and another thread adds a third
                // entry, the pass fills 2 slots, sees size 3 and copies again. The j bound stops
                // an overrun when the set grows mid-iteration. Slots left unfilled stay null, and
                // the notify loops skip them.
                do {
                    sZ = fConcurrentInvocationSet.size();
                    alocal = new ICounterRepository[sZ];
                    int j = 0;
                    melsabex.dotnetglue.java.util.IteratorGlue it2 = fConcurrentInvocationSet.iterator();
                    while (it2.hasNext()) {
                        if (j < alocal.Length) {
                            alocal[j] = (ICounterRepository)it2.next();
                            j++;
                        } else {
                            break;
                        }
                    }
                } while (sZ != fConcurrentInvocationSet.size());
                // One assignment to the volatile field publishes the finished array.
                fConcurrentInvocation = alocal;
            }
        }


        public override string getComponentName() {
            return fComponentName;
        }

        public virtual IRepository getPerIntervalRepository() {
            return fPerIntervalDataStructure;
        }

        public virtual IRepository getTimerRepository() {
            return fTimerDataStructure;
        }

        public virtual IRepository getErrorsRepository() {
            return fErrorsDataStructure;
        }

        public virtual IRepository getStallsRepository() {
            return fStallsDataStructure;
        }

        public virtual CopyOnWriteArraySet getConcurrentInvocationsRepository() {
            return fConcurrentInvocationSet;
        }

        public virtual ICounterRepository[] getConcurrentInvocationsRepositoryAsArray() {
            return fConcurrentInvocation;
        }

        public virtual int getPosition() {
            return 0;
        }

        public virtual bool subscribeToDownstreamStalls() {
            return isSubscribedForDownstreamStalls;
        }

        public virtual IRepository getLocalStallRepository() {
            return fStallsDataStructure;
        }

        public virtual bool subscribeToDownstreamErrors() {
            return isSubscribedForDownstreamErrors;
        }

        public virtual IRepository getLocalErrorRepository() {
            return fErrorsDataStructure;
        }

        public virtual ICounterRepository getConcurrentInvocations() {
            return fConcurrentInvocationDataStructure;
        }

        public override IErrorSubscriber getErrorSubscriber() {
            return this;
        }

        public override IStallSubscriber getStallSubscriber() {
            return this;
        }

        public override long getFilterEnablerBit() {
            return fFilterEnablerBit;
        }

        /// <summary>
        /// The timer, per-interval, stall and error repositories are registered only when
        /// getMetrics() returns null. Concurrent-invocation repositories are registered in either
        /// case: the single counter if present, otherwise each non-null array entry.
        /// </summary>
        public override void notifyPublished() {
            if (getMetrics() == null) {
                if (fTimerDataStructure != null) {
                    MelsabexTransactionStructure.addTransactionElementReferrer(fTimerDataStructure, this);
                }
                if (fPerIntervalDataStructure != null) {
                    MelsabexTransactionStructure.addTransactionElementReferrer(fPerIntervalDataStructure, this);
                }
                if (fStallsDataStructure != null) {
                    MelsabexTransactionStructure.addTransactionElementReferrer(fStallsDataStructure, this);
                }
                if (fErrorsDataStructure != null) {
                    MelsabexTransactionStructure.addTransactionElementReferrer(fErrorsDataStructure, this);
                }
            }
            if (fConcurrentInvocationDataStructure != null) {
                MelsabexTransactionStructure.addTransactionElementReferrer(fConcurrentInvocationDataStructure, this);
            } else {
                for (int pos = 0; pos < fConcurrentInvocation.Length; pos++) {
                    if (fConcurrentInvocation[pos] != null) {
                        MelsabexTransactionStructure.addTransactionElementReferrer(fConcurrentInvocation[pos], this);
                    }
                }
            }
        }

        /// <summary>
        /// Follows the same branches as notifyPublished but removes referrers, and calls invalidate
        /// before any removal.
        /// </summary>
        public override void notifyRemoved() {
            invalidate();
            if (getMetrics() == null) {
                if (fTimerDataStructure != null) {
                    MelsabexTransactionStructure.removeTransactionElementReferrer(fTimerDataStructure, this);
                }
                if (fPerIntervalDataStructure != null) {
                    MelsabexTransactionStructure.removeTransactionElementReferrer(fPerIntervalDataStructure, this);
                }
                if (fStallsDataStructure != null) {
                    MelsabexTransactionStructure.removeTransactionElementReferrer(fStallsDataStructure, this);
                }
                if (fErrorsDataStructure != null) {
                    MelsabexTransactionStructure.removeTransactionElementReferrer(fErrorsDataStructure, this);
                }
            }
            if (fConcurrentInvocationDataStructure != null) {
                MelsabexTransactionStructure.removeTransactionElementReferrer(fConcurrentInvocationDataStructure, this);
            } else {
                for (int pos = 0; pos < fConcurrentInvocation.Length; pos++) {
                    if (fConcurrentInvocation[pos] != null) {
                        MelsabexTransactionStructure.removeTransactionElementReferrer(fConcurrentInvocation[pos], this);
                    }
                }
            }
        }

        /// <summary>
        /// Throws InvalidCastException if the start blame point is another element type; a null
        /// start point returns null.
        /// </summary>
        public virtual MelsabexTransactionElement getMelsabexStartTraceBlamePoint() {
            return (MelsabexTransactionElement)getStartTraceBlamePoint();
        }

        /// <summary>
        /// Writes only this element's own flag, while isHasCalledBackendMetrics may read the start
        /// element's flag instead.
        /// </summary>
        public virtual void setHasCalledBackendMetrics(bool hasCalledBackendMetrics) {
            this.hasCalledBackendMetrics = hasCalledBackendMetrics;
        }

        /// <summary>
        /// Reads the flag from the start blame point, so every element under one start point
        /// reports that element's value; with no start point, this element's own flag is used.
        /// </summary>
        public virtual bool isHasCalledBackendMetrics() {
            ITransactionElement start = getStartTraceBlamePoint();
            // Throws an InvalidCastException if the start blame point is not a
            // MelsabexTransactionElement.
            return start == null ? this.hasCalledBackendMetrics : ((MelsabexTransactionElement)start).hasCalledBackendMetrics;
        }
    }
}
