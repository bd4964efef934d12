using System;
using com.melsabex.dotnetglue.java.lang.reference;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt
{
	/// <summary>CanonicalObjectPool is a generic pool of objects to save space.
	/// 
	/// It stores only one canonical representation of an equal object which
	/// allows subsequent objects to refer to that canonical representation.
	/// 
	/// It stores weak references in the pool so an object is only kept
	/// alive if it's referenced elsewhere.  If the canonical representation goes
	/// away then subsequent equal objects will replace it.
	/// 
	/// This class stores a key alongside each weakly referenced object,
	/// so this class uses more storage than the CanonicalObjectPool.
	/// </summary>
	public class CanonicalObjectPoolWithKey
	{
		/// <summary>
		/// The table length is always a power of two, so the mask keeps only the low bits of the
		/// key's hash code, and a negative hash still lands within range.
		/// </summary>
		private void  InitBlock()
		{
			fIndexMask = (1 << fEntryShiftSize) - 1;
		}

	    /// <summary>
	    /// Holds its key strongly and its value weakly. The entry counts as dead once the value is
	    /// collected, regardless of the key.
	    /// </summary>
	    private class Entry : WeakReferenceGlue
		{
			public Entry(System.Object key, System.Object ref_Renamed) : base(ref_Renamed)
			{
				fKey = key;
			}

		    public virtual Entry getNext()
			{
				return fNext;
			}

		    public virtual System.Object getKey()
			{
				return fKey;
			}

		    public virtual void  setNext(Entry next)
			{
				fNext = next;
			}
			
			private System.Object fKey;
			private Entry fNext;
		}
		
		
		public CanonicalObjectPoolWithKey()
		{
			InitBlock();
			fEntries = new Entry[1 << fEntryShiftSize];
		}
		
		/// <summary>
		/// Rehashes on the key's hash code, matching the lookup in getCanonicalObjectInternal.
		/// Hashing the value instead would leave entries in buckets where lookups never search.
		/// </summary>
		private void  growTable()
		{
			// this increases the table size by four times
			fEntryShiftSize++;
			fIndexMask = (1 << fEntryShiftSize) - 1;
			var oldEntries = fEntries;
			fEntries = new Entry[1 << fEntryShiftSize];
			
			// rehash all entries
			for (var i = 0; i < oldEntries.Length; i++)
			{
				for (var entry = oldEntries[i]; entry != null;)
				{
					// The next pointer is saved first because setNext below overwrites it.
					var nextEntry = entry.getNext();
					
					// if canonical object has been garbage-collected then
					// don't inclue this entry
					var object_Renamed = entry.getTarget();
					if (object_Renamed != null)
					{
						var hashcode = entry.getKey().GetHashCode();
						var index = hashcode & fIndexMask;
						entry.setNext(fEntries[index]);
						fEntries[index] = entry;
					}
					else
					{
						fCount--;
					}
					entry = nextEntry;
				}
			}
		}
		
		/// <summary>Go through the entries in the pool, removing entries whose
		/// canonical objects have been garbage collected.
		/// 
		/// Called periodically from getCanonicalObject.
		/// </summary>
		private void  cleanEntries()
		{   // for each bucket
			for (var i = 0; i < fEntries.Length; i++)
			{
				Entry previous = null; // previous entry pointer
				var entry = fEntries[i];   // entry pointer
				while (entry != null)
				{  // along the chain
					if (entry.getTarget() == null)
					{
						// purgeEntry returns the next node and previous stays put, because the
						// removed node is no longer in the chain.
						entry = purgeEntry(i, previous, entry);
					}
					else
					{
						previous = entry;
						entry = entry.getNext();
					}
				}
			}
		}
		
		/// <summary>
		/// Sweeps first so the count excludes values collected before the call. A later collection
		/// can still lower it.
		/// </summary>
		public virtual int size()
		{
			cleanEntries();
			return fCount;
		}
		
		/// <summary>getCanonicalObject.
		/// 
		/// Go through the entries in the hashcode bucket.  Compare the
		/// object with every entry which has not been GC'd.  If equal return the
		/// canonical object.  Otherwise return null.
		/// </summary>
		public virtual System.Object getCanonicalObject(System.Object key)
		{
			// This is a lookup only. With a null value nothing is inserted, and a miss returns
			// null.
			return getCanonicalObjectInternal(key, null);
		}
		
		/// <summary>getCanonicalObject.
		/// 
		/// Go through the entries in the hashcode bucket.  Compare the
		/// object with every entry which has not been GC'd.  If equal return the
		/// canonical object.  Otherwise insert a new canonical object from
		/// the parameter into the pool at the end of the bucket.
		/// </summary>
		/// <param name="key">the key object</param>
		/// <param name="value_Renamed">the value object which is inserted in the pool if there is no entry with an equal key in the pool.</param>
		public virtual System.Object getCanonicalObject(System.Object key, System.Object value_Renamed)
		{
            return getCanonicalObjectInternal(key, value_Renamed);
        }
		
		/// <summary>getCanonicalObjectWrapper.
        /// </summary>
		/// <param name="key">the key object</param>
		public virtual KeyValueWrapper getCanonicalObjectWrapper(System.Object key)
		{
			return getCanonicalObjectWrapperInternal(key, null);
		}
		
		/// <summary>getCanonicalObjectWrapper.
		/// Go through the entries in the hashcode bucket.  Compare the
		/// object with every entry which has not been GC'd.  If equal return a
		/// wrapped pair of the key with the canonical object.
		/// Otherwise insert a new canonical object from
		/// the parameter into the pool at the end of the bucket, then return
        /// a wrapped pair of the object with the new canonical object.
		/// </summary>
		/// <param name="key">the key object</param>
		/// <param name="value_Renamed">the value object which is inserted in the pool if there is no entry with an equal key in the pool.</param>
		public virtual KeyValueWrapper getCanonicalObjectWrapper(System.Object key, System.Object value_Renamed)
		{
			return getCanonicalObjectWrapperInternal(key, value_Renamed);
		}
		
		/// <summary>
		/// No method in this class takes a lock, so concurrent callers must coordinate access
		/// themselves.
		/// </summary>
		private System.Object getCanonicalObjectInternal(System.Object key, System.Object value_Renamed)
		{
			// A null key throws NullReferenceException here.
			var hashcode = key.GetHashCode();
			var index = hashcode & fIndexMask;
			Entry previous = null; // previous entry pointer
			
			// first entry in hashcode bucket
			var entry = fEntries[index];
			while (entry != null)
			{
				// The value is read once into a local so it stays reachable between the null check
				// and its return.
				var object_Renamed = entry.getTarget();
				
				// if object has been garbage collected, remove it
				// from the pool.
				if (object_Renamed == null)
				{
					entry = purgeEntry(index, previous, entry);
				}
				else
				{
					var key2 = entry.getKey();
					// Hash codes are compared before Equals as a cheap filter.
					if (key2.GetHashCode() == hashcode && key2.Equals(key))
					{
						return object_Renamed;
					}
					previous = entry;
					entry = entry.getNext();
				}
			}

		    // if the caller didn't give us a new value to insert into
		    // the bucket, tell them that the search failed.
		    if (value_Renamed == null)
		    {
		        return null;
		    }

		    // insert provided object into the bucket
		    var newEntry = new Entry(key, value_Renamed);
		    newEntry.setNext(fEntries[index]);
		    fEntries[index] = newEntry;
		    
		    // if the pool is average 4 deep
		    // let's quadruple the table
		    fCount++;
		    // Example: 4 buckets (mask 3) grow to 8 when fCount reaches 16, since 16 >> 2 = 4 > 3.
		    if ((fCount >> 2) > fIndexMask)
		    {
		        growTable();
		    }
		    
		    // clean the table periodically
		    if ((fCleanEntries++ & ((fIndexMask << 3) | 0x07)) == ((fIndexMask << 3) | 0x07))
		    {
		        // Fires once every 8 × bucket count inserts, for example every 32 inserts with 4
		        // buckets.
		        cleanEntries();
            }

            // On insertion, the caller's value becomes canonical and is returned.
            return value_Renamed;
        }

	    /// <summary>
	    /// Unlinks a dead entry from bucket index and returns its successor. prior is null when the
	    /// entry heads the bucket.
	    /// </summary>
	    private Entry purgeEntry(int index, Entry prior, Entry entry)
		{
			// entry is empty, remove it and point previous.
			// If there was no previous, then make table point to next
			// else have previous point to entry.next.
			// In both cases advance entry
			entry = entry.getNext();
			if (prior == null)
			{
				fEntries[index] = entry;
			}
			else
			{
				prior.setNext(entry);
			}
			fCount--;
	        return entry;
	    }
		
		private KeyValueWrapper getCanonicalObjectWrapperInternal(System.Object key, System.Object value_Renamed)
		{
			// Goes through the virtual public overload, so a subclass override also changes this
			// path. The wrapper pairs the caller's key, not the stored equal key, with the
			// canonical value.
			var object_Renamed = getCanonicalObject(key, value_Renamed);
			if (object_Renamed != null)
				return new KeyValueWrapper(key, object_Renamed);
			else
				return null;
		}
		
		/// <summary>return an array of all the canonical objects in the pool.</summary>
		/// <param name="returnArray">an array to fill with the pool of objects.  If it's
		/// too small, we'll create a new array of the right length.
		/// </param>
		public virtual System.Object[] toArray(System.Object[] returnArray)
		{
			// Cleared references are skipped, so the result can be shorter than fCount.
			var list = new ArrayListGlue(fCount);
			
			// copy all the entries
			for (var i = 0; i < fEntries.Length; i++)
			{
				for (var entry = fEntries[i]; entry != null; entry = entry.getNext())
				{
					var object_Renamed = entry.getTarget();
					if (object_Renamed != null)
					{
						list.add(object_Renamed);
					}
				}
			}
			return list.toArray(returnArray);
		}
		
		/// <summary>return an array of all the canonical objects in the pool that pass the provided filter.</summary>
		/// <param name="filter">to select only the objects we are interested in.</param>
		/// <param name="returnArray">an array to fill with the pool of objects.  If it's
		/// too small, we'll create a new array of the right length.
		/// </param>
		public virtual System.Object[] toArray(IObjectFilter filter, System.Object[] returnArray)
		{
			var list = new ArrayListGlue(fCount);
			
			// copy all the entries
			for (var i = 0; i < fEntries.Length; i++)
			{
				for (var entry = fEntries[i]; entry != null; entry = entry.getNext())
				{
					var object_Renamed = entry.getTarget();
					// The filter is consulted only for live objects. A null filter throws once a
					// live object is found.
					if ((object_Renamed != null) && (filter.matches(object_Renamed)))
					{
						list.add(object_Renamed);
					}
				}
			}
			return list.toArray(returnArray);
		}
		
		// Hash buckets for the pool.  Each hash bucket is a linked-list
		// of entries hanging off the bucket.
		private Entry[] fEntries;
		private int fIndexMask;
		private int fCleanEntries; // used to find when to clean entries
		private int fCount; // the number of non-empty entries in the pool
		private int fEntryShiftSize = 2; // the size of the entry table is (1 << fEntryShiftSize)
	}
}
