/*
 * Keeps a size-limited map from keys to values and evicts the entry that was used least recently.
 * Each value sits in a ValueWrapper that fLookup holds, and the wrapper is also linked into a
 * doubly linked list that runs from fFirst (oldest) to fLast (newest). A hit in get_Renamed or
 * reverseGet moves the entry to the tail, and put evicts the head once the size reaches the limit.
 * When values are unique, fReverseLookup maps each value back to its key. Every public method
 * locks the instance, and the private list helpers are only called under that lock.
 */
using System;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt
{
	public class Cache
	{
		/// <summary>
		/// A value of -1 means no limit and 0 makes put do nothing; the constructor rejects
		/// anything below -1.
		/// </summary>
		private int fMaxSize;
		private bool fUniqueValues;
		private HashMapGlue fLookup;
		private HashMapGlue fReverseLookup;
		/// <summary>
		/// Copy of fLookup made on first need by keySnapshot; any change sets it to null so the
		/// next call clones again.
		/// </summary>
		private HashMapGlue fSnapshot;
		private ValueWrapper fFirst;
		private ValueWrapper fLast;
		
		
		public Cache() : this(-1, false)
		{
		}
		
		public Cache(int maxSize) : this(maxSize, false)
		{
		}
		
		public Cache(int maxSize, bool uniqueValues)
		{
			if (maxSize < - 1)
			throw new System.ArgumentException("the cache size must be at least zero (or -1 if no max size)");
			
			fMaxSize = maxSize;
			fUniqueValues = uniqueValues;
			fLookup = new HashMapGlue();
			fReverseLookup = new HashMapGlue();
			fSnapshot = null;
			fFirst = null;
			fLast = null;
		}
		
		
		/// <summary>Remove all the entries.  All entries are lost.</summary>
		public virtual void  clear()
		{
			lock (this)
			{
				// The hook sees each value before the maps are emptied.
				for (var iterator = fLookup.values().iterator(); iterator.hasNext(); )
					objectRemoved(((ValueWrapper) iterator.next()).fValue);
				
				fLookup.clear();
				fReverseLookup.clear();
				fSnapshot = null;    // invalidate the snapshot
				fFirst = null;
				fLast = null;
			}
		}
		
		/// <summary>
		/// Calls with no change in between return the key set of the same clone, so a caller can
		/// iterate it while the live map changes.
		/// </summary>
		public virtual SetGlue keySnapshot()
		{
			lock (this)
			{
				// first, make a copy of the map so that we can iterate through it safe from modifications.
				if (fSnapshot == null)
					fSnapshot = (HashMapGlue) fLookup.Clone();
				
				// now get the key set.
				return fSnapshot.keySet();
			}
		}
		
		public virtual int size()
		{
			lock (this)
			{
				return fLookup.size();
			}
		}
		
		public virtual System.Object get_Renamed(System.Object key)
		{
			lock (this)
			{
				var wrapper = (ValueWrapper) fLookup.getValue(key);
				if (wrapper == null)
					return null;
				
				updateItem(wrapper);
				return wrapper.fValue;
			}
		}
		
		public virtual void  put(System.Object key, System.Object value_Renamed)
		{
			lock (this)
			{
				// special case to disable cache entirely.
				if (fMaxSize == 0)
					return ;
				
				// check cache size to see if we need to do some cleanup.
				if (fMaxSize != - 1 && size() == fMaxSize)
				{
					// invalidate the snapshot since we're going to modify the cache.
					fSnapshot = null;
					
					// fFirst is the least recently used entry, and removing it through remove()
					// also drops its reverse mapping and fires objectRemoved. For example, with
					// maxSize 2, put A, put B, get A, then put C evicts B.
					ValueWrapper wrapper = fFirst;
					if (wrapper != null)
					{
						remove(wrapper.fKey);
					}
				}
				
				var wrapper_Renamed = (ValueWrapper) fLookup.getValue(key);
				if (wrapper_Renamed != null)
				{
					// invalidate the snapshot since we're going to modify the cache.
					fSnapshot = null;
					
					// Replacing an existing key unlinks the old wrapper and drops its value's
					// reverse mapping, but does not call objectRemoved.
					removeItem(wrapper_Renamed);
					fReverseLookup.remove(wrapper_Renamed.fValue);
				}
				
				// A new wrapper always goes to the tail as the most recently used entry.
				wrapper_Renamed = new ValueWrapper(this, key, value_Renamed);
				fLookup.put(key, wrapper_Renamed);
				
				// invalidate the snapshot since we're going to modify the cache.
				fSnapshot = null;
				
				addItem(wrapper_Renamed);
				if (fUniqueValues)
					fReverseLookup.put(value_Renamed, key);
			}
		}
		
		/// <summary>
		/// Hook for subclasses, called with each value that leaves through remove or clear; it does
		/// nothing here.
		/// </summary>
		protected internal virtual void  objectRemoved(System.Object value_Renamed)
		{
		}
		
		public virtual System.Object remove(System.Object key)
		{
			lock (this)
			{
				var wrapper = (ValueWrapper) fLookup.remove(key);
				if (wrapper == null)
					return null;
				
				// invalidate the snapshot since we're going to modify the cache.
				fSnapshot = null;
				
				removeItem(wrapper);
				fReverseLookup.remove(wrapper.fValue);
				
				objectRemoved(wrapper.fValue);
				
				return wrapper.fValue;
			}
		}
		
		public virtual System.Object reverseGet(System.Object value_Renamed)
		{
			lock (this)
			{
				if (!fUniqueValues)
					throw new System.SystemException("can only do a reverse cache lookup when the values are unique");
				
				var key = fReverseLookup.getValue(value_Renamed);
				if (key != null)
				{
					// The wrapper is fetched by key so that a reverse hit also refreshes its place
					// in the recency list.
					var wrapper = (ValueWrapper) fLookup.getValue(key);
					if (wrapper != null)
						updateItem(wrapper);
				}
				return key;
			}
		}
		
		
		private void  addItem(ValueWrapper wrapper)
		{
			// On an empty list the wrapper becomes both head and tail.
			if (fFirst == null)
			{
				fFirst = wrapper;
				fLast = wrapper;
				return ;
			}
			
			wrapper.fPrev = fLast;
			if (fLast != null)
				fLast.fNext = wrapper;
			
			fLast = wrapper;
		}
		
		private void  updateItem(ValueWrapper wrapper)
		{
			removeItem(wrapper);
			addItem(wrapper);
		}
		
		private void  removeItem(ValueWrapper wrapper)
		{
			// Handles four cases (sole entry, head, tail, middle), then clears the wrapper's links
			// so addItem can relink it.
			if (wrapper.fPrev == null)
			{
				if (wrapper.fNext == null)
				{
					fFirst = null;
					fLast = null;
				}
				else
				{
					fFirst = wrapper.fNext;
					fFirst.fPrev = null;
				}
			}
			else if (wrapper.fNext == null)
			{
				fLast = wrapper.fPrev;
				fLast.fNext = null;
			}
			else
			{
				wrapper.fNext.fPrev = wrapper.fPrev;
				wrapper.fPrev.fNext = wrapper.fNext;
			}
			wrapper.fPrev = null;
			wrapper.fNext = null;
		}
		
		/// <summary>
		/// Holds one entry's key, value and list links; as an ICacheable it passes the added and
		/// removed notices on only when the value itself implements ICacheable.
		/// </summary>
		private class ValueWrapper : ICacheable
		{
			public ValueWrapper(Cache enclosingInstance, System.Object key, System.Object value_Renamed)
			{
				InitBlock(enclosingInstance);
				fKey = key;
				fValue = value_Renamed;
				fPrev = null;
				fNext = null;
			}
			
			private void  InitBlock(Cache enclosingInstance)
			{
				this.enclosingInstance = enclosingInstance;
			}
			
			public Cache Enclosing_Instance => enclosingInstance;

		    public virtual void  ICacheable_addedToCache(NotifyingCache cache)
			{
				if (fValue is ICacheable)
					((ICacheable) fValue).ICacheable_addedToCache(cache);
			}
			
			public virtual void  ICacheable_removedFromCache(NotifyingCache cache)
			{
				if (fValue is ICacheable)
					((ICacheable) fValue).ICacheable_removedFromCache(cache);
			}
			
			private Cache enclosingInstance;
			public System.Object fKey;
			public System.Object fValue;
			public ValueWrapper fPrev;
			public ValueWrapper fNext;
		}
	}
}
