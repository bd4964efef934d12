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
	/// </summary>
	public class CanonicalObjectPool
	{
		private void  InitBlock()
		{
			// The table length is always a power of two, so the mask keeps only the low hash bits.
			// A negative hash code still yields an index within range.
			fIndexMask = (1 << fEntryShiftSize) - 1;
		}
		
		private class Entry : WeakReferenceGlue
		{
			public Entry(System.Object ref_Renamed) : base(ref_Renamed)
			{
			}

		    public virtual Entry getNext()
			{
				return fNext;
			}

		    public virtual void  setNext(Entry next)
			{
				fNext = next;
			}
			
			private Entry fNext;
		}
		
		
		public CanonicalObjectPool()
		{
			InitBlock();
			fEntries = new Entry[1 << fEntryShiftSize];
		}
		
		/// <summary>
		/// Dead entries are dropped during the rehash. Live nodes are relinked, not copied.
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
						var hashcode = object_Renamed.GetHashCode();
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
				var entry = fEntries[i];   // entry pointer
				Entry previous = null; // previous entry pointer
				while (entry != null)
				{  // along the chain
					if (entry.getTarget() == null)
					{
						// entry is empty, remove it and point previous.
						// If there was no previous, then make table point to next
						// else have previous point to entry.next.
						// In both cases advance entry
						entry = entry.getNext();
						if (previous == null)
						{
							fEntries[i] = entry;
						}
						else
						{
							previous.setNext(entry);
						}
						fCount--;
					}
					else
					{
						previous = entry;
						entry = entry.getNext();
					}
				}
			}
		}
		
        /// <summary>getCanonicalObject.
		/// 
		/// Go through the entries in the hashcode bucket.  Compare the
		/// object with every entry which has not been GC'd.  If equal return the
		/// canonical object.  Otherwise insert a new canonical object from
		/// the parameter into the pool at the end of the bucket.
		/// </summary>
		/// <param name="inputObject">the hashed object asking for canonical representation</param>
		public virtual System.Object getCanonicalObject(System.Object inputObject)
		{
			// A null input throws NullReferenceException here, before the lock is taken.
			var hashcode = inputObject.GetHashCode();
			var index = hashcode & fIndexMask;
			
			lock (this)
			{
				// first entry in hashcode bucket
				var entry = fEntries[index];
				Entry previous = null;
				// Dead entries met along the way are unlinked, so lookups also prune the bucket.
				while (entry != null)
				{
					// The target is read once into a local so it cannot be collected between the
					// null check and the comparison.
					var object_Renamed = entry.getTarget();
					
					// if object has been garbage collected, remove it
					// from the pool.
					if (object_Renamed == null)
					{
						// entry empty, remove it and point previous.
						entry = entry.getNext();
						if (previous == null)
						{
							fEntries[index] = entry;
						}
						else
						{
							previous.setNext(entry);
						}
						fCount--;
					}
					else if (object_Renamed.GetHashCode() == hashcode && object_Renamed.Equals(inputObject))
					{
						return object_Renamed;
					}
					else
					{
						previous = entry;
						entry = entry.getNext();
					}
				}
				
				// insert provided object into the bucket
				var newEntry = new Entry(inputObject);
				// New entries go at the head of the bucket chain.
				newEntry.setNext(fEntries[index]);
				fEntries[index] = newEntry;
				
				// if the pool is average 4 deep
				// let's quadruple the table
				fCount++;
				// Example: with 4 buckets (mask 3), this fires when fCount reaches 16, since 16 >>
				// 2 = 4 > 3. The bucket count then becomes 8.
				if ((fCount >> 2) > fIndexMask)
				{
					growTable();
				}
				
				// clean the table periodically
				if ((fCleanEntries++ & ((fIndexMask << 3) | 0x07)) == ((fIndexMask << 3) | 0x07))
				{
					// (fIndexMask << 3) | 7 equals 8 × bucket count − 1, so a full sweep runs once
					// every 8 × bucket count inserts. With 4 buckets, that is every 32 inserts.
					cleanEntries();
				}
			}

		    // When no equal live object is in the pool, the input itself becomes canonical and is
		    // returned.
		    return inputObject;
        }
		
		/// <summary>return an array of all the canonical objects in the pool.</summary>
		/// <param name="returnArray">an array to fill with the pool of objects.  If it's
		/// too small, we'll create a new array of the right length.
		/// 
		/// </param>
		/// <returns> an array of length "size" of the objects in the pool</returns>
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
		
		// the pool of String canonical objects.
		private static readonly CanonicalObjectPool sStringPool = new CanonicalObjectPool();

	    /// <summary>
	    /// All callers share one static string pool.
	    /// </summary>
	    public static System.String getCanonicalString(System.String s)
		{
			return (System.String) sStringPool.getCanonicalObject(s);
		}
		
		// Hash buckets for the pool.  Each hash bucket is a linked-list
		// of entries hanging off the bucket.
		private Entry[] fEntries;
		private int fIndexMask;
		private int fCleanEntries; // used to find when to clean entries
		/// <summary>
		/// fCount drops only when a dead entry is unlinked, so it can still include entries whose
		/// targets were already collected.
		/// </summary>
		private int fCount; // the number of non-empty entries in the pool
		private int fEntryShiftSize = 2; // the size of the entry table is (1 << fEntryShiftSize)
	}
}
