using System;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reference;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt
{
	/// <summary>
	/// This class implements a type of map for Object and the keySet() returns an
	/// IdentityHashSet.  This map is useful when you don't want Object.equals(Object)
	/// to affect map lookup.  This map is special in that it only keeps a weak
	/// reference on the map entry keys.  It is sometimes called a "reaping hash map"
	/// since it's garbage collects or reaps dead-mapped entries.  If an entry is
	/// reaped, it means that key will not be in the map and it's associated value
	/// will not be in the map either.
	/// 
	/// This hashmap uses locking internally.  Each instance also keeps a thread local
	/// child map that is consulted first, so repeated lookups on the same thread
	/// can be answered without taking a lock.
	/// </summary>
	public sealed class WeakObjectMapCache
	{
		/// <summary>
		/// Constructs a new, empty identity hash map with a default capacity.
		/// </summary>
		public WeakObjectMapCache() : this(kDefaultInitialCapacity, kMedium, false, true)
		{
		}

		/// <summary>
		/// Constructs a new, empty identity hash map with a default capacity.
		/// </summary>
		public WeakObjectMapCache(bool useIdentity) : this(kDefaultInitialCapacity, kMedium, useIdentity, true)
		{
		}

		/// <summary>
		/// Gets a 'small' WeakObjectMapCache
		/// </summary>
		/// <param name="useIdentity">Specifies that == should be used instead of .equals() for comparison.</param>
		/// <returns>The new small map</returns>
		public static WeakObjectMapCache getSmallMap(bool useIdentity)
		{
			// The stripe count must be a power of two for the mask in getIndex; 8, 32 and 64 all
			// are.
			return new WeakObjectMapCache(kDefaultInitialCapacity, kSmall, useIdentity, true);
		}

		/// <summary>
		/// Gets a 'medium' WeakObjectMapCache
		/// </summary>
		/// <param name="useIdentity">Specifies that == should be used instead of .equals() for comparison.</param>
		/// <returns>The new medium map</returns>
		public static WeakObjectMapCache getMediumMap(bool useIdentity)
		{
			return new WeakObjectMapCache(kDefaultInitialCapacity, kMedium, useIdentity, true);
		}

		/// <summary>
		/// Gets a 'large' WeakObjectMapCache
		/// </summary>
		/// <param name="useIdentity">Specifies that == should be used instead of .equals() for comparison.</param>
		/// <returns>The new large map</returns>
		public static WeakObjectMapCache getLargeMap(bool useIdentity)
		{
			return new WeakObjectMapCache(kDefaultInitialCapacity, kLarge, useIdentity, true);
		}

		/// <summary>
		/// Constructs a new, empty identity hash map with a specified capacity.
		/// </summary>
		/// <param name="initialCapacity">The initial capacity of the hash map.</param>
		/// <param name="arraySize">Creates 'N' maps where N is this parameter specifies.  This reduces locking contention.  Use 1 to 2048.</param>
		/// <param name="useIdentity">Specifies that == should be used instead of .equals() for comparison.</param>
		public WeakObjectMapCache(int initialCapacity, int arraySize, bool useIdentity) : this(initialCapacity, arraySize, useIdentity, true)
		{
		}

		/// <summary>
		/// Constructs a new, empty identity hash map with a specified capacity.  The equals() is used for comparisons instead of ==.
		/// To use == , use the constructor the takes a bool param.
		/// </summary>
		/// <param name="initialCapacity">The initial capacity of the hash map.</param>
		/// <param name="arraySize">Creates 'N' maps where N is this parameter specifies.  This reduces locking contention.  Use 1 to 2048.</param>
		public WeakObjectMapCache(int initialCapacity, int arraySize) : this(initialCapacity, arraySize, false, true)
		{
		}

		/// <summary>
		/// Constructs a new, empty identity hash map with a specified capacity.
		/// </summary>
		/// <param name="initialCapacity">The initial capacity of the hash map.</param>
		/// <param name="arraySize">Creates 'N' maps where N is this parameter specifies.  This reduces locking contention.  Use 1 to 2048.</param>
		/// <param name="useIdentity">Specifies that == should be used instead of .equals() for comparison.</param>
		/// <param name="useThreadLocal">Specifies whether to use a thread local child map as well.</param>
		private WeakObjectMapCache(int initialCapacity, int arraySize, bool useIdentity, bool useThreadLocal)
		{
			// Every stripe starts with this many slots, so zero would make the index modulo divide
			// by zero.
			if (initialCapacity < 1)
			{
				throw new ArgumentException("Capacity must be positive: " + initialCapacity);
			}

			// Nothing checks arraySize; a value that is not a power of two leaves some stripes
			// unused by the mask.
			fArraySize = arraySize;
			// With 32 stripes the mask is 31, so the low five bits of the hash pick the stripe.
			fBitMask = arraySize - 1;
			fUseIdentity = useIdentity;

			// Create the hash table with the desired capacity.
			fReferenceQueue = new ReferenceQueueGlue[arraySize];
			// Each stripe's reference queue is also its lock object, so stripes never block each other.
			fTable = new Entry[arraySize][];
			fCount = new int[arraySize];

			// Create the thread local if they'ved asked for one.
			if (useThreadLocal)
			{
				// Each thread gets its own child map, created lazily by initialValue.
				tLocal = new AnonymousClassThreadLocal(this);
			}

			for (int i = 0 ; i < arraySize; i++)
			{
				// Each stripe has its own queue, so purging a stripe only unlinks entries that
				// belong to it.
				fReferenceQueue[i] = new ReferenceQueueGlue();
				fTable[i] = new Entry[initialCapacity];
				fCount[i] = 0;
			}
		}

		/// <summary>
		/// Returns the number of keys in the map.
		/// </summary>
		public int size()
		{
			// Stripes are read one after another, each under its own lock, so the total is not a
			// consistent snapshot under concurrent puts.
			int count = 0;
			for (int i = 0 ; i < fArraySize; i++)
			{
				lock (fReferenceQueue[i])
				{
					purge(i);
					count = count + fCount[i];
				}
			}

			return count;
		}

		/// <summary>
		/// Gets the index in the array where you can find the object corresponding to this key.
		/// </summary>
		/// <param name="hashCode">The key to the hashcode</param>
		/// <returns>The index into the array to the map with this key</returns>
		private int getIndex(int hashCode)
		{
			// The stripe is picked by the low bits of the hash, while the slot within the stripe
			// uses the hash modulo its length.
			return hashCode & fBitMask;
		}

		/// <summary>
		/// Gets the child cache specific to this thread.  If not created, creates a new
		/// ObjectMapCache for this thread.
		/// </summary>
		/// <returns>The thread local cache.  Not static, but per instance variable.</returns>
		private WeakObjectMapCache getChildCache()
		{
			WeakObjectMapCache cache = null;
			if (tLocal != null)
			{
				// initialValue creates the child on first use by each thread.
				cache = (WeakObjectMapCache) tLocal.getValue();
			}

			return cache;
		}

		/// <summary>
		/// Returns the hash code to use in this map.  When identity is desired,
		/// SystemGlue.identityHashCode(key) is used.
		/// </summary>
		private int getHash(Object key)
		{
			// Check if we should be using identity instead of equals.
			if (fUseIdentity)
			{
				return SystemGlue.identityHashCode(key);
			}
			else
			{
				// Equal keys hash the same, and keyEquals compares them with Equals.
				return key.GetHashCode();
			}
		}

		/// <summary>
		/// Returns the value to which the specified key is mapped in this identity hash table.
		/// </summary>
		/// <param name="key">A key in the hashtable.  The key cannot be null.</param>
		/// <returns>The value to which the key is mapped in this hash table; null if the key
		/// is not mapped to any value in this hash table.</returns>
		public Object get_Renamed(Object key)
		{
			// A null key fails here when identity is off, and later in getInternal when it is on.
			int hashCode = getHash(key);

			// Get local cache
			Object value = null;
			Object valueChild = null;
			WeakObjectMapCache childCache = null;
			if (tLocal != null)
			{
				childCache = getChildCache();
				// The child map is private to this thread, so it is read without a lock.
				valueChild = childCache.get_Renamed(key, hashCode, false);
			}

			// A child miss falls through to the shared stripes under their lock.
			if (valueChild == null)
			{
				value = get_Renamed(key, hashCode, true);
			}
			else
			{
				value = valueChild;
			}

			// optimization: Make sure child cache is updated.
			if ((value != null) && (tLocal != null) && (valueChild == null))
			{
				// A hit from the shared map is copied into the child so the next lookup on this
				// thread skips the lock.
				childCache.put(key, value, hashCode, false);
			}

			return value;
		}

		/// <summary>
		/// Returns the value to which the specified key is mapped in this identity hash table.
		/// </summary>
		/// <param name="key">A key in the hashtable</param>
		/// <returns>The value to which the key is mapped in this hash table; null if the key
		/// is not mapped to any value in this hash table.</returns>
		private Object get_Renamed(Object key, int hashCode, bool sync)
		{
			Object value = null;
			int mapIndex = getIndex(hashCode);

			if (sync)
			{
				// Shared stripes are reached by many threads, so every access takes that stripe's
				// lock.
				value = getSync(key, mapIndex, hashCode);
			}
			else
			{
				value = getInternal(key, mapIndex, hashCode);
			}

			return value;
		}


		/// <summary>
		/// Get value, but using thread synchronization.
		/// </summary>
		/// <param name="key">A key in the hashtable</param>
		/// <param name="mapIndex">Index to which local hashtable to use</param>
		/// <param name="hashCode">The hash code corresponding to the key</param>
		/// <returns>Returns the stored object, or null</returns>
		private Object getSync(Object key, int mapIndex, int hashCode)
		{
			Object value = null;
			// Locks the stripe's reference queue, which a rehash never replaces.
			lock(fReferenceQueue[mapIndex])
			{
				value = getInternal(key, mapIndex, hashCode);
			}

			return value;
		}


		/// <summary>
		/// Gets the value for this key and is not thread safe.
		/// </summary>
		/// <param name="key">The key into the hash map</param>
		/// <param name="mapIndex">Which local map to use</param>
		/// <param name="hashCode">Hash code of said object</param>
		/// <returns>Returns the object or null</returns>
		private Object getInternal(Object key, int mapIndex, int hashCode)
		{
			// Check the references along this index's chain.
			purge(mapIndex);

			// This will throw an exception if we don't have a valid key.
			if (key == null)
			{
				// The null check follows the purge, so dead entries are reaped even for a failing
				// call.
				throw new NullReferenceException();
			}

			// Determine where to lookup in the hash table.
			int start = (hashCode & 0x7FFFFFFF) % fTable[mapIndex].Length;
			// Chains are searched only in the stripe chosen by the hash, so the mask and the
			// stored hash must agree.
			for (Entry entry = fTable[mapIndex][start]; entry != null; entry = entry.fNext)
			{
				if (entry.keyEquals(key))
				{
					return entry.fValue;
				}
			}

			return null;
		}

		/// <summary>
		/// Maps a key to a value.
		/// </summary>
		/// <param name="key">A non-null key</param>
		/// <param name="value">A non-null key</param>
		public Object put(Object key, Object value)
		{
			int hashCode = getHash(key);
			if (tLocal != null)
			{
				WeakObjectMapCache cache = getChildCache();
				// The child is written first so this thread sees the new value at once; other
				// threads' children keep their old value until they evict it themselves.
				cache.put(key, value, hashCode, false);
			}

			// Returns the shared map's previous value; the child's result is ignored.
			return put(key, value, hashCode, true);
		}

		/// <summary>
		/// Maps a key to a value.
		/// </summary>
		/// <param name="key">A non-null key</param>
		/// <param name="value">A non-null key</param>
		/// <param name="sync">Use thread syncrhonization</param>
		private Object put(Object key, Object value, int hashCode, bool sync)
		{
			int index = getIndex(hashCode);
			if (sync)
			{
				return putSync(key, value, index, hashCode);
			}
			else
			{
				return putInternal(key, value, index, hashCode);
			}
		}

		/// <summary>
		/// Maps a key to a value using locks to make it thread safe.
		/// </summary>
		/// <param name="key">The key to map with the value</param>
		/// <param name="value">The value to map to the key</param>
		/// <param name="index">The index to access the local memory structure</param>
		/// <param name="hashCode">The hash code of the key</param>
		/// <returns>Returns the object or null</returns>
		private Object putSync(Object key, Object value, int index, int hashCode)
		{
			Object prevValue = null;

			// All changes to a stripe happen under the lock of its reference queue.
			lock (fReferenceQueue[index])
			{
				prevValue = putInternal(key, value, index, hashCode);
			}

			return prevValue;
		}

		/// <summary>
		/// Maps a key to a value.
		/// </summary>
		/// <param name="key">The key to map with the value</param>
		/// <param name="value">The value to map to the key</param>
		/// <param name="mapIndex">The local hashtable to use</param>
		/// <param name="hashCode">The hash code of the key</param>
		private Object putInternal(Object key, Object value, int mapIndex, int hashCode)
		{
			// Check the references along this index's chain.
			purge(mapIndex);

			// The purge runs before the null checks, so dead entries are reaped even when this
			// call throws.
			if (key == null)
			{
				throw new NullReferenceException();
			}

			if (value == null)
			{
				throw new NullReferenceException();
			}

			// Verify that the start of the we look for in the hashtable is not after the end.  See how M.S.
			// wrote their version of get(java.lang.Object) for similar code snip as this is similar.
			int start = (hashCode & 0x7FFFFFFF) % fTable[mapIndex].Length;

			// Check if we can find the particular key in the hashtable.
			for (Entry entry = fTable[mapIndex][start]; entry != null ; entry = entry.fNext)
			{
				if (entry.keyEquals(key))
				{
					Object previousValue = entry.fValue;
					entry.fValue = value;

					return previousValue;
				}
			}

			// We need to add a new entry, so create it first.
			Entry newEntry = new Entry(this, hashCode, key, value, fTable[mapIndex][start], fReferenceQueue[mapIndex]);
			fTable[mapIndex][start] = newEntry;
			// Counts are per stripe, so each stripe grows on its own load.
			fCount[mapIndex]++;

			// See if we need to rehash the table.
			if (fCount[mapIndex] > (fTable[mapIndex].Length * kLoadFactor))
			{
				// Only the overfull stripe is resized; the others keep their size. Stripes never
				// shrink.
				rehash(mapIndex);
			}

			// Previously, we returned the value of the put( ) so we will do it here also.
			return null;
		}

		/// <summary>
		/// Returns a set containing the keys of this hash map.
		/// 
		/// Note that changes in the set are not reflected in the hash map,
		/// and vice-versa.
		/// </summary>
		/// <returns>A set of all the keys</returns>
		public SetGlue keySet()
		{
			// Keys go into a set compared by equals, not identity, so equal distinct keys can
			// collapse into one.
			SetGlue newSet = new HashSetGlue();
			for (int i = 0 ; i < fArraySize; i++)
			{
				// Each stripe is purged and read under its lock.
				lock (fReferenceQueue[i])
				{
					purge(i);
					Entry entry = null;
					for (int j = 0 ; j < fTable[i].Length ; j++)
					{
						entry = fTable[i][j];
						while (entry != null)
						{
							// Don't return keys that have been reclaimed.
						    Object key = entry.getTarget();
							if (key != null)
							{
								newSet.add(key);
							}

							entry = entry.fNext;
						}
					}
				}
			}

			return newSet;
		}
	
		/// <summary>
		/// Returns a collection view of the values contained in this hash map.
		/// </summary>
		/// <returns>A set of all the values</returns>
		public CollectionGlue values()
		{
			// Capacity is only a guess of three values per stripe; the list grows as needed.
			ListGlue newList = new ArrayListGlue(fArraySize * 3);
			for (int i = 0 ; i < fArraySize; i++)
			{
				lock (fReferenceQueue[i])
				{
					purge(i);
					Entry entry = null;
					for (int j = 0 ; j < fTable[i].Length ; j++)
					{
						entry = fTable[i][j];
						while (entry != null)
						{
							newList.add(entry.fValue);
							entry = entry.fNext;
						}
					}
				}
			}

			return newList;
		}

		/// <summary>
		/// This method create a new table from the existing one.
		/// 
		/// This method does not delete current contents of this map.  You
		/// will want to call clear() before calling this if you don't don't
		/// want the previous contents included.
		/// </summary>
		/// <param name="mapIndex">Which local map to use</param>
		private void rehash(int mapIndex)
		{
			// Generate a new table of the desire size.
			Entry[] newTable = new Entry[fTable[mapIndex].Length * 2 + 1];

			// Now we need to transfer the data into the new table.
			Entry e, next;
			// Entries are relinked, not copied, so the chain order is reversed in the new table.
			for (int i = 0 ; i < fTable[mapIndex].Length ; i++)
			{
				for (e = fTable[mapIndex][i] ; e != null ;  e = next)
				{
					next = e.fNext;
					// Uses the hash stored at insertion, since the key may already be collected.
					int index = (e.GetHashCode() & 0x7FFFFFFF) % newTable.Length;
					Entry newEntry = newTable[index];
					e.fNext = newEntry;
					newTable[index] = e;
				}
			}

			// Finally, transfer the data into the hashtable.
			fTable[mapIndex] = newTable;
		}

		/// <summary>
		/// Removes the key and its value from the hash map.  Since no one holds a                
		/// reference to the entry, so it will be garbage-collected if there are no               
		/// references to key.  There could be references to the value; therefore,               
		/// the value may need to live beyond the removal of the key from the map.
		/// </summary>
		/// <param name="key">They key to remove</param>
		/// <returns>The old value for key, or null if the key did not have a prior mapping.</returns>
		public Object remove(Object key)
		{
			int hashCode = getHash(key);
			if (tLocal != null)
			{
				WeakObjectMapCache cache = getChildCache();
				// The child copy is removed first so this thread cannot read a stale value
				// afterwards; other threads' children keep theirs.
				cache.remove(key, hashCode, false);
			}

			// Remove the entry from the parent.
			return remove(key, hashCode, true);
		}


		/// <summary>
		/// Removes the key and its value from the hash map.  Since no one holds a                
		/// reference to the entry, so it will be garbage-collected if there are no               
		/// references to key.  There could be references to the value; therefore,               
		/// the value may need to live beyond the removal of the key from the map.
		/// </summary>
		/// <param name="key">They key to remove</param>
		/// <param name="hashCode">The object's hash code</param>
		/// <param name="sync">Whether the locking should #be syncrhonized</param>
		/// <returns>The old value for key, or null if the key did not have a prior mapping.</returns>
		private Object remove(Object key, int hashCode, bool sync)
		{
			Object value = null;
			int mapIndex = getIndex(hashCode);
			if (sync)
			{
				value = removeSync(key, mapIndex, hashCode);
			}
			else
			{
				value = removeInternal(key, mapIndex, hashCode);
			}

			return value;
		}

		/// <summary>
		/// Removes the key and its value from the hash map but uses locks.  Since no one holds a                
		/// reference to the entry, so it will be garbage-collected if there are no               
		/// references to key.  There could be references to the value; therefore,               
		/// the value may need to live beyond the removal of the key from the map.
		/// </summary>
		/// <param name="key">They key to remove</param>
		/// <param name="mapIndex">Which local map</param>
		/// <param name="hashCode">The object's hash code</param>
		/// <returns>The old value for key, or null if the key did not have a prior mapping.</returns>
		private Object removeSync(Object key, int mapIndex, int hashCode)
		{
			Object value = null;
			lock (fReferenceQueue[mapIndex])
			{
				value = removeInternal(key, mapIndex, hashCode);
			}

			return value;
		}


		/// <summary>
		/// Removes the key and its value from the hash map but doesn't use locks.  Since no one holds a                
		/// reference to the entry, so it will be garbage-collected if there are no               
		/// references to key.  There could be references to the value; therefore,               
		/// the value may need to live beyond the removal of the key from the map.
		/// </summary>
		/// <param name="key">They key to remove</param>
		/// <param name="mapIndex">Which local map to use</param>
		/// <param name="hashCode">The object's hash code</param>
		/// <returns>The old value for key, or null if the key did not have a prior mapping.</returns>
		private Object removeInternal(Object key, int mapIndex, int hashCode)
		{
			// Remove all dead entries before computing fTable.length.
			purge(mapIndex);

			// Compute fTable.length separately as it may have changed due to the purge();
			int start = (hashCode & 0x7FFFFFFF) % fTable[mapIndex].Length;

			// Go through the index chain looking for the entry to remove.
			Entry previous = null;
			// Only the first matching entry is unlinked; put keeps at most one per key.
			for (Entry entry = fTable[mapIndex][start] ; entry != null ;  entry = entry.fNext)
			{
				if (entry.keyEquals(key))
				{
					// Found the key.
					if (previous == null)
					{
						fTable[mapIndex][start] = entry.fNext;
					}
					else
					{
						previous.fNext = entry.fNext;
					}

					// Decrement an entry in this map.
					fCount[mapIndex]--;

					// Return the old value for the key.
					return entry.fValue;
				}

				// The current is the next previous.
				previous = entry;
			}

			// Return null since we could not find the key in the table.
			return null;
		}


		/// <summary>
		/// Removes all entries that are no longer valid.  A value entry is no
		/// longer valid if the weak reference pointing to the key has been
		/// GC'ed.
		/// </summary>
		private void purge(int mapIndex)
		{
			// Reap the entries whose keys were collected.
			int purged = 0;
			// Queued entries are exactly those whose keys were collected, so live chains are never
			// scanned.
			Entry ref_Renamed = (Entry) (Object) fReferenceQueue[mapIndex].poll();
			while (ref_Renamed != null)
			{
				purge(ref_Renamed, mapIndex);
				// The tally is kept but not used.
				purged++;
				ref_Renamed = (Entry) (Object)fReferenceQueue[mapIndex].poll();
			}
		}

		/// <summary>
		/// Removes the given entry from the map.
		/// 
		/// If the entry is accessed from fTable[index], then it is a root entry.
		/// If accessed from the next field of another entry, then that entry is
		/// a root entry.
		/// </summary>
		/// <param name="entry">the entry to remove</param>
		private void purge(Entry entry, int mapIndex)
		{
			// First check for quick succeed condition, where the entry at hand is first in the chain.
			int hashCode = entry.GetHashCode();
			// Recomputed with the stripe's current length, since a rehash may have moved the entry
			// after it was queued.
			int start = (hashCode & 0x7FFFFFFF) % fTable[mapIndex].Length;

			Entry prevEntry = null;
			for (Entry currEntry = fTable[mapIndex][start]; currEntry != null ; currEntry = currEntry.fNext)
			{
				// Entries already removed by remove are no longer in any chain, so nothing is
				// changed for them.
				if (currEntry == entry)
				{
					if (prevEntry == null)
					{
						fTable[mapIndex][start] = currEntry.fNext;
					}
					else
					{
						prevEntry.fNext = currEntry.fNext;
					}

					fCount[mapIndex]--;

					return;
				}

				prevEntry = currEntry;
			}
		}


		/// <summary>
		/// Each get/put operation could access one of N tables.
		/// </summary>
		private ReferenceQueueGlue[] fReferenceQueue;

		/// <summary>
		/// The tables.
		/// </summary>
		private Entry[][] fTable;

		/// <summary>
		/// Private count of number of entries currently in each hash map.
		/// </summary>
		private int[] fCount;

		/// <summary>
		/// Bit mask to determine which of the N tables to use.
		/// </summary>
		private int fBitMask;

		/// <summary>
		/// Number of tables to use to hold entries.
		/// </summary>
		private int fArraySize;
	
		/// <summary>
		/// True if useIdentity instead of .equals() when comparing.
		/// </summary>
		private bool fUseIdentity;

		/// <summary>
		/// Thread local object stored per thread.
		/// </summary>
		private ThreadLocalGlue tLocal;

		/// <summary>
		/// A hash map entry.
		///
		/// This class uses weak references for the keys, so that they are reclaimed
		/// as soon as there are no references to it outside of this map.
		///
		/// The entry itself is the weak reference that is registered with the
		/// reference queue, so a reaped entry can be found and unlinked quickly.
		/// </summary>
		private sealed class Entry : WeakReferenceGlue
		{
			private void InitBlock(WeakObjectMapCache enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			override public int GetHashCode()
			{
				// Returns the hash stored at insertion so rehash and purge work after the key is
				// gone.
				return fHashCode;
			}
			private WeakObjectMapCache enclosingInstance;
			public WeakObjectMapCache Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}
			/// <summary>
			/// Constructor requires a valid key.
			/// The value can be null.
			/// </summary>
			/// <param name="key">A non-null key</param>
			/// <param name="value">A possibly non-null value</param>
			/// <param name="next">The next entry in the chain</param>
			internal Entry(WeakObjectMapCache enclosingInstance, int hashCode, Object key, Object value, Entry next, ReferenceQueueGlue queue) : base(key, queue)
			{
				InitBlock(enclosingInstance);
				fHashCode = hashCode;
				fValue = value;
				fNext = next;
			}

			/// <summary>
			/// True if the target key (i.e. provided key) is equivalent to this
			/// Entry's key.
			/// </summary>
			/// <param name="key">A non-null Object</param>
			/// <returns>Whether the targe Tkey and this key are equivalent</returns>
			internal bool keyEquals(Object key)
			{
				// Reference equality when the map uses identity; otherwise Equals is called.
				Object target = getTarget();
				if (enclosingInstance.fUseIdentity)
				{
					return target == key;
				}
				return target != null && key.Equals(target);
			}

			/// <summary>
			/// Hash key for this entry.
			/// </summary>
			private int fHashCode;

			/// <summary>
			/// Actual value stored in the hash table.
			/// </summary>
			internal Object fValue;

			/// <summary>
			/// Next entry that hash the same hash key.
			/// </summary>
			internal Entry fNext;
		}

		/// <summary>
		/// A child private class that will cause this map's entries to be stored in
		/// the thread local storage of each thread.
		/// </summary>
		private class AnonymousClassThreadLocal : ThreadLocalGlue
		{
			public AnonymousClassThreadLocal(WeakObjectMapCache enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}

			private void InitBlock(WeakObjectMapCache enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			protected override Object initialValue()
			{
				// The child has one stripe, so its mask is 0, and it has no thread local of its
				// own, which prevents endless nesting.
				return new WeakObjectMapCache(kDefaultInitialCapacity, 1, enclosingInstance.fUseIdentity);
			}

			private WeakObjectMapCache enclosingInstance;
			public WeakObjectMapCache Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}
		}

		/// <summary>
		/// Initial default capacity.
		/// </summary>
		private const int kDefaultInitialCapacity = 11;

		/// <summary>
		/// Percentage at which we want to rehash the table.
		/// </summary>
		private const float kLoadFactor = .75f;

		/// <summary>
		/// 8 maps are created for creating a small map.
		/// </summary>
		private const int kSmall = 8;

		/// <summary>
		/// 32 maps are created for creating a medium map.
		/// </summary>
		private const int kMedium = 32;

		/// <summary>
		/// 64 maps are created for creating a large map.
		/// </summary>
		private const int kLarge = 64;
	}
}
