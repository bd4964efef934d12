namespace com.melsabex.introscope.agent.leakhunter {
    using System;
    using com.melsabex.dotnetglue.java.lang;
    using com.melsabex.introscope.agent.event_Renamed;
    using com.melsabex.util.feedback;
    using com.melsabex.wilyassert;

    /// <summary>
    /// This notices all OBJECT_CREATED events from the event manager and then checks
    /// all ITrackedLeakReferences to see if the new object is one being tracked as
    /// a potential leak.
    /// </summary>
    public sealed class ObjectCreationEventNoticer : ALeakHunterEventNoticer {
        /// <summary>
        /// Build an ObjectCreationEventNoticer for the given agent.
        /// </summary>
        public ObjectCreationEventNoticer(IAgent agent)
            : base(agent) {
        }

        /// <summary>
        /// Notice an event. This checks the event type of the fired event and if the
        /// event type is an OBJECT_CREATED event then all tracked references are
        /// checked to see if the new object is one of them. LeakHunterProbeSupport
        /// is smart enough to fire this event only for specific classes, so it is
        /// safe to assume that the created object's type is one being tracked.
        /// </summary>
        public override void IEventNoticer_noticeEvent(string probeClassName, string probeMethodName, string probeMethodDescriptor, 
           string eventType, object eventSpecificReference, string eventSpecificData, string eventSpecificData2) {
            Assertion.melsabexAssert(!Assertion.kOn || eventType != null); // Checked by LeakHunterProbeSupport
            Assertion.melsabexAssert(!Assertion.kOn || probeClassName != null); // Precondition of IProbeMapper
            Assertion.melsabexAssert(!Assertion.kOn || probeMethodName != null); // Precondition of IProbeMapper
            Assertion.melsabexAssert(!Assertion.kOn || probeMethodDescriptor != null); // Precondition of IProbeMapper
            Assertion.melsabexAssert(!Assertion.kOn || probeMethodDescriptor.StartsWith("("));
            // Only the OBJECT_CREATED event is handled, and it is matched by reference, so an
            // equal string that is not the interned constant does not match. A null reference or a
            // tracker that is no longer taking new references ends the call without any lookup.
            if (object.ReferenceEquals(eventType, KEventTypes_Fields.kObjectCreatedEventType) && eventSpecificReference != null && shouldTrackNewReferences()) {
                // The lookup only finds objects that are already tracked. No entry is created
                // here, so an untracked object is ignored.
                ITrackedLeakReference trackee = findLeakReference(eventSpecificReference);
                if (trackee != null) {
                    trackee.ITrackedLeakReference_noticeObjectCreation(probeClassName, probeMethodName, probeMethodDescriptor);
                }
            }
        }

    }



    /// <summary>
    /// A hash map from tracked objects to their ITrackedLeakReferences that keeps
    /// its overall contention fairly low by spreading its bins over a fixed number
    /// of locks. It balances internal aggregation, thread safety, and concurrency.
    /// 
    /// The tracked objects must not be strongly reachable via the map, or else they
    /// would never be reclaimed and by definition would not leak. So, the map holds
    /// weak references to its keys.
    /// 
    /// Entries need to be rehashed when the table is resized, but a key can't
    /// actually be rehashed once it has been collected. So each entry keeps its
    /// key's original hash code, regardless of whether the key is still alive.
    /// 
    /// Once the map has been set inactive, no new entries are added to it.
    /// </summary>
    public sealed class PotentialLeakHashMap {

        #region Nested Class Entry

        /// <summary>
        /// Entry is the weak reference to the key itself. The map therefore never keeps a tracked
        /// object alive, and the tracked reference can reach its own bucket entry again through
        /// setReference.
        /// </summary>
        private sealed class Entry : com.melsabex.dotnetglue.java.lang.reference.WeakReferenceGlue {
            public PotentialLeakHashMap Enclosing_Instance { get { return enclosingInstance; } }
            private PotentialLeakHashMap enclosingInstance;
            private void InitBlock(PotentialLeakHashMap enclosingInstance) {
                this.enclosingInstance = enclosingInstance;
            }
            /// <summary>
            /// This is the spread hash computed when the entry was inserted. It is kept because the
            /// key may already be collected when the table is rehashed or the entry removed.
            /// </summary>
            private int fHashCode;
            internal ITrackedLeakReference fValue;
            internal Entry fNext;

            internal Entry(PotentialLeakHashMap enclosingInstance, int hashCode, object key, ITrackedLeakReference value, Entry next) : base(key) {
                InitBlock(enclosingInstance);
                fHashCode = hashCode;
                fValue = value;
                fNext = next;
                // This back-link lets contains and remove find the bucket from the value alone,
                // without the key.
                value.ITrackedLeakReference_setReference(this);
            }

            public override int GetHashCode() {
                return fHashCode;
            }

            internal bool keyEquals(object key) {
                // Keys are compared by identity, matching the identity hash. A collected key has a
                // null target and never equals a live key.
                return getTarget() == key;
            }
        }
        #endregion

        #region Constants of PotentialLeakHashMap.

        private const int kInitialCapacity = 256;
        /// <summary>
        /// Once the table holds this many slots, rehash stops doubling and disables further
        /// resizing.
        /// </summary>
        private const int kMaximumCapacity = 1 << 30;
        private const float kLoadFactor = 0.75f;
        /// <summary>
        /// This must be a power of two so that kLockMask selects a lock. Table sizes are powers of
        /// two no smaller than this, so bucket i is always guarded by lock i &amp; kLockMask, the
        /// same lock the hash picks.
        /// </summary>
        private const int kLockCount = 32;
        private static readonly int kLockMask = kLockCount - 1;
        #endregion

        #region Fields of PotentialLeakHashMap.

        /// <summary>
        /// This flag is only cleared while every lock is held, so put, which holds one lock, sees a
        /// stable value.
        /// </summary>
        private bool fIsActive;
        private object[] fLocks; // (hash & kLockMask) selects the lock to use.
        private int[] fCounts; // Maintains count of items on a per lock basis.
        private Entry[] fTable;
        private int fThreshold;

        /* Circumvent the potentially very high cost of resizing a
        * PotentialLeakHashMap by only attempting to resize when
        * fThresholdBitmask has kLockCount/4 bits set, or when a single
        * lock's count goes far beyond its threshold. Note that two threads
        * may approach the threshold and hence both succeed, but that's
        * okay since it's worst case only.
        */
        [NonSerialized]
        private volatile int fThresholdBitmask; // volatile for memory synchronization reasons.
        #endregion

        #region Constructor for PotentialLeakHashMap.

        public PotentialLeakHashMap() {
            fIsActive = true;
            fLocks = createLocks();
            fCounts = new int[kLockCount];
            fTable = createTable(kInitialCapacity);
        }
        #endregion

        #region Utility Functions for PotentialLeakHashMap.

        private object[] createLocks() {
            object[] locks = new object[kLockCount];
            for (int i = 0; i < locks.Length; i++) {
                locks[i] = new object();
            }
            return locks;
        }

        private Entry[] createTable(int capacity) {
            // The threshold is per lock. For example, 256 * 0.75 / 32 + 1 = 7 entries per lock
            // before that lock's bit is set in fThresholdBitmask.
            fThreshold = (int)(capacity * kLoadFactor / kLockCount) + 1;
            return new Entry[capacity];
        }

        /// Returns a non-negative count of 1's in w.
        private static int bitcount(int w) {
            // This is a parallel bit count. Pairs, then nibbles, then bytes are summed, so the
            // result for any int is between 0 and 32.
            w -= (int)((uint)(unchecked(((int)0xaaaaaaaaL)) & w) >> 1);
            w = (w & 0x33333333) + ((int)((uint)w >> 2) & 0x33333333);
            w = (w + (int)((uint)w >> 4)) & 0x0f0f0f0f;
            w += (int)((uint)w >> 8);
            w += (int)((uint)w >> 16);
            return w & 0xff;
        }

        /// <summary>
        /// Return the hash of the identity of the key. This is unchanged by GC and
        /// is consistent for equals. Note that this class uses an identity hash
        /// function, according to hashCode... in SystemGlue.
        /// </summary>
        /// <param name="key">The key to get an identityHashCode for</param>
        /// <returns>An identity hash code for the key.</returns>
        private static int calculateHashCode(object key) {
            int h = com.melsabex.dotnetglue.java.lang.SystemGlue.identityHashCode(key);
            // The identity hash is spread so that both the low bits used for the lock and the
            // bucket mask depend on the high bits too. Shifts are unsigned and the arithmetic
            // wraps, so overflow is harmless.
            return (h << 7) - h + ((int)((uint)(h) >> 9)) + ((int)((uint)(h) >> 17));
        }
        #endregion

        #region ICollection methods for PotentialLeakHashMap.

        /// Returns the number of items the receiver contains as an int.
        public int size() {
            // Each lock is taken in turn, so the total is not an atomic snapshot when puts or
            // removes run at the same time.
            int s = 0;
            for (int i = 0; i < fCounts.Length; i++) {
                lock (fLocks[i]) {
                    s += fCounts[i];
                }
            }
            return s;
        }
        #endregion

        #region Miscellaneous methods for PotentialLeakHashMap.

        public bool setInactive() { return setInactive(0); }
        /// <summary>
        /// The locks are taken in ascending index order by recursion, the same order used by
        /// lockAndSnapshot and resize, which avoids deadlock. Only the caller that finds the map
        /// still active after holding all 32 locks clears the flag and returns true.
        /// </summary>
        private bool setInactive(int index) {
            lock (fLocks[index]) {
                if (isActive()) {
                    int next = index + 1;
                    if (next < fLocks.Length) {
                        return setInactive(next);
                    } else {
                        fIsActive = false;
                        return true;
                    }
                } else {
                    return false;
                }
            }
        }

        public bool isActive() { return fIsActive; }

        /// <summary>
        /// Return the entries in a copy of the hash map - in no particular order,
        /// but the promise is that the collection will be traversible without
        /// changes from hash rehashes, leaked keys, or strong references from
        /// new executions of 'put'. If the table is resized while the copy is
        /// being made, it tries again; after two failed tries it grabs all
        /// locks and makes the copy then.
        /// </summary>
        public ITrackedLeakReference[] snapshot() {
            // Each pass reads the table under per-bucket locks. A rehash between buckets discards
            // the pass, because entries could be missed or counted twice.
            for (int pass = 0; pass < 2; pass++) {
                bool sizeChanged = false;

                com.melsabex.dotnetglue.java.util.ListGlue snapshot = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
                Entry[] table = fTable;
                for (int i = 0; i < table.Length; i++) {
                    lock (fLocks[i & kLockMask]) {
                        if (table == fTable) {
                            for (Entry e = table[i]; e != null; e = e.fNext) {
                                snapshot.add(e.fValue);
                            }
                        } else {
                            sizeChanged = true;
                            break; // Don't need to lock all locks, we'll try again.
                        }
                    }
                }
                if (!sizeChanged) {
                    return (ITrackedLeakReference[])snapshot.toArray(ITrackedLeakReference_Fields.kZeroLengthArray);
                }
            }

            // Two optimistic passes failed, so every lock is held, which blocks rehash entirely.
            return lockAndSnapshot(0); // We tried twice already, and we're under heavy contention.
        }

        /// <summary>
        /// This is ugly, but we have to lock every struture in the entire hash
        /// table while we're making a snapshot or else the returned collection
        /// may not be traversible in the presence of growth, GC, and concurrent
        /// modification.
        /// 
        /// This is protected by fLocks[index]
        /// </summary>
        private ITrackedLeakReference[] lockAndSnapshot(int index) {
            // Locks are acquired recursively from 0 to 31, so all are held when fullSnapshot runs
            // and are released in reverse as the calls unwind.
            lock (fLocks[index]) {
                int next = index + 1;
                if (next < fLocks.Length) {
                    return lockAndSnapshot(next);
                } else {
                    return fullSnapshot();
                }
            }
        }

        /// <summary>
        /// This must be called with all locks held.
        /// </summary>
        private ITrackedLeakReference[] fullSnapshot() {
            com.melsabex.dotnetglue.java.util.ListGlue snapshot = new com.melsabex.dotnetglue.java.util.ArrayListGlue();
            foreach (Entry head in fTable) {
                for (Entry e = head; e != null; e = e.fNext) {
                    snapshot.add(e.fValue);
                }
            }
            return (ITrackedLeakReference[])snapshot.toArray(ITrackedLeakReference_Fields.kZeroLengthArray);
        }
        #endregion

        #region IDictionary methods for PotentialLeakHashMap.

        /// Returns the value of a property for a given key. The key must not be null.
        /// Returns null if the key can't be found.
        public ITrackedLeakReference get_Renamed(object key) {
            if (key == null) {
                // This is thrown explicitly because calculateHashCode and keyEquals would
                // otherwise treat a null key differently.
                throw new NullReferenceException();
            }
            
            int hash = calculateHashCode(key);
            lock (fLocks[hash & kLockMask]) {
                // fTable is read under the lock. Rehash holds all locks, so the table cannot
                // change during this scan.
                Entry[] table = fTable;
                int index = hash & (table.Length - 1);
                for (Entry e = table[index]; e != null; e = e.fNext) {
                    if (e.keyEquals(key)) {
                        return e.fValue;
                    }
                }
                return null;
            }
        }

        /// Returns true iff value is in the map.
        public bool contains(ITrackedLeakReference value) {
            Entry entry = (Entry)value.ITrackedLeakReference_getReference();
            // The stored hash is used, so this works even after the key has been collected.
            int hash = entry.GetHashCode(); // entry.hashCode() is fast, object.hashCode() is not
            lock (fLocks[hash & kLockMask]) {
                Entry[] table = fTable;
                int index = hash & (table.Length - 1);
                for (Entry e = table[index]; e != null; e = e.fNext) {
                    if (e == entry) {
                        return true;
                    }
                }
                return false;
            }
        }

        /// Sets the value associated with a key. If the key is already present,
        /// its existing value is returned; if the map is inactive, null is returned.
        public ITrackedLeakReference put(object key, ITrackedLeakReference value) {
            // The key is not checked for null here.
            int hash = calculateHashCode(key);
            Entry[] table;
            int count;
            int bitmask;
                                      
            lock (fLocks[hash & kLockMask]) {
                table = fTable;
                int index = hash & (table.Length - 1);
                for (Entry e = table[index]; e != null; e = e.fNext) {
                    if (e.keyEquals(key)) {
                        return e.fValue;
                    }
                }

                // A duplicate key still returns its existing value when inactive. Only new
                // insertions are refused.
                if (!isActive()) {
                    return null;
                }

                Entry entry = new Entry(this, hash, key, value, table[index]);
                table[index] = entry;
                // The count is per lock. remove decrements the same slot, and
                // removeAllNonPotentialLeakReferences relies on size() summing these counts.
                count = ++fCounts[hash & kLockMask];
                if (count < fThreshold) {
                    return value;
                }
                int bits = 1 << (hash & kLockMask);
                bitmask = fThresholdBitmask;
                if ((bitmask & bits) == 0) {
                    // Each lock's bit is set once, the first time that lock's count reaches
                    // fThreshold. Bits are never cleared in the shown code.
                    bitmask = fThresholdBitmask |= bits;
                }
            }
            // The resize starts after releasing this lock, because resize takes all locks from
            // index 0 and holding one would break the lock order. It runs when a quarter of the
            // locks (8 of 32) are over threshold, or one lock holds more than fThreshold * 32
            // entries.
            if (bitcount(bitmask) >= (kLockCount / 4) || count > fThreshold * kLockCount) {
                resize(0, table);
            }
            return value;
        }

        private void resize(int index, Entry[] expectedTable) {
            lock (fLocks[index]) {
                // If another thread already replaced the table, the stale request is dropped here,
                // so concurrent triggers cause one doubling only.
                if (expectedTable == fTable) { // While a 'read' here is OK, only one thread can enter here.
                    int next = index + 1;
                    if (next < fLocks.Length) {
                        resize(next, expectedTable);
                    } else {
                        rehash();
                    }
                }
            }
        }

        /// <summary>
        /// Rehash effectively doubles the size of the hash table. All entries are assumed to be locked
        /// before we're called.
        /// </summary>
        private void rehash() {
            Entry[] oldTable = fTable;
            if (oldTable.Length >= kMaximumCapacity) {
                fThreshold = int.MaxValue;
                return;
            }

            // createTable also recomputes fThreshold for the doubled capacity.
            Entry[] newTable = createTable(oldTable.Length << 1);
            int newIndexMask = newTable.Length - 1;
            for (int i = 0; i < oldTable.Length; i++) {
                Entry e = oldTable[i];
                Entry predecessor = null;
                while (e != null) {
                    predecessor = e.fNext;
                    // Each entry moves to either its old index or the old index plus the old
                    // length. Both share the low lock bits, so the lock guarding it does not
                    // change.
                    int index = e.GetHashCode() & newIndexMask;
                    Entry next = newTable[index];
                    e.fNext = next;
                    newTable[index] = e;
                    e = predecessor;
                }
            }
            
            // The new table is published only after every chain has been moved. Readers that hold
            // a lock cannot observe a partly built table.
            fTable = newTable;
        }

        /// <summary>
        /// Removes the entry holding the given value from the hash table, if it
        /// is present, and decrements the count of its lock.
        /// 
        /// This is protected by its lock.
        /// </summary>
        /// <param name="value">The value whose entry is removed.</param>
        public void remove(ITrackedLeakReference value) {
            // The value must have been inserted through put. Otherwise its reference is not an
            // Entry and the cast throws.
            remove((Entry)value.ITrackedLeakReference_getReference());
        }
        private void remove(Entry entry) {
            int hash = entry.GetHashCode();
            lock (fLocks[hash & kLockMask]) {
                Entry[] table = fTable;
                int index = hash & (table.Length - 1);
                Entry prev = null;
                for (Entry e = table[index]; e != null; e = e.fNext) {
                    if (e == entry) {
                        if (prev == null) {
                            table[index] = e.fNext;
                        } else {
                            prev.fNext = e.fNext;
                        }
                        // The count is decremented only when the entry was found, so removing
                        // twice leaves the count unchanged.
                        fCounts[hash & kLockMask]--;
                        return;
                    }
                    prev = e;
                }
            }
        }
        #endregion

        #region Internal Debugging.

        /// <summary>
        /// This is useful only for debugging .
        /// </summary>
        internal ITrackedLeakReference[] debug_getFullSnapshot() {
            // This grabs every lock before taking the snapshot.
            return lockAndSnapshot(0);
        }
        #endregion

    }
}
