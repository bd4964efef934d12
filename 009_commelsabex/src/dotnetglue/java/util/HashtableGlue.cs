using System;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// A synchronized hash map, as java.util.Hashtable: every operation locks this table, and null
	/// keys and values throw ArgumentNullException (Java's NullPointerException). keys() and
	/// elements() enumerate a copy taken when called. entrySet, keySet and values are views that lock
	/// this table for each call; iterating them is not atomic, so callers lock the table around it.
	/// Clone is a shallow copy.
	/// </summary>
	[Serializable]
	public class HashtableGlue : AbstractMapGlue, ICloneable
	{
		private HashMapGlue fMap;

		public HashtableGlue()
		{
			fMap = new HashMapGlue();
		}

		public override int size()
		{
			lock (this)
			{
				return fMap.size();
			}
		}

		public override bool isEmpty()
		{
			return size() == 0;
		}

		public override Object getValue(Object key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			lock (this)
			{
				return fMap.getValue(key);
			}
		}

		public override bool containsKey(Object key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			lock (this)
			{
				return fMap.containsKey(key);
			}
		}

		public override bool containsValue(Object valueToTest)
		{
			if (valueToTest == null)
			{
				throw new ArgumentNullException("valueToTest");
			}
			lock (this)
			{
				return fMap.containsValue(valueToTest);
			}
		}

		/// <summary>
		/// Returns the previous value of key, or null.
		/// </summary>
		public override Object put(Object key, Object newValue)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			if (newValue == null)
			{
				throw new ArgumentNullException("newValue");
			}
			lock (this)
			{
				return fMap.put(key, newValue);
			}
		}

		public override void putAll(MapGlue t)
		{
			Object[] entries = t.entrySet().toArray();
			lock (this)
			{
				for (int i = 0; i < entries.Length; i++)
				{
					MapEntryGlue entry = (MapEntryGlue) entries[i];
					put(entry.getKey(), entry.getValue());
				}
			}
		}

		public override Object remove(Object key)
		{
			if (key == null)
			{
				throw new ArgumentNullException("key");
			}
			lock (this)
			{
				return fMap.remove(key);
			}
		}

		public override void clear()
		{
			lock (this)
			{
				fMap.clear();
			}
		}

		public override SetGlue entrySet()
		{
			return new CollectionsGlue.SynchronizedSet(fMap.entrySet(), this);
		}

		public override SetGlue keySet()
		{
			return new CollectionsGlue.SynchronizedSet(fMap.keySet(), this);
		}

		public override CollectionGlue values()
		{
			return new CollectionsGlue.SynchronizedCollection(fMap.values(), this);
		}

		/// <summary>
		/// Enumerates the keys present now.
		/// </summary>
		public virtual EnumerationGlue keys()
		{
			lock (this)
			{
				return new VectorGlue.ArrayEnumeration(fMap.keySet().toArray());
			}
		}

		/// <summary>
		/// Enumerates the values present now.
		/// </summary>
		public virtual EnumerationGlue elements()
		{
			lock (this)
			{
				return new VectorGlue.ArrayEnumeration(fMap.values().toArray());
			}
		}

		public override bool Equals(Object o)
		{
			lock (this)
			{
				return base.Equals(o);
			}
		}

		public override int GetHashCode()
		{
			lock (this)
			{
				return fMap.GetHashCode();
			}
		}

		public override String ToString()
		{
			lock (this)
			{
				return fMap.ToString();
			}
		}

		/// <summary>
		/// A new table with the same keys and values; the keys and values themselves are not copied.
		/// </summary>
		public virtual Object Clone()
		{
			lock (this)
			{
				HashtableGlue copy = (HashtableGlue) MemberwiseClone();
				copy.fMap = (HashMapGlue) fMap.Clone();
				return copy;
			}
		}
	}
}
