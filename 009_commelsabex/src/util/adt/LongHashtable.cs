using System;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt
{
	/// <summary>A Long adapted Hashtable</summary>
	public sealed class LongHashtable
	{
		
		/// <summary>
		/// Chain node; fKey holds the caller's key plus one, not the raw key.
		/// </summary>
		internal sealed class Entry
		{
			
			internal long fKey;
			internal System.Object fValue;
			
			internal Entry fNext;
			
			internal Entry(long key, System.Object val, Entry next)
			{
				this.fKey = key;
				this.fValue = val;
				this.fNext = next;
			}
		}
		
		private Entry[] fTable;
		private int fCount;
		private const int kDefaultInitialCapacity = 11;
		/// <summary>
		/// With a load factor of 1.0 the table grows only once the item count exceeds the bucket
		/// count.
		/// </summary>
		private const float kLoadFactor = 1.0F;
		private sealed class HashtableEnumerator : EnumerationGlue
		{
			private object tempAuxObj = null;
			internal int fIndex;
			internal Entry[] fTableSnapshot;
			internal Entry fEntry;
			public bool MoveNext()
			{
				bool bMore = hasMoreElements();
				if (bMore)
					tempAuxObj = nextElement();
				return bMore;
			}
			public void Reset()
			{
				tempAuxObj = null;
			}
			public object Current
			{
				get { return tempAuxObj; }
			}
			internal HashtableEnumerator(Entry[] table)
			{
				fTableSnapshot = table;
				// Walks buckets from the last one down, reading the same array reference that
				// existed when the enumerator was created.
				fIndex = table.Length;
			}
			public bool hasMoreElements()
			{
				if (fEntry != null)
				{
					return true;
				}
				while (fIndex-- > 0)
				{
					if ((fEntry = fTableSnapshot[fIndex]) != null)
					{
						return true;
					}
				}
				return false;
			}
			
			public object nextElement()
			{
				if (fEntry == null)
				{
					while ((--fIndex >= 0) && ((fEntry = fTableSnapshot[fIndex]) == null))
						;
					//intentional empty loop.
				}
				if (fEntry != null)
				{
					Entry e = fEntry;
					fEntry = e.fNext;
					return e.fValue;
				}
				throw new ArgumentOutOfRangeException("HashtableEnumerator");
			}
		}
		
		public LongHashtable() : this(kDefaultInitialCapacity)
		{
		}
		
		public LongHashtable(int initialCapacity)
		{
			if (initialCapacity < 1)
				throw new ArgumentException("Capacity must be positive: " + initialCapacity);
			
			fCount = 0;
			fTable = new Entry[initialCapacity];
		}
		
		public int getSize()
		{
			lock (this)
				return fCount;
		}
		
		public void put(long key, System.Object value_Renamed)
		{
			lock (this)
			{
				// Every stored key is shifted by one, so get_Renamed must apply the same shift;
				// long.MaxValue wraps around to long.MinValue.
				key++;//integere can be initiated with 0 .. this offset takes care of any mixups
				// Only the low 31 bits of the shifted key choose the bucket, so keys that differ
				// only in their upper 33 bits share a chain.
				int bucket = (int) ((key & 0x7FFFFFFF)% fTable.Length);
				
				Entry item = fTable[bucket];
				while (item != null)
				{
					if (item.fKey == key)
					{
						//we found an existing entry! change its value
						item.fValue = value_Renamed;
						return ;
					}
					item = item.fNext;
				}
				item = fTable[bucket]; // restore item
				
				//add it here manually since put is called when object accessed
				Entry entry = new Entry(key, value_Renamed, item);
				fTable[bucket] = entry;
				fCount++;
				
				//does a len check for us
				if (fCount > (fTable.Length * kLoadFactor))
					rehash();
				
				return ;
			}
		}
		
		public System.Object get_Renamed(long key)
		{
			key++;//integere can be initiated with 0 .. this offset takes care of any mixups
			Entry[] table = fTable; //local
			
			int bucket = (int) ((key & 0x7FFFFFFF)% table.Length);
			
			// The shifted key is 0 only when the caller passed -1, and only that case takes the
			// lock.
			if (key == 0)
			{
				//0 cannot be tested inside .. it could overlap just like normal values
				lock (this)
				{
					for (Entry entry = table[bucket]; entry != null; entry = entry.fNext)
						if (entry.fKey == key)
							return entry.fValue;
				}
			}
			else
			{
				for (Entry entry = table[bucket]; entry != null; entry = entry.fNext)
					if (entry.fKey == key)
						return entry.fValue;
			}
			
			return null;
		}
		
		private void  rehash()
		{
			Entry[] newTable = new Entry[fTable.Length * 2 + 1];
			
			// iterate the old HT elements
			for (int i = 0; i < fTable.Length; i++)
			{
				for (Entry item = fTable[i], nextItem = null; item != null; item = nextItem)
				{
					nextItem = item.fNext; // can't forget that, yeah!
					//determine new bucket
					int bucket = (int) ((item.fKey & 0x7FFFFFFF) % newTable.Length);
					
					// preserve entry by placing it at the top of the list
					Entry e = newTable[bucket];
					
					// insert into new ht
					newTable[bucket] = new Entry(item.fKey, item.fValue, e);
				}
			}
			
			fTable = newTable;
		}
		
		//this is only used externally by the global cntr stats
		public EnumerationGlue elements()
		{
			lock (this)
				return new HashtableEnumerator(fTable);
		}
	}
}
