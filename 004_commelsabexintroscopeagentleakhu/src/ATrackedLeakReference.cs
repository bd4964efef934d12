using System;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reference;
using com.melsabex.util.classfile;
using com.melsabex.util.feedback;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.leakhunter {
    /// <summary>
    /// An abstraction on the tracking of an individual object.
    /// <para/>
    /// See the mutator methods (which are all assumed to be synchronized by some external mechanism) for the states of this
    /// object.
    /// <para/>
    /// If you are interested in implementing <see cref="ITrackedLeakReference"/>, this is the place to
    /// start.
    /// </summary>
    public abstract class ATrackedLeakReference : ITrackedLeakReference {
        /// <summary>
        /// A little extra volume to the assigned fields data structure, removing the need to immediately expand if a single
        /// field is set
        /// </summary>
        private const int kInitialAssignedFieldAllocationSize = 3;

        /// <summary>
        /// The separator to be used in persistent identifiers
        /// </summary>
        private const string kPersistentIdentifierSeparator = "-";

        /// <summary>
        /// Constant used to represent an unknown allocation method
        /// </summary>
        private const string kUnknownName = "<unknown>";

        /// <summary>
        /// Indicates the separator string to use between the class and method when registering class and method pairs
        /// </summary>
        public const string kClassAndMethodSeparator = ".";

        /// <summary>
        /// Useful on systems where only one leak hunter makes sense 
        /// </summary>
        private static LeakHunterController sController;

        /// <summary>
        /// The reference to the object we're tracking. This needs to be optimized for frequent access
        /// </summary>
        private WeakReferenceGlue fTrackedObjectReference;

        /// <summary>
        /// The leak detector on which we'll base our opinions
        /// </summary>
        private IPotentialLeakDetector fLeakDetector;

        /// <summary>
        /// The list of field names to which this instance has been assigned.
        /// </summary>
        private string[] fAssignedFields;

        /// <summary>
        /// The remainder of the information maintained by this object is unneeded unless
        /// the instance is identified as a potential leak, which should be the exception
        /// and not the norm. As such, we'll init these and fPotentialLeakID in a lazy fashion. 
        /// </summary>
        private string fAllocationClassName;

        private string fAllocationMethodName;
        private string fAllocationMethodDescriptor;
        private long fAllocationTimestamp;
        private AllocationStackTrace fAllocationStackTrace;

        /// <summary>
        /// Lazily created field.
        /// </summary>
        private PotentialLeakAddendum fPotentialLeakAddendum;

        /// <summary>
        /// Creates the new instance.
        /// </summary>
        protected internal ATrackedLeakReference() {
            // Construction runs this assertion before anything else, so any field setup below
            // depends on the assertion returning.
            Assertion.wilyAssert(true);
            fTrackedObjectReference = null;
            // The detector is built through an overridable call made from the constructor, so a
            // subclass override runs before the subclass's own constructor body.
            fLeakDetector = createLeakDetector();
            fAssignedFields = null;
            fAllocationClassName = null;
            fAllocationMethodName = null;
            fAllocationMethodDescriptor = null;
            // -1 marks the allocation time as not yet noticed; a real time comes only from
            // noticeObjectCreation.
            fAllocationTimestamp = -1;
            fAllocationStackTrace = null;
            fPotentialLeakAddendum = null;
        }

        /// <summary>
        /// This is static and shared by every tracked reference, so whichever controller was set
        /// last wins for all instances.
        /// </summary>
        public static void setController(LeakHunterController controller) {
            sController = controller;
        }

        private static LeakHunterController getController() {
            return sController;
        }

        /// <summary>
        /// Returns the channel to which we post public information.
        /// </summary>
        /// <returns> Never returns null. </returns>
        public IModuleFeedbackChannel getModuleFeedback() {
            return getLeakHunterSettings().getModuleFeedback();
        }

        public com.melsabex.util.text.IStringLocalizer getStringLocalizer() {
            return getLeakHunterSettings().getStringLocalizer();
        }

        public void ITrackedLeakReference_setReference(WeakReferenceGlue reference) {
            fTrackedObjectReference = reference;
        }

        public WeakReferenceGlue ITrackedLeakReference_getReference() {
            return fTrackedObjectReference;
        }

        public void ITrackedLeakReference_noticeObjectCreation(string allocationClass, string allocationMethod, string allocationDescriptor) {
            lock (this) {
                fAllocationClassName = allocationClass;
                fAllocationMethodName = allocationMethod;
                fAllocationMethodDescriptor = allocationDescriptor;
                // The allocation data is written under the instance lock so a concurrent leak
                // check never sees a half-filled record.
                fAllocationTimestamp = SystemGlue.currentTimeMillis();

                // A stack trace is captured only when settings ask for it, since building it on
                // every allocation is costly.
                if (getLeakHunterSettings().collectAllocationStackTraces()) {
                    fAllocationStackTrace = new AllocationStackTrace();
                    fAllocationStackTrace.setStackTrace(Environment.StackTrace);
                }
            }
        }

        public void ITrackedLeakReference_noticeFieldAssignment(string fieldClass, string fieldName) {
            lock (this) {
                addFieldAssignment(FieldRecord.create(fieldClass, fieldName));
            }
        }

        /// <summary>
        /// The most generally applicable async calls. These items can be non-blocking and always successful, as long as the
        /// reference has not yet been cleared (and hence the object this reference refers to may have been collected).
        /// <para/>
        /// The most obvious thing to check in this method is whether the object reference is null. A non-null target
        /// indicates a valid tracked object.
        /// </summary>
        /// <returns> Whether the object to be tracked is still alive; this will never block; it thus needs to be called within a
        /// synchronized block if it returns true because the Reference is otherwise not thread-safe </returns>
        public bool ITrackedLeakReference_isValidReference() {
            // This reads the weak reference without a lock; a true result can turn false at any
            // moment once the collector runs.
            return !(fTrackedObjectReference.getTarget() == null);
        }

        public bool ITrackedLeakReference_isPotentialLeak() {
            return isPotentialLeak();
        }

        public void ITrackedLeakReference_checkForLeak(long nowInMillis) {
            object collection;
            int collectionSize;
            bool hasLeak;
            lock (this) {
                // Only the target read is locked; the size call below runs outside the lock so a
                // slow or throwing Count cannot hold it.
                collection = fTrackedObjectReference.getTarget();
            }
            if (collection != null) {
                collectionSize = 0;
                try {
                    // The collection may be changed by its owner while it is being counted, so
                    // concurrent-modification and null errors skip this pass instead of failing
                    // the whole sweep.
                    collectionSize = getTrackedObjectSize(collection);
                } catch (InvalidOperationException concurrent) {
                    getController().getAgent().IAgent_getModuleFeedback().debug("ConcurrentModificationException while calling size(), will skip current class on this pass", concurrent);
                    return;
                } catch (System.NullReferenceException npe) {
                    getController().getAgent().IAgent_getModuleFeedback().debug("NullPointerException while calling size(), will skip current class on this pass", npe);
                    return;
                }
                lock (this) {
                    // The detector is queried under the lock because it holds per-reference
                    // history that must change together with the addendum.
                    hasLeak = fLeakDetector.IPotentialLeakDetector_hasLeak(nowInMillis, collectionSize, collection);
                    if (isPotentialLeak()) {
                        // Log lines are written only when the leaking state flips, so a collection
                        // that stays leaking or stays quiet is not logged again each pass.
                        if (fPotentialLeakAddendum.fIsCurrentLeak && !hasLeak) {
                            getLeakHunterLogFile().logNoLongerLeaking(getPotentialLeakID(), getTrackedObjectClassName(), collectionSize);
                        } else if (!fPotentialLeakAddendum.fIsCurrentLeak) {
                            if (hasLeak) {
                                getLeakHunterLogFile().logLeakingAgain(getPotentialLeakID(), getTrackedObjectClassName(), collectionSize);
                            }
                        }
                        fPotentialLeakAddendum.fPotentialLeakMetrics.updateValues(collectionSize, hasLeak);
                        fPotentialLeakAddendum.fIsCurrentLeak = hasLeak;
                    } else if (hasLeak) {
                        // The first time a leak is seen, the addendum and its metrics are created;
                        // after that this object stays a potential leak for good.
                        setAsPotentialLeak(collectionSize, hasLeak, collection);
                    }
                }
            }
        }

        protected internal abstract int getTrackedObjectSize(object trackedObject);

        public void ITrackedLeakReference_tearDown() {
            // The weak reference is cleared first so later validity checks report this reference
            // as dead.
            fTrackedObjectReference.clear();
            tearDown();
        }

        protected internal virtual IPotentialLeakDetector createLeakDetector() {
            return new NNewHighsPotentialLeakDetector(getLeakHunterSettings());
        }

        private void tearDown() {
            if (isPotentialLeak()) {
                fPotentialLeakAddendum.fPotentialLeakMetrics.tearDown();
            }
        }


        /// <summary>
        /// Sets all values for beginning tracking. Nothing can be being updated in parallel.
        /// </summary>
        private void setAsPotentialLeak(int size, bool hasLeak, object trackedObject) {
            // The addendum is created at most once; its presence is what isPotentialLeak tests.
            if (fPotentialLeakAddendum == null) {
                fPotentialLeakAddendum = new PotentialLeakAddendum();
            }
            fPotentialLeakAddendum.fPotentialLeakID = calculatePotentialLeakID();
            fPotentialLeakAddendum.fTrackedObjectClassName = calculateTrackedObjectClassName(trackedObject);
            fPotentialLeakAddendum.fIsCurrentLeak = hasLeak;
            // The ID and class name must be set before this line, since the metrics are built from
            // the getters that read them back.
            fPotentialLeakAddendum.fPotentialLeakMetrics = new PotentialLeakMetrics(getController().getAgent(), getPotentialLeakID(), getTrackedObjectClassName(), getFullyQualifiedFormattedAllocationMethod(), getAllocationTimestamp(), getAllocationStackTraceAsString(), getAssignedFields(), size, hasLeak);
            getLeakHunterLogFile().logNewPotentialLeak(getPotentialLeakID(), getTrackedObjectClassName(), getFullyQualifiedFormattedAllocationMethod(), getAllocationTimestamp(), getAllocationStackTraceAsString(), getAssignedFields(), size);
        }

        private bool isPotentialLeak() {
            return (fPotentialLeakAddendum != null);
        }

        private string calculatePotentialLeakID() {
            // The ID prefers the allocating method, falls back to the first assigned field, and
            // otherwise uses the unknown marker with hash 0.
            string id = kUnknownName;
            int hashCode = 0;
            string firstAssignedField;
            if (hasAllocationData()) {
                id = getAllocationMethodName();
                hashCode = getAllocationClassName().GetHashCode();
            } else if (getAssignedFields().Length > 0) {
                firstAssignedField = getAssignedFields()[0];
                if (firstAssignedField != null) {
                    id = FieldRecord.getFieldName(firstAssignedField);
                    hashCode = FieldRecord.getFieldClassName(firstAssignedField).GetHashCode();
                }
            }
            string persistentIdentifier = buildPersistentIdentifier(id, hashCode);
            // The factory turns the persistent identifier into a unique ID, so two leaks with the
            // same method and class hash still get distinct IDs.
            return getPotentialLeakIDFactory().generateUniqueID(persistentIdentifier);
        }

        private string buildPersistentIdentifier(string method, int hashCode) {
            // The class hash is folded into exactly four digits: for -123456, -123456 % 10000 is
            // -3456, Abs gives 3456, adding 10000 gives 13456, and dropping the first character
            // leaves "3456". A hash of 7 gives "0007".
            string classIdentifier = System.Convert.ToString(Math.Abs(hashCode % 10000) + 10000).Substring(1);
            return method + kPersistentIdentifierSeparator + classIdentifier;
        }

        protected internal virtual string getPotentialLeakID() {
            if (fPotentialLeakAddendum != null) {
                return fPotentialLeakAddendum.fPotentialLeakID;
            }
            return null;
        }

        private string calculateTrackedObjectClassName(object trackedObject) {
            return trackedObject.GetType().FullName;
        }

        private string getTrackedObjectClassName() {
            if (fPotentialLeakAddendum != null) {
                return fPotentialLeakAddendum.fTrackedObjectClassName;
            }
            return null;
        }

        /// <summary>
        /// Helpful for reporting and identifying "hot" branch allocations, only a few frames deep. 
        /// <para/>
        /// It is also useful for creating persistent identifiers to assist in tracking declining objects.
        /// </summary>
        /// <returns> null until the object creation has been noticed, or if the method signature could not be
        /// resolved. </returns>
        private string getFullyQualifiedFormattedAllocationMethod() {
            if (!hasAllocationData()) {
                return null;
            }
            string result = null;
            try {
                // Resolving the signature may throw; the error is reported and null is returned so
                // a leak is still registered without a formatted method.
                IMethodSignature methodSignature = NativeClassSchemaPolicy.getNativeClassSchemaPolicy().getMethodSignature(getAllocationMethodDescriptor());
                result = getAllocationClassName() + kClassAndMethodSeparator + getAllocationMethodName() + methodSignature.getSignatureString();
            } catch (Exception t) {
                getModuleFeedback().error(t.Message);
                getModuleFeedback().verbose(t);
            }
            return result;
        }

        private bool hasAllocationData() {
            // Allocation data counts as present only when a method name was recorded; class and
            // descriptor are not checked.
            return (getAllocationMethodName() != null);
        }

        /// <summary>
        /// Returns the class in which the allocation occurred.
        /// </summary>
        /// <returns> null, if the allocation has not been noticed. </returns>
        private string getAllocationClassName() {
            return fAllocationClassName;
        }

        /// <summary>
        /// Returns the method in which the allocation occurred.
        /// </summary>
        /// <returns> the name of the allocating method, or null if none was available. </returns>
        private string getAllocationMethodName() {
            return fAllocationMethodName;
        }

        /// <summary>
        /// Returns the description of the signature of the target method.
        /// </summary>
        /// <returns> the valid descriptor of the target method, or null if none was available </returns>
        private string getAllocationMethodDescriptor() {
            return fAllocationMethodDescriptor;
        }

        private long getAllocationTimestamp() {
            return fAllocationTimestamp;
        }

        private string getAllocationStackTraceAsString() {
            if (fAllocationStackTrace != null) {
                return fAllocationStackTrace.getStackTraceAsString();
            }
            return null;
        }

        private string[] getAssignedFields() {
            if (fAssignedFields != null) {
                return fAssignedFields;
            }
            // A shared empty array is returned so callers never have to handle null.
            return FieldRecord.kZeroLengthAssignedFields;
        }

        /// <summary>
        /// Returns the settings of the subsystem for which we collect data.
        /// </summary>
        private LeakHunterSettings getLeakHunterSettings() {
            return getController().getLeakHunterSettings();
        }

        /// <summary>
        /// Returns the log file to which we post private information.
        /// </summary>
        private LeakHunterLogFile getLeakHunterLogFile() {
            return getController().getLeakHunterLogFile();
        }

        protected internal virtual PotentialLeakIDFactory getPotentialLeakIDFactory() {
            return getController().getPotentialLeakIDFactory();
        }

        private void addFieldAssignment(string field) {
            // Duplicates are ignored, so each field appears once and metrics get each field once.
            if (!containsAssignedField(field)) {
                addAssignedField(field);
                if (isPotentialLeak()) {
                    fPotentialLeakAddendum.fPotentialLeakMetrics.addAssignedField(field);
                }
            }
        }

        /// <summary>
        /// Returns whether the specified field is currently known to this instance.
        /// </summary>
        public virtual bool containsAssignedField(string field) {
            if (fAssignedFields == null) {
                return false;
            }
            // The array is filled from the front, so the first null ends the used part.
            for (int i = 0; ((i < fAssignedFields.Length) && (fAssignedFields[i] != null)); i++) {
                if (field.Equals(fAssignedFields[i])) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds another class vs. field pair to the list, creating a new, larger collection if we're out of room,
        /// and then doing an alphabetical insert.
        /// <para/>
        /// This does not check to see whether the assignment happened since the last allocation.
        /// </summary>
        public virtual void addAssignedField(string field) {
            int currentSize;
            string[] newFields;
            int oldLength;
            if (fAssignedFields == null) {
                // The first field needs no sort; the spare slots let a few more fields be added
                // before the array grows.
                fAssignedFields = new string[kInitialAssignedFieldAllocationSize];
                fAssignedFields[0] = field;
                return;
            }
            currentSize = sizeAssignedFields();
            if (currentSize >= fAssignedFields.Length) {
                oldLength = fAssignedFields.Length;
                // Doubling keeps growth amortised: 3, 6, 12 slots.
                newFields = new string[(oldLength * 2)];
                Array.Copy(fAssignedFields, 0, newFields, 0, oldLength);
                fAssignedFields = newFields;
            }
            int i = currentSize;
            // Insertion sort with ordinal comparison keeps the used part ordered, moving larger
            // entries one slot right.
            for (; ((i > 0) && (string.CompareOrdinal(fAssignedFields[(i - 1)], field) > 0)); i--) {
                fAssignedFields[i] = fAssignedFields[(i - 1)];
            }
            fAssignedFields[i] = field;
        }

        /// <summary>
        /// Returns the number of elements in the assigned field list.
        /// </summary>
        public virtual int sizeAssignedFields() {
            int result = 0;
            if (fAssignedFields != null) {
                for (int i = 0; (((i < fAssignedFields.Length) && (fAssignedFields[i] != null))); i++) {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// A little sugar to avoid having to check for one field and then another only if it's not empty. These fields do
        /// not change over the course of a leak, hence we can safely cache the calculated values.
        /// </summary>
        private sealed class PotentialLeakAddendum {
            public string fTrackedObjectClassName;
            public string fPotentialLeakID;
            public PotentialLeakMetrics fPotentialLeakMetrics;
            public bool fIsCurrentLeak;
        }
    }
}
