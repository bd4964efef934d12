using System;
using System.Text;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// Base of the map glue, as java.util.AbstractMap: everything is written in terms of entrySet().
	/// put throws NotSupportedException unless a subclass overrides it. keySet and values are views
	/// over entrySet, so removing through them removes from the map.
	/// </summary>
	[Serializable]
	public abstract class AbstractMapGlue : MapGlue
	{
		public abstract SetGlue entrySet();

		public virtual int size()
		{
			return entrySet().size();
		}

		public virtual bool isEmpty()
		{
			return size() == 0;
		}

		public virtual bool containsKey(Object key)
		{
			return findEntry(key) != null;
		}

		public virtual bool containsValue(Object valueToTest)
		{
			IteratorGlue it = entrySet().iterator();
			while (it.hasNext())
			{
				if (AbstractCollectionGlue.eq(valueToTest, ((MapEntryGlue) it.next()).getValue()))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The value for key, or null when the key is absent (or mapped to null).
		/// </summary>
		public virtual Object getValue(Object key)
		{
			MapEntryGlue entry = findEntry(key);
			return entry == null ? null : entry.getValue();
		}

		public virtual Object put(Object key, Object newValue)
		{
			throw new NotSupportedException("put is not supported by " + GetType().Name);
		}

		/// <summary>
		/// Returns the value the key had, or null.
		/// </summary>
		public virtual Object remove(Object key)
		{
			IteratorGlue it = entrySet().iterator();
			while (it.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) it.next();
				if (AbstractCollectionGlue.eq(key, entry.getKey()))
				{
					Object previous = entry.getValue();
					it.remove();
					return previous;
				}
			}
			return null;
		}

		public virtual void putAll(MapGlue t)
		{
			Object[] entries = t.entrySet().toArray();
			for (int i = 0; i < entries.Length; i++)
			{
				MapEntryGlue entry = (MapEntryGlue) entries[i];
				put(entry.getKey(), entry.getValue());
			}
		}

		public virtual void clear()
		{
			entrySet().clear();
		}

		public virtual SetGlue keySet()
		{
			return new KeySetView(this);
		}

		public virtual CollectionGlue values()
		{
			return new ValuesView(this);
		}

		private MapEntryGlue findEntry(Object key)
		{
			IteratorGlue it = entrySet().iterator();
			while (it.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) it.next();
				if (AbstractCollectionGlue.eq(key, entry.getKey()))
				{
					return entry;
				}
			}
			return null;
		}

		/// <summary>
		/// The Map contract: equal to any MapGlue with the same keys mapped to equal values.
		/// </summary>
		public override bool Equals(Object o)
		{
			if (o == this)
			{
				return true;
			}
			MapGlue other = o as MapGlue;
			if (other == null || other.size() != size())
			{
				return false;
			}
			IteratorGlue it = entrySet().iterator();
			while (it.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) it.next();
				Object key = entry.getKey();
				Object value = entry.getValue();
				if (value == null)
				{
					if (!(other.getValue(key) == null && other.containsKey(key)))
					{
						return false;
					}
				}
				else if (!value.Equals(other.getValue(key)))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The sum of the entry hash codes (key hash XOR value hash).
		/// </summary>
		public override int GetHashCode()
		{
			int result = 0;
			IteratorGlue it = entrySet().iterator();
			while (it.hasNext())
			{
				result += it.next().GetHashCode();
			}
			return result;
		}

		/// <summary>
		/// Java's form: "{k1=v1, k2=v2}".
		/// </summary>
		public override String ToString()
		{
			StringBuilder buffer = new StringBuilder("{");
			IteratorGlue it = entrySet().iterator();
			bool first = true;
			while (it.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) it.next();
				if (!first)
				{
					buffer.Append(", ");
				}
				first = false;
				Object key = entry.getKey();
				Object value = entry.getValue();
				buffer.Append(key == this ? "(this Map)" : (key == null ? "null" : key.ToString()));
				buffer.Append('=');
				buffer.Append(value == this ? "(this Map)" : (value == null ? "null" : value.ToString()));
			}
			buffer.Append('}');
			return buffer.ToString();
		}

		/// <summary>
		/// A key/value pair of a map. Equality and hash follow java.util.Map.Entry, so it equals any
		/// MapEntryGlue with an equal key and value.
		/// </summary>
		[Serializable]
		internal class Entry : MapEntryGlue
		{
			internal Object fKey;
			internal Object fValue;

			internal Entry(Object key, Object value)
			{
				fKey = key;
				fValue = value;
			}

			public virtual Object getKey()
			{
				return fKey;
			}

			public Object getValue()
			{
				return fValue;
			}

			/// <summary>
			/// Writes through to the map that holds this entry; returns the old value.
			/// </summary>
			public virtual Object setValue(Object newValue)
			{
				Object previous = fValue;
				fValue = newValue;
				return previous;
			}

			public override bool Equals(Object o)
			{
				MapEntryGlue other = o as MapEntryGlue;
				return other != null && AbstractCollectionGlue.eq(getKey(), other.getKey()) && AbstractCollectionGlue.eq(fValue, other.getValue());
			}

			public override int GetHashCode()
			{
				return AbstractCollectionGlue.hash(getKey()) ^ AbstractCollectionGlue.hash(fValue);
			}

			public override String ToString()
			{
				return getKey() + "=" + fValue;
			}
		}

		/// <summary>
		/// The keys of a map, backed by its entrySet.
		/// </summary>
		internal class KeySetView : AbstractSetGlue
		{
			private readonly MapGlue fMap;

			internal KeySetView(MapGlue map)
			{
				fMap = map;
			}

			public override IteratorGlue iterator()
			{
				return new EntryPartIterator(fMap.entrySet().iterator(), true);
			}

			public override int size()
			{
				return fMap.size();
			}

			public override bool contains(Object o)
			{
				return fMap.containsKey(o);
			}

			public override bool remove(Object o)
			{
				if (!fMap.containsKey(o))
				{
					return false;
				}
				fMap.remove(o);
				return true;
			}

			public override void clear()
			{
				fMap.clear();
			}
		}

		/// <summary>
		/// The values of a map, backed by its entrySet.
		/// </summary>
		internal class ValuesView : AbstractCollectionGlue
		{
			private readonly MapGlue fMap;

			internal ValuesView(MapGlue map)
			{
				fMap = map;
			}

			public override IteratorGlue iterator()
			{
				return new EntryPartIterator(fMap.entrySet().iterator(), false);
			}

			public override int size()
			{
				return fMap.size();
			}

			public override bool contains(Object o)
			{
				return fMap.containsValue(o);
			}

			public override void clear()
			{
				fMap.clear();
			}
		}

		/// <summary>
		/// Yields the keys or the values of an entry iterator; remove removes the entry.
		/// </summary>
		internal class EntryPartIterator : IteratorGlue
		{
			private readonly IteratorGlue fEntries;
			private readonly bool fKeys;

			internal EntryPartIterator(IteratorGlue entries, bool keys)
			{
				fEntries = entries;
				fKeys = keys;
			}

			public bool hasNext()
			{
				return fEntries.hasNext();
			}

			public Object next()
			{
				MapEntryGlue entry = (MapEntryGlue) fEntries.next();
				return fKeys ? entry.getKey() : entry.getValue();
			}

			public void remove()
			{
				fEntries.remove();
			}
		}
	}
}
