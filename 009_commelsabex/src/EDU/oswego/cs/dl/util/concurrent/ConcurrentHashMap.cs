using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.EDU.oswego.cs.dl.util.concurrent
{
	/// <summary>
	/// A hash map safe for concurrent use without outside locking. As in the original, neither
	/// keys nor values may be null, reads never block, and iterators are weakly consistent:
	/// they never throw on concurrent change, and their remove deletes from the map.
	/// </summary>
	public class ConcurrentHashMap : MapGlue
	{
		private readonly ConcurrentDictionary<object, object> fTable = new ConcurrentDictionary<object, object>();

		/// <summary>An empty map.</summary>
		public ConcurrentHashMap()
		{
		}

		/// <summary>An empty map; the table grows by itself, so the sizing hints are not needed.</summary>
		public ConcurrentHashMap(int initialCapacity, float loadFactor)
		{
		}

		private static object checkNotNull(object o)
		{
			if (o == null)
			{
				throw new NullReferenceException();
			}
			return o;
		}

		/// <summary>The value for the key, or null.</summary>
		public virtual object get_Renamed(object key)
		{
			object value_Renamed;
			return fTable.TryGetValue(checkNotNull(key), out value_Renamed) ? value_Renamed : null;
		}

		/// <summary>Same as <see cref="get_Renamed"/>.</summary>
		public virtual object get(object key)
		{
			return get_Renamed(key);
		}

		/// <summary>Same as <see cref="get_Renamed"/> (MapGlue).</summary>
		public virtual object getValue(object key)
		{
			return get_Renamed(key);
		}

		/// <summary>Maps the key to the value; returns the value it had, or null.</summary>
		public virtual object put(object key, object value_Renamed)
		{
			checkNotNull(key);
			checkNotNull(value_Renamed);
			object previous = null;
			fTable.AddOrUpdate(key, value_Renamed, delegate(object k, object old)
			{
				previous = old;
				return value_Renamed;
			});
			return previous;
		}

		/// <summary>
		/// Maps the key to the value only when it has no value: returns null then, else the value
		/// it keeps.
		/// </summary>
		public virtual object putIfAbsent(object key, object value_Renamed)
		{
			checkNotNull(key);
			checkNotNull(value_Renamed);
			while (true)
			{
				if (fTable.TryAdd(key, value_Renamed))
				{
					return null;
				}
				object existing;
				if (fTable.TryGetValue(key, out existing))
				{
					return existing;
				}
			}
		}

		/// <summary>Copies every mapping of <paramref name="t"/>.</summary>
		public virtual void putAll(MapGlue t)
		{
			for (IteratorGlue it = t.entrySet().iterator(); it.hasNext();)
			{
				MapEntryGlue entry = (MapEntryGlue) it.next();
				put(entry.getKey(), entry.getValue());
			}
		}

		/// <summary>Removes the key; returns the value it had, or null.</summary>
		public virtual object remove(object key)
		{
			object value_Renamed;
			return fTable.TryRemove(checkNotNull(key), out value_Renamed) ? value_Renamed : null;
		}

		/// <summary>
		/// Removes the key only while it maps to a value equal to the given one (any value when it is
		/// null); returns the value removed, or null.
		/// </summary>
		protected internal virtual object remove(object key, object value_Renamed)
		{
			if (value_Renamed == null)
			{
				return remove(key);
			}
			object current;
			if (fTable.TryGetValue(checkNotNull(key), out current) && value_Renamed.Equals(current) && ((ICollection<KeyValuePair<object, object>>) fTable).Remove(new KeyValuePair<object, object>(key, current)))
			{
				return current;
			}
			return null;
		}

		/// <summary>Whether the key has a value.</summary>
		public virtual bool containsKey(object key)
		{
			return fTable.ContainsKey(checkNotNull(key));
		}

		/// <summary>Whether some key maps to the value.</summary>
		public virtual bool containsValue(object valueToTest)
		{
			checkNotNull(valueToTest);
			foreach (KeyValuePair<object, object> pair in fTable)
			{
				if (valueToTest.Equals(pair.Value))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>The number of mappings.</summary>
		public virtual int size()
		{
			return fTable.Count;
		}

		/// <summary>Whether there are no mappings.</summary>
		public virtual bool isEmpty()
		{
			return fTable.IsEmpty;
		}

		/// <summary>Removes every mapping.</summary>
		public virtual void clear()
		{
			fTable.Clear();
		}

		/// <summary>The mappings, as a view whose iterator removes from the map.</summary>
		public virtual SetGlue entrySet()
		{
			return new View(this, View.kEntries);
		}

		/// <summary>The keys, as a view whose iterator removes from the map.</summary>
		public virtual SetGlue keySet()
		{
			return new View(this, View.kKeys);
		}

		/// <summary>The values, as a view whose iterator removes from the map.</summary>
		public virtual CollectionGlue values()
		{
			return new View(this, View.kValues);
		}

		/// <summary>Java's text of a map: <c>{k=v, ...}</c>.</summary>
		public override string ToString()
		{
			return com.melsabex.dotnetglue.java.io.SupportClass.CollectionToString(this);
		}

		/// <summary>One mapping as read by an iterator.</summary>
		private sealed class Entry : MapEntryGlue
		{
			private readonly ConcurrentHashMap fMap;
			private readonly object fKey;
			private object fValue;

			internal Entry(ConcurrentHashMap map, object key, object value_Renamed)
			{
				fMap = map;
				fKey = key;
				fValue = value_Renamed;
			}

			public object getKey()
			{
				return fKey;
			}

			public object getValue()
			{
				return fValue;
			}

			/// <summary>Writes through to the map.</summary>
			public object setValue(object newValue)
			{
				object old = fValue;
				fMap.put(fKey, newValue);
				fValue = newValue;
				return old;
			}

			public override bool Equals(object o)
			{
				MapEntryGlue other = o as MapEntryGlue;
				return other != null && fKey.Equals(other.getKey()) && fValue.Equals(other.getValue());
			}

			public override int GetHashCode()
			{
				return fKey.GetHashCode() ^ fValue.GetHashCode();
			}

			public override string ToString()
			{
				return fKey + "=" + fValue;
			}
		}

		/// <summary>The keys, values or mappings of the map, read live.</summary>
		private sealed class View : AbstractSetGlue
		{
			internal const int kKeys = 0;
			internal const int kValues = 1;
			internal const int kEntries = 2;

			private readonly ConcurrentHashMap fMap;
			private readonly int fKind;

			internal View(ConcurrentHashMap map, int kind)
			{
				fMap = map;
				fKind = kind;
			}

			public override IteratorGlue iterator()
			{
				return new ViewIterator(fMap, fKind);
			}

			public override int size()
			{
				return fMap.size();
			}

			public override bool contains(object o)
			{
				if (fKind == kKeys)
				{
					return fMap.containsKey(o);
				}
				if (fKind == kValues)
				{
					return fMap.containsValue(o);
				}
				MapEntryGlue entry = o as MapEntryGlue;
				if (entry == null)
				{
					return false;
				}
				object value_Renamed = fMap.get_Renamed(entry.getKey());
				return value_Renamed != null && value_Renamed.Equals(entry.getValue());
			}

			public override void clear()
			{
				fMap.clear();
			}
		}

		/// <summary>A weakly consistent iterator; remove deletes the last key returned.</summary>
		private sealed class ViewIterator : IteratorGlue
		{
			private readonly ConcurrentHashMap fMap;
			private readonly int fKind;
			private readonly IEnumerator<KeyValuePair<object, object>> fPairs;
			private bool fHasPending;
			private object fLastKey;

			internal ViewIterator(ConcurrentHashMap map, int kind)
			{
				fMap = map;
				fKind = kind;
				fPairs = map.fTable.GetEnumerator();
				fHasPending = fPairs.MoveNext();
			}

			public bool hasNext()
			{
				return fHasPending;
			}

			public object next()
			{
				if (!fHasPending)
				{
					throw new InvalidOperationException("no more elements");
				}
				KeyValuePair<object, object> pair = fPairs.Current;
				fHasPending = fPairs.MoveNext();
				fLastKey = pair.Key;
				if (fKind == View.kKeys)
				{
					return pair.Key;
				}
				if (fKind == View.kValues)
				{
					return pair.Value;
				}
				return new Entry(fMap, pair.Key, pair.Value);
			}

			public void remove()
			{
				if (fLastKey == null)
				{
					throw new InvalidOperationException("next has not been called");
				}
				fMap.remove(fLastKey);
				fLastKey = null;
			}
		}
	}

	/// <summary>
	/// The map tuned for mostly reading; the same contract as <see cref="ConcurrentHashMap"/>.
	/// </summary>
	public class ConcurrentReaderHashMap : ConcurrentHashMap
	{
		/// <summary>An empty map.</summary>
		public ConcurrentReaderHashMap()
		{
		}
	}
}
