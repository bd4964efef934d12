using System;
using System.Collections.Generic;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// A hash map, as java.util.HashMap: keys compared with Equals and GetHashCode, one null key and
	/// null values allowed, not synchronized, no order promised. entrySet, keySet and values are views:
	/// removing through them or their iterators removes from the map, and an entry's setValue writes
	/// through. Their iterators walk a copy taken when the iterator is made, so changing the map while
	/// iterating never throws, and the iteration does not see the change. Clone is a shallow copy.
	/// </summary>
	[Serializable]
	public class HashMapGlue : AbstractMapGlue, ICloneable
	{
		/// <summary>
		/// The entries of the non-null keys.
		/// </summary>
		private Dictionary<Object, Entry> fTable;

		/// <summary>
		/// The entry of the null key, which fTable rejects; null when there is none.
		/// </summary>
		private Entry fNullEntry;

		public HashMapGlue()
		{
			fTable = new Dictionary<Object, Entry>();
		}

		/// <summary>
		/// A negative capacity throws ArgumentOutOfRangeException.
		/// </summary>
		public HashMapGlue(int initialCapacity)
		{
			fTable = new Dictionary<Object, Entry>(initialCapacity);
		}

		/// <summary>
		/// The load factor only tunes Java's table; here it is checked and otherwise unused.
		/// </summary>
		public HashMapGlue(int initialCapacity, float loadFactor) : this(initialCapacity)
		{
			if (loadFactor <= 0 || Single.IsNaN(loadFactor))
			{
				throw new ArgumentException("Illegal load factor: " + loadFactor);
			}
		}

		/// <summary>
		/// Holds the mappings of t.
		/// </summary>
		public HashMapGlue(MapGlue t) : this(t.size())
		{
			putAll(t);
		}

		private Entry lookup(Object key)
		{
			if (key == null)
			{
				return fNullEntry;
			}
			Entry entry;
			return fTable.TryGetValue(key, out entry) ? entry : null;
		}

		/// <summary>
		/// The entries now in the map, in a new array.
		/// </summary>
		private Entry[] entries()
		{
			Entry[] result = new Entry[size()];
			fTable.Values.CopyTo(result, 0);
			if (fNullEntry != null)
			{
				result[result.Length - 1] = fNullEntry;
			}
			return result;
		}

		public override int size()
		{
			return fTable.Count + (fNullEntry == null ? 0 : 1);
		}

		public override bool isEmpty()
		{
			return size() == 0;
		}

		public override Object getValue(Object key)
		{
			Entry entry = lookup(key);
			return entry == null ? null : entry.fValue;
		}

		public override bool containsKey(Object key)
		{
			return lookup(key) != null;
		}

		public override bool containsValue(Object valueToTest)
		{
			foreach (Entry entry in entries())
			{
				if (AbstractCollectionGlue.eq(valueToTest, entry.fValue))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Returns the previous value of key, or null when it had none. An existing key keeps its
		/// first key object; only the value is replaced.
		/// </summary>
		public override Object put(Object key, Object newValue)
		{
			Entry entry = lookup(key);
			if (entry != null)
			{
				Object previous = entry.fValue;
				entry.fValue = newValue;
				return previous;
			}
			if (key == null)
			{
				fNullEntry = new Entry(null, newValue);
			}
			else
			{
				fTable[key] = new Entry(key, newValue);
			}
			return null;
		}

		/// <summary>
		/// Returns the value the key had, or null.
		/// </summary>
		public override Object remove(Object key)
		{
			Entry entry = lookup(key);
			if (entry == null)
			{
				return null;
			}
			removeEntry(entry);
			return entry.fValue;
		}

		public override void putAll(MapGlue t)
		{
			HashMapGlue other = t as HashMapGlue;
			if (other == null)
			{
				base.putAll(t);
				return;
			}
			foreach (Entry entry in other.entries())
			{
				put(entry.fKey, entry.fValue);
			}
		}

		public override void clear()
		{
			fTable.Clear();
			fNullEntry = null;
		}

		public override SetGlue entrySet()
		{
			return new EntrySetView(this);
		}

		/// <summary>
		/// A new map with the same keys and values; the keys and values themselves are not copied,
		/// the entries are, so setValue on one map's entry leaves the other alone.
		/// </summary>
		public virtual Object Clone()
		{
			HashMapGlue copy = (HashMapGlue) MemberwiseClone();
			copy.fTable = new Dictionary<Object, Entry>(fTable.Count);
			foreach (KeyValuePair<Object, Entry> pair in fTable)
			{
				copy.fTable[pair.Key] = new Entry(pair.Value.fKey, pair.Value.fValue);
			}
			if (fNullEntry != null)
			{
				copy.fNullEntry = new Entry(null, fNullEntry.fValue);
			}
			return copy;
		}

		/// <summary>
		/// Removes entry only while it is still the entry stored for its key.
		/// </summary>
		private bool removeEntry(Entry entry)
		{
			if (lookup(entry.fKey) != entry)
			{
				return false;
			}
			if (entry.fKey == null)
			{
				fNullEntry = null;
			}
			else
			{
				fTable.Remove(entry.fKey);
			}
			return true;
		}

		private class EntrySetView : AbstractSetGlue
		{
			private readonly HashMapGlue fMap;

			internal EntrySetView(HashMapGlue map)
			{
				fMap = map;
			}

			public override IteratorGlue iterator()
			{
				return new EntryIterator(fMap);
			}

			public override int size()
			{
				return fMap.size();
			}

			/// <summary>
			/// True for any MapEntryGlue whose key is mapped to an equal value.
			/// </summary>
			public override bool contains(Object o)
			{
				MapEntryGlue candidate = o as MapEntryGlue;
				if (candidate == null)
				{
					return false;
				}
				Entry entry = fMap.lookup(candidate.getKey());
				return entry != null && AbstractCollectionGlue.eq(entry.fValue, candidate.getValue());
			}

			public override bool remove(Object o)
			{
				if (!contains(o))
				{
					return false;
				}
				fMap.remove(((MapEntryGlue) o).getKey());
				return true;
			}

			public override void clear()
			{
				fMap.clear();
			}

			public override Object[] toArray()
			{
				Entry[] current = fMap.entries();
				Object[] result = new Object[current.Length];
				Array.Copy(current, result, current.Length);
				return result;
			}
		}

		/// <summary>
		/// Walks a copy of the entries taken when it is made; remove removes the entry last returned.
		/// </summary>
		private class EntryIterator : IteratorGlue
		{
			private readonly HashMapGlue fMap;
			private readonly Entry[] fEntries;
			private int fIndex;
			private Entry fLastReturned;

			internal EntryIterator(HashMapGlue map)
			{
				fMap = map;
				fEntries = map.entries();
			}

			public bool hasNext()
			{
				return fIndex < fEntries.Length;
			}

			public Object next()
			{
				if (fIndex >= fEntries.Length)
				{
					throw new InvalidOperationException("No more elements.");
				}
				fLastReturned = fEntries[fIndex++];
				return fLastReturned;
			}

			/// <summary>
			/// Throws InvalidOperationException before next() or twice for the same element.
			/// </summary>
			public void remove()
			{
				if (fLastReturned == null)
				{
					throw new InvalidOperationException("next() has not returned an element to remove.");
				}
				fMap.removeEntry(fLastReturned);
				fLastReturned = null;
			}
		}
	}
}
