using System;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt
{
	/// <summary> A Defaulted map is a Map that provides a default value for missing keys.
	/// 
	/// </summary>
	public class DefaultedMap : MapGlue
	{
		
		/// <summary> Wraps the specified map and stores the default value</summary>
		public static MapGlue decorate(MapGlue map, System.Object defaultValue)
		{
			return new DefaultedMap(map, defaultValue);
		}

	    /// <summary> Constructor that wraps the specified map and stores the default value</summary>
		private DefaultedMap(MapGlue delegate_Renamed, System.Object defaultValue)
		{
			// Rejects a null map at construction so the forwarding calls need no null checks.
			if (delegate_Renamed == null)
				throw new System.NullReferenceException("A null map is not allowed.");
			
			fDelegate = delegate_Renamed;
			fDefaultValue = defaultValue;
		}
		
		
		// map forwarding methods.
		public virtual void  clear()
		{
			fDelegate.clear();
		}
		
		/// <summary>
		/// Only getValue applies the default. containsKey, size and the other forwarding methods
		/// see just the stored entries.
		/// </summary>
		public virtual bool containsKey(System.Object key)
		{
			return fDelegate.containsKey(key);
		}
		
		public virtual bool containsValue(System.Object value_Renamed)
		{
			return fDelegate.containsValue(value_Renamed);
		}
		
		public virtual SetGlue entrySet()
		{
			return fDelegate.entrySet();
		}
		
		public override bool Equals(System.Object o)
		{
			// Equality and hash code follow the wrapped map, so the default value plays no part in
			// either.
			return System.Object.Equals(fDelegate, o);
		}
		
		public virtual System.Object getValue(System.Object key)
		{
			// The default is returned only for absent keys, so a key stored with a null value
			// yields null. The check and the read are two separate lookups.
			if (!containsKey(key))
			{
				return fDefaultValue;
			}
			
			return fDelegate.getValue(key);
		}
		
		public override int GetHashCode()
		{
			return fDelegate.GetHashCode();
		}
		
		public virtual bool isEmpty()
		{
			return fDelegate.isEmpty();
		}
		
		public virtual SetGlue keySet()
		{
			return fDelegate.keySet();
		}
		
		public virtual System.Object put(System.Object key, System.Object value_Renamed)
		{
			return fDelegate.put(key, value_Renamed);
		}
		
		public virtual void  putAll(MapGlue t)
		{
			fDelegate.putAll(t);
		}
		
		public virtual System.Object remove(System.Object key)
		{
			return fDelegate.remove(key);
		}
		
		public virtual int size()
		{
			return fDelegate.size();
		}
		
		public virtual CollectionGlue values()
		{
			return fDelegate.values();
		}

	    private MapGlue fDelegate;
		private System.Object fDefaultValue;
	}
}
