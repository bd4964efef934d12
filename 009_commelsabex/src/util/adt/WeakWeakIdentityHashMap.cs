using System;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reference;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt
{
	/// <summary>
	/// Implements a map using Object identity.
	/// 
	/// It is not a general purpose map.  It uses the object reference instead
	/// of the overriden Equals method, as is done in java.util.IdentityHashMap.
	/// </summary>
	public sealed class WeakWeakIdentityHashMap
	{
		/// <summary>
		/// Prime-sized default; the table only ever grows from here.
		/// </summary>
		private const int kDefaultInitialCapacity = 11;
		/// <summary>
		/// Growth starts once the count exceeds this fraction of the table length, e.g. 9 entries
		/// in 11 slots.
		/// </summary>
		private const float kLoadFactor = 0.75f;


		/// <summary>
		/// Constructs a new, empty identity hash map with a default capacity.
		/// </summary>
		public WeakWeakIdentityHashMap() : this(kDefaultInitialCapacity)
		{
		}

		/// <summary>
		/// Constructs a new, empty identity hash map with a specified capacity.
		/// </summary>
		/// <param name="initialCapacity">The initial capacity of the hash map.</param>
		public WeakWeakIdentityHashMap(int initialCapacity) 
		{ 
			// Zero would make the index modulo divide by zero.
			if (initialCapacity < 1)
			{
				throw new System.ArgumentException("Capacity must be positive: " + initialCapacity);
			}

			// Create the hash table with the desired capacity and reference queue
			fReferenceQueue = new ReferenceQueueGlue();
			fTable = new Entry [initialCapacity];
			fCount = 0;
		}

		/// <summary>
		/// Returns the number of keys in the map.
		/// </summary>
		public int size()
		{
			purge();

			return fCount;
		}

		/// <summary>
		///  Returns the value to which the specified key is mapped in this hash table.
		/// </summary>
		/// <param name="key">A key in the hashtable</param>
		/// <returns>The value to which the key is mapped in this hash table</returns>
		public object get_Renamed(object key)
		{
			// Entries with collected keys are reaped through the queue; entries with collected
			// values stay until found below.
			purge();

			if (key == null)
			{
				throw new NullReferenceException();
			}

			// Find the chain the key belongs to.
			int hashCode = SystemGlue.identityHashCode(key);
			// Masking off the sign bit keeps the modulo result in 0..Length-1 even for negative
			// identity hashes.
			int index = (hashCode & 0x7FFFFFFF) % fTable.Length;
			Entry ePrevious = null;
			for (Entry entry = fTable[index]; entry != null ; entry = entry.fNext)
			{
				if (entry.keyEquals(key))
				{
					// The value is held weakly too, so it may be gone while the key is alive.
					object value = entry.fValue.getTarget();

					// Remove the entry if it is dead
					if (value == null)
					{
						// An entry whose value was collected is unlinked here, since the queue
						// only reports collected keys.
						if (ePrevious == null)
						{
							fTable[index] = entry.fNext;
						}
						else
						{
							ePrevious.fNext = entry.fNext;
						}
						fCount--;
					}

					// Null here means either no value or a value that was collected; both look
					// like a missing key.
					return value;
				}

				// The current one becomes the previous one
				ePrevious = entry;
			}

			return null;
		}

		/// <summary>
		/// Maps a key to a value.
		/// </summary>
		/// <param name="key">The Key</param>
		/// <param name="value">The value to map to the key</param>
		/// <returns>The previous value, or null if either no previous mapping existed or
		/// if it did exist its value was dead (i.e. the GC reaped it).</returns>
		public object put(object key, object value)
		{
			// Purging first keeps the count close to the live entries before the growth check.
			purge();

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
			int hashCode = SystemGlue.identityHashCode(key);
			int index = (hashCode & 0x7FFFFFFF) % fTable.Length;

			// Check if we can find the particular key in the hashtable.
			for (Entry entry = fTable[index]; entry != null ; entry = entry.fNext)
			{
				if (entry.keyEquals(key))
				{
					// Return the previous value.
					object previousValue = entry.fValue.getTarget();
					// A fresh weak reference is made; the previous one is dropped rather than
					// retargeted.
					entry.fValue = new WeakReferenceGlue(value);

					// Null when the old value was already collected, the same as a new key.
					return previousValue;
				}
			}

			// We need to add a new entry, so create it first.
			Entry newEntry = new Entry(this, hashCode, key, value, fTable[index], fReferenceQueue);
			fTable[index] = newEntry;
			fCount++;

			if (fCount > (fTable.Length * kLoadFactor))
			{
				// Growth only; this map never shrinks its table.
				rehash();
			}

			return null;
		}

		/// <summary>
		/// Returns a set containing the keys of this hash map.
		/// 
		/// Note that changes in the set are not reflected in the hash map,
		/// and vice-versa.
		/// </summary>
		/// <returns>A set of all the keys</returns>
		public IdentityHashSet keySet()
		{
			purge();

			IdentityHashSet newSet = new IdentityHashSet();
			Entry entry = null;
			for (int i = 0; i < fTable.Length; i++)
			{
				entry = fTable[i];
				while (entry != null)
				{
					// Don't return dead entries.
					Object key = entry.getTarget();
					if (key != null)
					{
						newSet.add(key);
					}

					entry = entry.fNext;
				}
			}

			return newSet;
		}

		/// <summary>
		/// Returns a set of the mappings contained in this hash map.
		/// The type of the entries are java.util.HashMap.Entry.
		/// 
		/// Note that changes in the set are.not reflected in the hash map,
		/// and vice-version.
		/// 
		/// When using this method, take the
		/// 
		///   Example:
		///    for (Iterator i = hashMap.entrySet().iterator(); i.hasNext(); )
		///    {
		///       Map.Entry entry = (Map.Entry)i.next();
		///
		///       Object key = entry.getKey();
		///       Object value = entry.getValue();
		///    }
		/// </summary>
		/// <returns>A set of all the entries</returns>
		public SetGlue entrySet()
		{
			purge();

			SetGlue newSet = new HashSetGlue();
			Entry entry = null;
			for (int i = 0; i < fTable.Length; i++)
			{
				entry = fTable[i];
				while (entry != null)
				{
					// Don't return dead entries.
					Object key = entry.getTarget();
					if (key != null)
					{
						// Entries are shared, not copied; their values are still weak references
						// that may clear later.
						newSet.add(entry);
					}

					entry = entry.fNext;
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
			purge();

			ListGlue newList = new ArrayListGlue(fCount);
			Entry entry = null;
			for (int i = 0; i < fTable.Length; i++)
			{
				entry = fTable[i];
				while (entry != null)
				{
					// Adds the weak reference objects, not the values; callers must read each
					// target and expect null.
					newList.add(entry.fValue);
					entry = entry.fNext;
				}
			}

			return newList;
		}

		/// <summary>
		///  Clears out the hashtable.
		/// </summary>
		public void clear()
		{
			for (int i = 0; i < fTable.Length; i++)
			{
				// The table keeps its current length; entries still queued for dead keys are not
				// in any chain and are skipped by purge.
				fTable[i] = null;
			}

			fCount = 0;
		}

		/// <summary>
		/// This method does not delete current contents of this map.  You
		/// will want to call clear() before calling this if you don't don't
		/// want the previous contents included.
		/// </summary>
		private void rehash()
		{
			// Generate a new table of the desire size.
			Entry[] newTable = new Entry[fTable.Length * 2 + 1];

			// Now we need to transfer the data into the new table.
			Entry e, next;
			for (int i = 0 ; i < fTable.Length ; i++)
			{
				for (e = fTable[i] ; e != null ;  e = next)
				{
					next = e.fNext;
					// Uses the stored hash because the key may already be collected.
					int index = (e.GetHashCode() & 0x7FFFFFFF) % newTable.Length;
					Entry newEntry = newTable[index];
					e.fNext = newEntry;
					newTable[index] = e;
				}
			}

			// Finally, transfer the data into the hashtable.
			fTable = newTable;
		}

		/// <summary>
		/// Removes the key and its value from the hash map.  Since no one holds a
		/// reference to the entry, so it will be garbage-collected if there are no
		/// references to key.  There could be references to the value; therefore,
		/// the value may need to live beyond the removal of the key from the map.
		/// </summary>
		/// <param name="key">The key to remove from the map</param>
		/// <returns>The old value for key, or null if the key did not have a prior mapping.</returns>
		public object remove(object key)
		{
			// Remove all dead entries before computing fTable.length.  This is so the
			// we compute the correct fTable.length (e.g. so we don't try to lookup
			// in a table of different size).
			purge();

			// Compute which index the entry hash key could be somewhere.
			// Compute fTable.length separately as it may have changed due to the purge();
			int hashCode = SystemGlue.identityHashCode(key);
			// Computed after the purge, which unlinks entries but never changes the table length.
			int index = (hashCode & 0x7FFFFFFF) % fTable.Length;

			// Go through the index chain looking for the entry to remove.
			Entry ePrevious = null;
			for (Entry e = fTable[index] ; e != null ;  e = e.fNext)
			{
				if (e.keyEquals(key))
				{
					// Found the key.
					if (ePrevious == null)
					{
						fTable[index] = e.fNext;
					}
					else
					{
						ePrevious.fNext = e.fNext;
					}

					fCount--;

					// Return the old value for the key.
					return e.fValue.getTarget();
				}

				// The current is the next previous.
				ePrevious = e;
			}

			// Return null since we could not find the key in the table.
			return null;
		}

		/// <summary>
		/// Removes all entries that are no longer valid.  A value entry is no
		/// longer valid if the weak reference poiting to the key has been
		/// GC'ed.
		/// </summary>
		private void purge()
		{
			// Only entries whose keys were collected are queued; dead values are reaped by
			// get_Renamed instead.
			Entry ref_Renamed = (Entry) (Object) fReferenceQueue.poll();
			while (ref_Renamed != null)
			{
				purge(ref_Renamed);
				ref_Renamed = (Entry) (Object) fReferenceQueue.poll();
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
		private void purge(Entry entry)
		{
			// First check for quick succeed condition, where the entry at hand is first in the chain.
			int hashCode = entry.GetHashCode();
			// Recomputed with the current length, since a rehash may have moved the entry after it
			// was queued.
			int index = (hashCode & 0x7FFFFFFF) % fTable.Length;

			Entry prevEntry = null;
			for (Entry currEntry = fTable[index]; currEntry != null ; currEntry = currEntry.fNext)
			{
				// Entries already removed are in no chain and are ignored, keeping fCount right.
				if (currEntry == entry)
				{
					if (prevEntry == null)
					{
						fTable[index] = currEntry.fNext;
					}
					else
					{
						prevEntry.fNext = currEntry.fNext;
					}

					fCount--;

					return;
				}

				prevEntry = currEntry;
			}
		}

		/// <summary>
		/// The hash table data.
		/// </summary>
		private Entry[] fTable;

		/// <summary>
		/// Private count of number of entries currently in hash map.
		/// </summary>
		private int fCount;

		/// <summary>
		/// A reference queue that's used to determine when objects are reaped.
		/// </summary>
		private ReferenceQueueGlue fReferenceQueue;

		/// <summary>
		/// A hash map entry.
		/// 
		/// This class uses weak references for the keys, so that they are reclaimed
		/// as soon as there are no references to it outside of this map.
		/// 
		/// The entry itself is the weak reference that is registered with the
		/// reference queue, so a reaped entry can be found and unlinked quickly.
		/// The value is held through a separate weak reference.
		/// </summary>
		public sealed class Entry : WeakReferenceGlue, MapEntryGlue
		{
			/// <summary>
			/// Constructor requires a valid key.
			/// The value can be null.
			/// </summary>
			/// <param name="key">A non-null key</param>
			/// <param name="value">A possibly non-null value</param>
			/// <param name="next">The next entry in the chain</param>
			internal Entry(WeakWeakIdentityHashMap enclosingInstance, int hashCode, Object key, Object value, Entry next, ReferenceQueueGlue queue) : base(key, queue)
			{
				InitBlock(enclosingInstance);

				fHashCode = hashCode;
				// Wrapping the value means the map never keeps it alive on its own.
				fValue = new WeakReferenceGlue(value);
				fNext = next;
			}

			private void InitBlock(WeakWeakIdentityHashMap enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}

			/// <summary>
			/// Return the hash key calculated when the entry was created.  Action is the same
			/// as java.lang.Object.hashCode().
			/// </summary>
			/// <returns>The hash code of this Entry</returns>
			public override int GetHashCode()
			{
				return fHashCode;
			}

			/// <summary>
			/// True if the target key (i.e. provided key) is equivalent to this
			/// Entry's key.
			/// </summary>
			/// <param name="key">A non-null Object</param>
			/// <returns>Whether the targetKey and this key are equivalent</returns>
			internal bool keyEquals(Object key)
			{
				return getTarget() == key;
			}

			/// <summary>
			/// Returns the key for this java.util.Map.Entry.  The key is guaranteed to exist as
			/// the constructor requires a non-null key for the entry to be created.
			/// </summary>
			public Object getKey()
			{
				// java.lang.ref.Reference argues that no methods should get called directly on its
				// subclasses, but ref.get() seems safe here.
				return getTarget();
			}

			/// <summary>
			/// Returns the weak reference holding the value for this Entry.
			/// </summary>
			public Object getValue()
			{
				// Returns the weak reference, not the value; read its target and expect null.
				return fValue;
			}

			/// <summary>
			/// Not supported by this class; the value is left unchanged.
			/// </summary>
			/// <param name="value">The new value you want the associated map entry key to hold</param>
			/// <returns>Always null</returns>
			public Object setValue(Object value)
			{
				// Not supported by this class, but it returns null instead of throwing.
				return null;
			}

			//#################
			// MEMBER VARIABLES
			//#################
			private WeakWeakIdentityHashMap enclosingInstance;
			public WeakWeakIdentityHashMap Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
			}
			/// <summary>
			/// Hash key for this entry.
			/// </summary>
			private int fHashCode;

			/// <summary>
			/// Actual value stored in the hash table.
			/// </summary>
			internal WeakReferenceGlue fValue;

			/// <summary>
			/// Next entry that hash the same hash key.
			/// </summary>
			internal Entry fNext;
		}
	}
}
