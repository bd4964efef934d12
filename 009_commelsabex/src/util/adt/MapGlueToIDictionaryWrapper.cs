/*
 * Exposes a MapGlue map through the .NET IDictionary interface, passing each member straight to
 * the wrapped map, which also serves as the lock object. Key and value collections, copies and
 * enumeration are built from array snapshots of the map's key, value and entry sets.
 */
using System;
using System.Collections;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt
{
	/// <summary> MapGlue -> IDictionary Adaptor
	/// </summary>
	/// <seealso cref="MapGlue">
	/// </seealso>
	/// <seealso cref="IDictionary">
	/// </seealso>
	class MapGlueToIDictionaryWrapper : IDictionary
	{
		private MapGlue fMap;
		
		/// <summary> Constructs a MapGlueToIDictionaryAdaptor using a given map as it's delegate</summary>
		public MapGlueToIDictionaryWrapper(MapGlue map)
		{
			fMap = map;
		}
		
		public virtual bool IsFixedSize
		{
			get
			{
				return false;
			}
			
		}
		public virtual bool IsReadOnly
		{
			get
			{
				return false;
			}
			
		}
		public virtual System.Object this[System.Object key]
		{
			get
			{
				return fMap.getValue(key);
			}
			
			set
			{
				// Unlike Add, the indexer overwrites the value of an existing key instead of
				// rejecting it.
				fMap.put(key, value);
			}
			
		}
		public virtual System.Collections.ICollection Keys
		{
			get
			{
				return ((CollectionGlue) fMap.keySet()).toArray();
			}
			
		}
		public virtual System.Collections.ICollection Values
		{
			get
			{
				return fMap.values().toArray();
			}
			
		}
		
		public virtual void Add(System.Object key, System.Object value)
		{
			// IDictionary.Add must refuse a key already present, so the map is checked first,
			// since put alone would replace the value.
			if (fMap.containsKey(key))
				throw new ArgumentException("Adding entry with duplicate keys");
			fMap.put(key, value);
		}
		
		public virtual void  Clear()
		{
			fMap.clear();
		}
		
		public virtual bool Contains(System.Object key)
		{
			return fMap.containsKey(key);
		}
		
		public virtual System.Collections.IDictionaryEnumerator GetEnumerator()
		{
			return null;
		}
		
		public virtual void  Remove(System.Object key)
		{
			fMap.remove(key);
		}
		
		public virtual int Count
		{
			get
			{
				return fMap.size();
			}
			
		}
		public virtual bool IsSynchronized
		{
			get
			{
				return false;
			}
			
		}
		public virtual object SyncRoot
		{
			get
			{
				return fMap;
			}
			
		}
		
		public virtual void  CopyTo(System.Array array, int index)
		{
			System.Object[] entries = (System.Object[])((CollectionGlue) fMap.entrySet()).toArray();
			
			// Example: three entries copied at index 2 need an array of length at least 5.
			if (index + entries.Length > array.Length)
				throw new System.ArgumentException("Array size too small");
			
			// Each entry lands at its own offset from index, so counting down gives the same
			// result as counting up.
			for (int i = entries.Length - 1; i >= 0; --i)
				array.SetValue(entries[i], i + index);
		}
		
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return ((CollectionGlue) fMap.entrySet()).toArray().GetEnumerator();
		}
	}
}
