/*
 * Keeps a set of objects compared by reference in a chained hash table, with buckets chosen from
 * SystemGlue.identityHashCode. add, remove and contains all compute the bucket index the same way,
 * so a lookup searches the chain the object was inserted into. add grows the table through rehash.
 * rehash relinks the existing Entry nodes into a larger array using their cached hash codes. The
 * nested iterator reads the enclosing set's live table bucket by bucket.
 */
using System;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt
{
	
	public sealed class IdentityHashSet
	{
		private const int kDefaultInitialCapacity = 11;
		private const float kLoadFactor = 0.75F;
		
		private Entry[] fTable;
		private int fCount;
		
		public IdentityHashSet() : this(kDefaultInitialCapacity)
		{
		}
		
		public IdentityHashSet(int initialCapacity)
		{
			// Bucket indices are taken modulo fTable.Length, so the table needs at least one slot.
			if (initialCapacity < 1)
				throw new ArgumentException("Capacity must be positive: " + initialCapacity);
			
			fTable = new Entry[initialCapacity];
			fCount = 0;
		}
		
		public int size()
		{
			return fCount;
		}
		
		public bool add(System.Object value_Renamed)
		{
			int hashcode = SystemGlue.identityHashCode(value_Renamed); // Overridden hashcode might be different from identity hashcode
			// Masking off the sign bit keeps the remainder non-negative. For example, a hash of -1
			// becomes 2147483647, which lands in bucket 1 of an 11-slot table.
			int bucket = ((hashcode & 0x7FFFFFFF) % fTable.Length);
			
			Entry item = fTable[bucket];
			while (item != null)
			{
				// == on System.Object compares references, so a distinct instance whose Equals
				// returns true is still added as a new element.
				if (item.fValue == value_Renamed)
					return false;
				item = item.fNext;
			}
			item = fTable[bucket]; // restore item
			
			// A new entry goes at the head of the chain.
			Entry newEntry = new Entry(hashcode, value_Renamed, item);
			fTable[bucket] = newEntry;
			fCount++;
			
			// With the default 11 slots and the 0.75 load factor, the ninth add (9 > 8.25) grows
			// the table to 23 slots.
			if (fCount > (fTable.Length * kLoadFactor))
				rehash();
			
			return true;
		}
		
		public bool remove(System.Object value_Renamed)
		{
			int hashcode = SystemGlue.identityHashCode(value_Renamed);
			int bucket = ((hashcode & 0x7FFFFFFF) % fTable.Length);
			
			Entry prev = null;
			
			for (Entry item = fTable[bucket]; item != null; item = item.fNext)
			{
				if (item.fValue == value_Renamed)
				{
					// The first entry of a chain has no predecessor, so the bucket slot itself is
					// repointed past it.
					if (prev == null)
					{
						fTable[bucket] = item.fNext;
					}
					else
					{
						prev.fNext = item.fNext;
					}
					
					fCount--;
					
					return true;
				}
				
				prev = item;
			}
			
			return false;
		}
		
		public bool contains(System.Object value_Renamed)
		{
			int hashcode = SystemGlue.identityHashCode(value_Renamed);
			int bucket = ((hashcode & 0x7FFFFFFF) % fTable.Length);
			
			for (Entry item = fTable[bucket]; item != null; item = item.fNext)
			{
				if (item.fValue == value_Renamed)
					return true;
			}
			
			return false;
		}
		
		private void rehash()
		{
			// The new length is twice the old plus one. Each entry's stored fHashcode is reused,
			// so no hash is computed again.
			Entry[] newTable = new Entry[fTable.Length * 2 + 1];
			
			// iterate the old HT elements
			for (int i = 0; i < fTable.Length; i++)
			{
				for (Entry item = fTable[i], nextItem = null; item != null; item = nextItem)
				{
					// fNext is saved first because the lines below overwrite it when the entry is
					// linked into its new chain.
					nextItem = item.fNext;
					
					int bucket = ((item.fHashcode & 0x7FFFFFFF) % newTable.Length);
					Entry e = newTable[bucket];
					
					// insert into new ht
					item.fNext = e;
					newTable[bucket] = item;
				}
			}
			
			fTable = newTable;
		}
		
		public IteratorGlue iterator()
		{
			return new IdentityHashSetIterator(this);
		}

		private class IdentityHashSetIterator : IteratorGlue
		{
			public IdentityHashSetIterator(IdentityHashSet enclosingInstance)
			{
				InitBlock(enclosingInstance);
			}
			private void  InitBlock(IdentityHashSet enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			private IdentityHashSet enclosingInstance;
			public IdentityHashSet Enclosing_Instance
			{
				get
				{
					return enclosingInstance;
				}
				
			}
			private int currentPos = 0;
			private IdentityHashSet.Entry lastEntry = null;
			private int visited = 0;
			public bool hasNext()
			{
				// Iteration stops once visited reaches size(), so empty buckets after the last
				// element are not scanned.
				return visited < Enclosing_Instance.size() && (currentPos < Enclosing_Instance.fTable.Length || (lastEntry != null && lastEntry.fNext != null));
			}
			
			public object next()
			{
				if (!hasNext())
				{
					throw new System.ArgumentOutOfRangeException();
				}
				
				Entry e = null;
				// The iterator follows the current chain before moving on to the next bucket
				// through currentPos.
				if (lastEntry != null)
					e = lastEntry.fNext;
				while (e == null && currentPos < Enclosing_Instance.fTable.Length)
				{
					// this is the first iteration or the end of a bucket
					e = Enclosing_Instance.fTable[currentPos];
					currentPos++;
				}
				if (e != null)
				{
					lastEntry = e;
					visited++;
					return e.fValue;
				}
				
				// should have returned the last elem by now
				throw new System.SystemException("Logic Error");
			}
			
			public void  remove()
			{
			}
		}
		
		private sealed class Entry
		{
			internal int fHashcode;
			internal System.Object fValue;
			
			internal Entry fNext;
			
			internal Entry(int hashcode, System.Object value_Renamed, Entry next)
			{
				fHashcode = hashcode;
				fValue = value_Renamed;
				fNext = next;
			}
		}
	}
}
