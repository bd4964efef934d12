using System;
using System.Text;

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
	public sealed class WeakIdentityHashMapForDotnet
	{
		/// <summary>
		/// Prime-sized default; a table shrunk by put never goes below this size.
		/// </summary>
		private const int kDefaultInitialCapacity = 11;
		/// <summary>
		/// Growth starts once the count exceeds this fraction of the table length, e.g. 9 entries
		/// in 11 slots (9 &gt; 8.25).
		/// </summary>
		private const float kLoadFactor = 0.75f;

		/// <summary>
		/// True if we should prevent the table from being rehashed to a smaller size.
		/// 
		/// In a shrink inhibited state, we prevent reducing the table size when
		/// we do a rehash() unless we get to some specific lower limit that will
		/// prevent rehash() thrashing.  We set isRehashToReduceAllowed=false
		/// when we do a rehash so that the map will not reduce in size when puts()
		/// call rehash().  isRehashToReduceAllowed is reset with each get or remove
		/// in case there are delays between puts(), where one might would want
		/// the rehash table to the be reduced.
		/// 
		/// This fix was originally to fix a memory leak problem in which the
		/// WeakIdentityHashMapForDotnet's table was not shrinking in size after puts,
		/// but after a later get or remove the table would shrink.  This memory
		/// leak problem was a large leak that was causing the VM to exceed the system
		/// physical memory on a system that was performing a needed task.
		/// </summary>
		private volatile bool isRehashToReduceAllowed = false;


		/// <summary>
		/// Constructs a new, empty identity hash map with a default capacity.
		/// </summary>
		public WeakIdentityHashMapForDotnet() : this(kDefaultInitialCapacity)
		{
		}

		/// <summary>
		/// Constructs a new, empty identity hash map with a specified capacity.
		/// </summary>
		/// <param name="initialCapacity">The initial capacity of the hash map.</param>
		public WeakIdentityHashMapForDotnet(int initialCapacity) 
		{ 
			// Zero would make every index computation divide by zero, so it is refused here.
			if (initialCapacity < 1)
			{
				throw new System.ArgumentException("Capacity must be positive: " + initialCapacity);
			}

			// Create the hash table with the desired capacity.
			fTable = new Entry[initialCapacity];
			fCount = 0;
		}

		/// <summary>
		/// Returns the number of keys in the map.
		/// </summary>
		public int size()
		{
			// Entries whose keys were collected are still counted until purged, so the count is
			// only current after this pass.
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
			// Null keys are refused because a collected key also reads as null and would match
			// dead entries.
			if (key == null)
			{
				throw new NullReferenceException();
			}

			// Find the chain the key belongs to.
			int hashCode = SystemGlue.identityHashCode(key);
			// Masking off the sign bit keeps the modulo result in 0..Length-1 even for negative
			// identity hashes.
			int index = (hashCode & 0x7FFFFFFF) % fTable.Length;
			// This lookup does not purge, so dead entries stay in the chain; keyEquals never
			// matches them because the live key is non-null.
			for (Entry entry = fTable[index]; entry != null ; entry = entry.fNext)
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
		/// <param name="key">The Key</param>
		/// <param name="value">The value to map to the key</param>
		/// <returns>The previous value, or null if no previous mapping existed.</returns>
		public object put(object key, object value)
		{
			// Null keys and values are both refused, so a null result from get_Renamed always
			// means "no mapping".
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
			// The index must be computed against the current table length; any rehash below moves
			// entries to new slots.
			int index = (hashCode & 0x7FFFFFFF) % fTable.Length;

			// Check if we can find the particular key in the hashtable.
			for (Entry entry = fTable[index]; entry != null ; entry = entry.fNext)
			{
				// Existing key: the value is replaced in place and the count and table size are
				// left unchanged.
				if (entry.keyEquals(key))
				{
					// Return the previous value since it never changes even though mapping.
					object previousValue = entry.fValue;
					entry.fValue = value;

					return previousValue;
				}
			}

			// We need to add a new entry, so create it first.
			Entry newEntry = new Entry(hashCode, key, value, fTable[index]);
			// New entries go at the head of the chain, so insertion is constant time regardless of
			// chain length.
			fTable[index] = newEntry;
			fCount++;

			// See if we need to rehash the table.
			int rehashReductionSize = fTable.Length / 4;
			// Purging is only worth its full-table scan when the map is about to grow; dead
			// entries may bring the count back under the limit.
			if (fCount > (fTable.Length * kLoadFactor))
			{
				// Purge the table.  This should work because we check the table length
				// after the purge to see if we really need to rehash.
				purge();
			}

			// Check again since fCount could change due to the purge which
			// is why we can't store the result of fCount > (int)(fTable.length*kLoadFactor).
			if (fCount > (fTable.Length * kLoadFactor))
			{
				// We actually need to rehash.
				isRehashToReduceAllowed = true;
				// Growth re-enables shrinking, so a later put that finds the map mostly empty can
				// reduce it again.
				rehash();
			}
			else if (isRehashToReduceAllowed && (fCount < rehashReductionSize))
			{
				// We only want to shrink down to the defaults since they are a good size.
				if (rehashReductionSize > kDefaultInitialCapacity)
				{
					// Shrinks to a quarter of the current length, e.g. a 95-slot table holding
					// fewer than 23 entries becomes 23 slots.
					rehash(rehashReductionSize);
				}
				else
				{
					// A quarter of the table would be at most 11, so the default size is the
					// floor.
					rehash(kDefaultInitialCapacity);
				}

				// Shrinking is allowed once per growth, which stops repeated puts from shrinking
				// and regrowing the table back and forth.
				isRehashToReduceAllowed = false;
			}

			// A new key always returns null; only the replace branch above returns an old value.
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
			// Dead entries are dropped first so the snapshot holds only keys alive at that moment.
			purge();

			IdentityHashSet newSet = new IdentityHashSet();
			Entry entry = null;
			for (int i = 0; i < fTable.Length; i++)
			{
				entry = fTable[i];
				while (entry != null)
				{
					// Don't return keys that have been reclaimed.
					Object key = entry.getTarget();
					// A key can still be collected between the purge and this read, so null is
					// checked again here.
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
					// Don't return entries that have been reclaimed.
					Object key = entry.getTarget();
					if (key != null)
					{
						// The entry objects themselves are shared, so a later put on the same key
						// changes the value seen through this set.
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

			// fCount is only a capacity hint; values of entries whose keys die after the purge are
			// still copied.
			ListGlue newList = new ArrayListGlue(fCount);
			Entry entry = null;
			for (int i = 0; i < fTable.Length; i++)
			{
				entry = fTable[i];
				while (entry != null)
				{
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
			// The table keeps its current length; only the chains are dropped.
			for (int i = 0; i < fTable.Length; i++)
			{
				fTable[i] = null;
			}

			fCount = 0;
		}

		public override String ToString()
		{
			purge();

			StringBuilder sb = new StringBuilder("[WIHM: {");
			Entry entry = null;
			for (int i = 0; i < fTable.Length; i++)
			{
				entry = fTable[i];
				while (entry != null)
				{
					// A key collected after the purge appends as an empty text.
					sb.Append(entry.getTarget());
					sb.Append(":");
					sb.Append(entry.fValue);
					sb.Append(",");
					entry = entry.fNext;
				}
			}
			sb.Append("}]");

			return sb.ToString();
		}

		/// <summary>
		/// This method does not delete current contents of this map.  You
		/// will want to call clear() before calling this if you don't don't
		/// want the previous contents included.
		/// </summary>
		private void rehash()
		{
			// Doubles plus one, e.g. 11 -> 23 -> 47, keeping the length odd for the modulo index.
			rehash(fTable.Length * 2 + 1);
		}

		private void rehash(int size)
		{
			// Generate a new table of the desire size.
			Entry[] newTable = new Entry[size];

			// Now we need to transfer the data into the new table.
			Entry e, next;
			for (int i = 0 ; i < fTable.Length ; i++)
			{
				for (e = fTable[i] ; e != null ;  e = next)
				{
					next = e.fNext;
					// The hash stored at insertion is reused because the key itself may already be
					// collected.
					int index = (e.GetHashCode() & 0x7FFFFFFF) % newTable.Length;
					Entry newEntry = newTable[index];
					// Entries are relinked rather than copied, which reverses their order within
					// each chain.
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

					// Without this decrement the count would keep counting removed keys and
					// trigger growth too early.
					fCount--;

					// Return the old value for the key.
					return e.fValue;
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
			// Quick check first since most entries are valid.
			for (int i = 0 ; i < fTable.Length ; i++)
			{
				// Each chain is walked in full because this map has no reference queue to report
				// only the dead entries.
				Entry entry = fTable[i];
				if (entry != null)
				{
					// Need at least here the nextr since we may call purge() and delete entry.
					Entry nextEntry = null;
					do
					{
						// The next link is read first; purge(entry) unlinks the current one.
						nextEntry = entry.fNext;

						// If the weak reference is gone, then purge the entry.
						if (entry.getTarget() == null)
						{
							// Each call rescans the chain from its head to find the predecessor,
							// so many dead entries in one chain cost quadratic time.
							purge(entry);
						}

						entry = nextEntry;
					} while (nextEntry != null);
				}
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
			// The entry's stored hash leads back to the same slot it was inserted into under the
			// current table length.
			int index = (hashCode & 0x7FFFFFFF) % fTable.Length;

			Entry prevEntry = null;
			for (Entry currEntry = fTable[index]; currEntry != null ; currEntry = currEntry.fNext)
			{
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
		/// A hash map entry.
		/// 
		/// This class uses weak references for the keys, so that they are reclaimed
		/// as soon as there are no references to it outside of this map.
		/// </summary>
		public sealed class Entry : WeakReferenceGlue
		{
			/// <summary>
			/// Constructor requires a valid key.
			/// The value can be null.
			/// </summary>
			/// <param name="key">A non-null key</param>
			/// <param name="value">A possibly non-null value</param>
			/// <param name="next">The next entry in the chain</param>
			internal Entry(int hashCode, Object key, Object value, Entry next) : base(key)
			{
				// Kept because the key is held weakly and may be gone when the entry must be
				// rehashed or unlinked.
				fHashCode = hashCode;
				fValue = value;
				fNext = next;
			}

			/// <summary>
			/// Return the hash key calculated when the entry was created.  Action is the same
			/// as java.lang.Object.hashCode().
			/// </summary>
			/// <returns>The hash code of this Entry</returns>
			public override int GetHashCode()
			{
				// Returns the stored identity hash, so entries rehash the same way after their
				// keys are collected.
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
				// Reference comparison only; a collected key reads as null and never equals a
				// non-null argument.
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
			/// Returns the value for this Entry.  If the value returned is null then either
			/// the value was set to null or it was never set (new versions of the java.util.HashMap
			/// do not allow null values or null keys).  This class follows the java convention and it a
			/// bit faster by not throwing a NullReferenceException.  Use getKey() to test
			/// if the key exists if you are unsure whether a null will or will not be returned
			/// as a value.
			/// </summary>
			public Object getValue()
			{
				// Values are held strongly, so a value that refers back to its key keeps the key
				// alive.
				return fValue;
			}

			//#################
			// MEMBER VARIABLES
			//#################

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
	}
}
