using System;
using System.Collections.Generic;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// A hash map whose keys are held weakly, as java.util.WeakHashMap: once a key is only reachable
	/// through this map, the garbage collector may reclaim it and its entry disappears. Keys are
	/// compared with Equals and GetHashCode; the null key is allowed and held strongly; values are
	/// held strongly. Not synchronized. Iterators walk a copy of the live entries taken when made.
	/// </summary>
	public class WeakHashMapGlue : AbstractMapGlue
	{
		/// <summary>
		/// Stands for the null key; static, so it is never collected.
		/// </summary>
		private static readonly Object sNullKey = new Object();

		private readonly Dictionary<Object, WeakEntry> fTable = new Dictionary<Object, WeakEntry>(WeakKeyComparer.kInstance);

		/// <summary>
		/// Dead entries are swept when the table grows to this count.
		/// </summary>
		private int fSweepThreshold = 16;

		public WeakHashMapGlue()
		{
		}

		/// <summary>
		/// Holds the mappings of t.
		/// </summary>
		public WeakHashMapGlue(MapGlue t)
		{
			putAll(t);
		}

		private static Object maskNull(Object key)
		{
			return key == null ? sNullKey : key;
		}

		/// <summary>
		/// Drops the entries whose keys have been collected.
		/// </summary>
		private void expungeStaleEntries()
		{
			List<Object> dead = null;
			foreach (KeyValuePair<Object, WeakEntry> pair in fTable)
			{
				if (!pair.Value.fWeakKey.IsAlive)
				{
					if (dead == null)
					{
						dead = new List<Object>();
					}
					dead.Add(pair.Key);
				}
			}
			if (dead != null)
			{
				foreach (Object key in dead)
				{
					fTable.Remove(key);
				}
			}
			fSweepThreshold = Math.Max(16, fTable.Count * 2);
		}

		public override int size()
		{
			expungeStaleEntries();
			return fTable.Count;
		}

		public override bool isEmpty()
		{
			return size() == 0;
		}

		public override Object getValue(Object key)
		{
			WeakEntry entry;
			return fTable.TryGetValue(maskNull(key), out entry) ? entry.fValue : null;
		}

		public override bool containsKey(Object key)
		{
			return fTable.ContainsKey(maskNull(key));
		}

		/// <summary>
		/// Returns the previous value of key, or null.
		/// </summary>
		public override Object put(Object key, Object newValue)
		{
			Object masked = maskNull(key);
			WeakEntry entry;
			if (fTable.TryGetValue(masked, out entry))
			{
				Object previous = entry.fValue;
				entry.fValue = newValue;
				return previous;
			}
			if (fTable.Count >= fSweepThreshold)
			{
				expungeStaleEntries();
			}
			WeakKey weakKey = new WeakKey(masked);
			fTable[weakKey] = new WeakEntry(weakKey, newValue);
			return null;
		}

		/// <summary>
		/// Returns the value the key had, or null.
		/// </summary>
		public override Object remove(Object key)
		{
			Object masked = maskNull(key);
			WeakEntry entry;
			if (!fTable.TryGetValue(masked, out entry))
			{
				return null;
			}
			fTable.Remove(masked);
			return entry.fValue;
		}

		public override void clear()
		{
			fTable.Clear();
		}

		public override SetGlue entrySet()
		{
			return new EntrySetView(this);
		}

		/// <summary>
		/// Holds its key through a WeakReference, with the key's hash code kept so the entry can still
		/// be found (and removed) after the key is gone.
		/// </summary>
		private sealed class WeakKey : WeakReference
		{
			internal readonly int fHash;

			internal WeakKey(Object key) : base(key)
			{
				fHash = key.GetHashCode();
			}
		}

		/// <summary>
		/// Compares stored WeakKeys with each other and with plain lookup keys by their targets. A
		/// WeakKey whose target is gone equals only itself.
		/// </summary>
		private sealed class WeakKeyComparer : IEqualityComparer<Object>
		{
			internal static readonly WeakKeyComparer kInstance = new WeakKeyComparer();

			public new bool Equals(Object x, Object y)
			{
				if (ReferenceEquals(x, y))
				{
					return true;
				}
				Object xTarget = x is WeakKey ? ((WeakKey) x).Target : x;
				Object yTarget = y is WeakKey ? ((WeakKey) y).Target : y;
				return xTarget != null && yTarget != null && xTarget.Equals(yTarget);
			}

			public int GetHashCode(Object o)
			{
				return o is WeakKey ? ((WeakKey) o).fHash : o.GetHashCode();
			}
		}

		private sealed class WeakEntry : Entry
		{
			internal readonly WeakKey fWeakKey;

			internal WeakEntry(WeakKey weakKey, Object value) : base(null, value)
			{
				fWeakKey = weakKey;
			}

			/// <summary>
			/// Null for the null key, and also once the key has been collected.
			/// </summary>
			public override Object getKey()
			{
				Object key = fWeakKey.Target;
				return key == sNullKey ? null : key;
			}
		}

		private class EntrySetView : AbstractSetGlue
		{
			private readonly WeakHashMapGlue fMap;

			internal EntrySetView(WeakHashMapGlue map)
			{
				fMap = map;
			}

			public override int size()
			{
				return fMap.size();
			}

			public override void clear()
			{
				fMap.clear();
			}

			/// <summary>
			/// Walks the entries whose keys are alive now; each entry holds its key strongly while
			/// the iterator holds it. remove removes the entry last returned.
			/// </summary>
			public override IteratorGlue iterator()
			{
				fMap.expungeStaleEntries();
				List<Object[]> live = new List<Object[]>(fMap.fTable.Count);
				foreach (WeakEntry entry in fMap.fTable.Values)
				{
					Object key = entry.fWeakKey.Target;
					if (key != null)
					{
						live.Add(new Object[] { key, entry });
					}
				}
				return new SnapshotIterator(fMap, live);
			}
		}

		private class SnapshotIterator : IteratorGlue
		{
			private readonly WeakHashMapGlue fMap;
			private readonly List<Object[]> fEntries;
			private int fIndex;
			private Object[] fLastReturned;

			internal SnapshotIterator(WeakHashMapGlue map, List<Object[]> entries)
			{
				fMap = map;
				fEntries = entries;
			}

			public bool hasNext()
			{
				return fIndex < fEntries.Count;
			}

			public Object next()
			{
				if (fIndex >= fEntries.Count)
				{
					throw new InvalidOperationException("No more elements.");
				}
				fLastReturned = fEntries[fIndex++];
				return fLastReturned[1];
			}

			public void remove()
			{
				if (fLastReturned == null)
				{
					throw new InvalidOperationException("next() has not returned an element to remove.");
				}
				WeakEntry current;
				if (fMap.fTable.TryGetValue(fLastReturned[0], out current) && current == fLastReturned[1])
				{
					fMap.fTable.Remove(fLastReturned[0]);
				}
				fLastReturned = null;
			}
		}
	}
}
