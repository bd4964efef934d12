/*
 * Hash map keyed by object identity whose entries hold their keys weakly, with colliding entries
 * chained through fNext. Each entry is a weak reference registered with fReferenceQueue. Most
 * public methods first call purge, which unlinks each entry the queue hands back, so fCount drops
 * as keys are collected. A key's bucket is its identity hash masked to non-negative, modulo the
 * table length. put grows the table past a 0.75 load factor and may shrink it once after a growth.
 */
using System;
using System.Text;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reference;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt
{
    public sealed class WeakIdentityHashMap
    {
        private const int kDefaultInitialCapacity = 11;
        private const float kLoadFactor = 0.75f;

        /// <summary>
        /// Entries are constructed with this queue, and purge polls it for entries whose keys have
        /// been cleared.
        /// </summary>
        private ReferenceQueueGlue fReferenceQueue;
        private Entry[] fTable;

        private int fCount;
        /// <summary>
        /// Set by a growth and cleared by a shrink, so the table shrinks at most once per growth.
        /// </summary>
        private volatile bool isRehashToReduceAllowed;

        public WeakIdentityHashMap(): this(kDefaultInitialCapacity) {}

        public WeakIdentityHashMap(int initialCapacity)
        {
            if (initialCapacity < 1)
                throw new ArgumentException("Capacity must be positive: " + initialCapacity);

            fReferenceQueue = new ReferenceQueueGlue();
            fTable = new Entry[initialCapacity];
            fCount = 0;
        }

        public int size()
        {
            purge();
            return fCount;
        }
        
        public Object get_Renamed(Object key)
        {
            purge();
            
            // put refuses null values, so a null result means the key is absent.
            if (key == null)
                throw new NullReferenceException();

            var hashcode = SystemGlue.identityHashCode(key);
            var index = (hashcode & int.MaxValue) % fTable.Length;

            for (var entry = fTable[index]; entry != null; entry = entry.fNext)
            {
                // keyEquals compares the weakly held target by reference, so equal but distinct
                // objects are different keys.
                if (entry.keyEquals(key))
                {
                    return entry.fValue;
                }
            }

            return null;
        }

        public Object put(Object key, Object value_Renamed)
        {
            purge();
            
            if (key == null)
                throw new NullReferenceException();
            if (value_Renamed == null)
                throw new NullReferenceException();

            var hashcode = SystemGlue.identityHashCode(key);
            var index = (hashcode & int.MaxValue) % fTable.Length;

            for (var entry = fTable[index]; entry != null; entry = entry.fNext)
            {
                // An existing key keeps its entry and stored hash; only the value is replaced, and
                // the old value is returned.
                if (entry.keyEquals(key))
                {
                    var old = entry.fValue;
                    entry.fValue = value_Renamed;
                    return old;
                }
            }

            var newEntry = new Entry(hashcode, key, value_Renamed, fTable[index], fReferenceQueue);

            fTable[index] = newEntry;			
            fCount++;

            var minRehashThreshold = fTable.Length / 4;
            // Growth example: with 11 buckets the limit is 8.25, so the ninth distinct key makes
            // fCount 9 and the table grows to 23 buckets, then 47, and so on.
            if (fCount > fTable.Length * kLoadFactor)
            {
                this.isRehashToReduceAllowed = true;
                rehash();
            }
            else if (this.isRehashToReduceAllowed &&
                     fCount < minRehashThreshold)
            {
                // Shrink example: after growth to 95 buckets the threshold is 23. A put that
                // leaves fCount at 20 rehashes to 23 buckets. The new size never falls below 11.
                if (minRehashThreshold > kDefaultInitialCapacity)
                {
                    rehash(minRehashThreshold);
                }
                else
                {
                    rehash(kDefaultInitialCapacity);
                }
                this.isRehashToReduceAllowed = false;
            }

            return null;
        }

        /// <summary>
        /// Keys are read from the weak references. Entries whose key is already cleared but not yet
        /// purged are skipped. The result is a new identity set, not a live view.
        /// </summary>
        public IdentityHashSet keySet()
        {
            purge();
            var result = new IdentityHashSet();
            Entry entry = null;

            for (var i = 0; i < fTable.Length; i++)
            {
                entry = fTable[i];
                while (entry != null)
                {
                    Object key = entry.getTarget();
                    if (key != null)
                        result.add(key);
                    entry = entry.fNext;
                }
            }

            return result;
        }

        /// <summary>
        /// Adds the Entry objects themselves, which expose getKey and getValue.
        /// </summary>
        public SetGlue entrySet()
        {
            purge();
            SetGlue result = new HashSetGlue();
            Entry entry = null;

            for (var i = 0; i < fTable.Length; i++)
            {
                entry = fTable[i];
                while (entry != null)
                {
                    Object key = entry.getTarget();
                    if (key != null)
                        result.add(entry);
                    entry = entry.fNext;
                }
            }

            return result;
        }

        /// <summary>
        /// Gathers each entry's value in bucket order without checking whether its key has been
        /// cleared.
        /// </summary>
        public CollectionGlue values()
        {
            purge();
            ListGlue result = new ArrayListGlue(fCount);
            Entry entry = null;
            
            for (int i = 0; i < fTable.Length; i++)
            {
                entry = fTable[i];
                while (entry != null)
                {
                    ((CollectionGlue) result).add(entry.fValue);
                    entry = entry.fNext;
                }
            }

            return result;
        }

        /// <summary>
        /// Empties the buckets without purging. Entries the queue returns later are not found by
        /// purge(Entry), so fCount stays 0.
        /// </summary>
        public void clear()
        {
            for (var i = 0; i < fTable.Length; i++)
            {
                fTable[i] = null;
            }
            
            fCount = 0;
        }

        public override string ToString()
        {
            purge();
            StringBuilder buf = new StringBuilder("[WIHM: {");
            Entry entry = null;

            for (var i = 0; i < fTable.Length; i++)
            {
                entry = fTable[i];
                while (entry != null)
                {
                    buf.Append(entry.getTarget());
                    buf.Append(":");
                    buf.Append(entry.fValue);
                    buf.Append(",");
                    entry = entry.fNext;
                }
            }

            buf.Append("}]");

            return buf.ToString();
        }

        private void rehash()
        {
            rehash(fTable.Length * 2 + 1);
        }

        private void rehash(int size)
        {
            var newLength = size;
            var newTable = new Entry[newLength];
            var curLength = fTable.Length;
        
            for (var i = 0; i < curLength; i++)
            {
                var entry = fTable[i];
                Entry prev = null;
                while (entry != null) 
                {
                    prev = entry;
                    entry = entry.fNext;
                
                    // Uses the hash stored in the entry, so entries with cleared keys still land
                    // in a valid bucket. Each chain is rebuilt in reverse by pushing onto the new
                    // bucket heads.
                    var newIndex = (prev.GetHashCode() & int.MaxValue) % newLength;
                    var oldTop = newTable[newIndex];
                    prev.fNext = oldTop;
                    newTable[newIndex] = prev;
                }
            }
            
            fTable = newTable;
        }

        /// <summary>
        /// Unlinks the matching entry from its chain and returns its value, or null when no entry
        /// matches.
        /// </summary>
        public Object remove(Object key) {
            purge();

            var hashcode = SystemGlue.identityHashCode(key);
            var index = (hashcode & int.MaxValue) % fTable.Length;

            Entry prev = null;
            for (var entry = fTable[index]; entry != null; entry = entry.fNext)
            {
                if (entry.keyEquals(key))
                {
                    if (prev == null)
                        fTable[index] = entry.fNext;
                    else
                        prev.fNext = entry.fNext;
                    fCount--;
                    return entry.fValue;
                }
                prev = entry;
            }

            return null;
        }

        /// <summary>
        /// Drains the reference queue completely, one entry at a time, before the caller uses the
        /// table.
        /// </summary>
        private void purge()
        {
            Entry entry = (Entry)fReferenceQueue.poll();
            while(entry != null)
            {
                purge(entry);
                entry = (Entry)fReferenceQueue.poll();
            }
        }

        /// <summary>
        /// Rehashes place entries by the same stored hash, so the current table length leads to the
        /// bucket holding this entry. An entry already unlinked by remove or clear is not found,
        /// and fCount is left alone.
        /// </summary>
        private void purge(Entry entry)
        {
            var hashcode = entry.GetHashCode();
            var index = (hashcode & int.MaxValue) % fTable.Length;

            Entry prev = null;
            for (var e = fTable[index]; e != null; e = e.fNext)
            {
                if (e == entry) 
                {
                    if (prev == null)
                        fTable[index] = e.fNext;
                    else
                        prev.fNext = e.fNext;
                    fCount--;
                    return;
                }
                prev = e;
            }
        }

        
        /// <summary>
        /// Weak reference to the key that also carries the value, the chain link and the identity
        /// hash captured at insertion. GetHashCode returns that stored hash, not one derived from
        /// the key.
        /// </summary>
        public sealed class Entry : WeakReferenceGlue
        {
            private int fHashCode;
            internal Object fValue;
            internal Entry fNext;
        
            internal Entry(int hashCode, Object key, Object value_Renamed, Entry next, ReferenceQueueGlue queue)
				: base(key, queue)
            {
                this.fHashCode = hashCode;
                this.fValue = value_Renamed;
                this.fNext = next;
            }

            public override int GetHashCode()
            {
                return this.fHashCode;
            }

            internal bool keyEquals(Object key)
            {
                return getTarget() == key;
            }

            public Object getKey()
            {
                return getTarget();
            }

            public Object getValue()
            {
                return fValue;
            }
        }
    }
}
