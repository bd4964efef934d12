/*
 * Splits a capped least-recently-used map into a fixed array of LRUCache segments, each guarded by
 * its own lock object, so threads working on keys in different segments do not block each other.
 * Each keyed call first turns the key's hash code into a segment index, then locks only that
 * segment while it calls into the underlying NonSyncLRUCache. Whole-map operations such as size,
 * containsValue, clear, iteration and deepSize visit the segments one after another, so their
 * results are not one consistent snapshot. A removal listener set through setCallback is shared by
 * all segments and is told of entries removed through remove.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.adt;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;

namespace com.melsabex.util.adt
{


public class ConcurrentHighPerformanceLRUHashMap : MapGlue, ICappedMap
{
	/// <summary>
	/// Number of segments, fixed at construction and used as the divisor in getIndex, so it must be
	/// at least 1.
	/// </summary>
	private int fConcurrency;
	private const long serialVersionUID = 123123L;
	/// <summary>
	/// A key's segment depends only on its hash code, so the same key reaches the same LRUCache on
	/// every call.
	/// </summary>
	private LRUCache[] LRUMaps;
	private IModuleFeedbackChannel fFeedback;
	protected const int kDefaultMaxSize = 16;
	protected const int kDefaultConcurrency = 16;
	
	private void  InitBlock()
	{
	}
	
	/// <summary>
	/// Key/value holder handed to removal listeners and iteration callbacks; iterateThrougEntries
	/// reuses one instance for all entries, so a callback that keeps it sees it overwritten.
	/// </summary>
	private class MutableMapEntry:MapEntryGlue
	{
		public MutableMapEntry(ConcurrentHighPerformanceLRUHashMap enclosingInstance)
		{
			InitBlock(enclosingInstance);
		}
		
		public MutableMapEntry(Object key, Object value)
		{
			this.fKey = key;
			this.fValue = value;
		}
		private void  InitBlock(ConcurrentHighPerformanceLRUHashMap enclosingInstance)
		{
			this.enclosingInstance = enclosingInstance;
		}
		public Object getKey()
		{
			return fKey;
		}
		public Object getValue()
		{
			return fValue;
		}
		public new Object setValue(Object value_Renamed)
		{
			fValue = value_Renamed;
			return fValue;
		}
		public void  setKey(Object key)
		{
			fKey = key;
		}
		
		public ConcurrentHighPerformanceLRUHashMap Enclosing_Instance
		{
			get
			{
				return enclosingInstance;
			}
			
		}
		private ConcurrentHighPerformanceLRUHashMap enclosingInstance;
		private Object fKey;
		private Object fValue;
	}
	
	
	/// <summary>
	/// One segment; the base cache does no locking of its own, so the outer map wraps every access
	/// in Monitor.Enter/Exit on lock_Renamed.
	/// </summary>
	private class LRUCache:NonSyncLRUCache
	{
		private const long serialVersionUID = 1L;
		public System.Object lock_Renamed;
		private int fMaxSize;
		/// <summary>
		/// Volatile because setCallback writes it without taking the segment lock while other
		/// threads may read it inside remove.
		/// </summary>
		public volatile IOnEntryRemovedListener fCallback;
		
		public LRUCache(int maxSize):base(maxSize)
		{
			fMaxSize = maxSize;
			lock_Renamed = new Object();
		}
		
		protected void  removeEldestEntry(MapEntryGlue eldest)
		{
			if (fCallback != null)
				fCallback.onEntryRemoved(eldest);
		}
		public new HashMapGlue getLookup()
		{
			return base.getLookup();
		}
		/// <summary>
		/// The value is read before removal so the listener gets the full pair, and the listener is
		/// called only when base.remove returns non-null.
		/// </summary>
		public override System.Object  remove(System.Object key)
		{
			Object value = base.get_Renamed(key);
			System.Object fValue = base.remove(key);
			if (fValue != null)
			{
				MutableMapEntry entry = new MutableMapEntry(key, value);
				removeEldestEntry(entry);
			}
			return fValue;
		}
	}
	
	public ConcurrentHighPerformanceLRUHashMap():this(kDefaultConcurrency, kDefaultMaxSize)
	{
	}
	
	public ConcurrentHighPerformanceLRUHashMap(int maxSize):this(kDefaultConcurrency, maxSize)
	{
	}
	
	public ConcurrentHighPerformanceLRUHashMap(int concurrency, int maxSize)
	{
		InitBlock();
		fConcurrency = concurrency;
		LRUMaps = new LRUCache[fConcurrency];
		for (int i = 0; i < fConcurrency; i++)
		{
			// Each segment is built with the whole maxSize rather than a share of it; with the
			// defaults, 16 segments are each built with 16.
			LRUMaps[i] = new LRUCache(maxSize);
		}
	}
	
	protected int getIndex(System.Object key)
	{
		int fExplicitHashCode = key.GetHashCode();
		// Masking clears the sign bit so the remainder is never negative: a hash of -7 becomes
		// 2147483641, and 2147483641 % 16 = 9. A null key throws at GetHashCode.
		return (fExplicitHashCode & System.Int32.MaxValue) % fConcurrency;
	}
	
	/// <summary>
	/// Same mapping as getIndex for callers that already hold a hash code.
	/// </summary>
	protected int getIndexFromHashCode(int explicitHashCode)
	{
		return ((explicitHashCode & System.Int32.MaxValue) % fConcurrency);
	}
	
	
	public Object get_Renamed(Object key)
	{
		int index = getIndex(key);
		return get_Renamed(index, key);
	}
	
	public Object getValue(Object key)
	{
		int index = getIndex(key);
		return get_Renamed(index, key);
	}
	
	/// <summary>
	/// The index overloads use the given index as is; it must be the one getIndex gives for this
	/// key, or the call works on the wrong segment.
	/// </summary>
	public Object get_Renamed(int index, Object key)
	{
		LRUCache lmap = LRUMaps[index];
		System.Threading.Monitor.Enter(lmap.lock_Renamed);
		try
		{
			return lmap.get_Renamed(key);
		}
		finally
		{
			System.Threading.Monitor.Exit(lmap.lock_Renamed);
		}
	}
	
	public Object put(Object key, Object value_Renamed)
	{
		int index = getIndex(key);
		return put(index, key, value_Renamed);
	}
	
	public Object putIfAbsent(Object key, Object value_Renamed)
	{
		int index = getIndex(key);
		return putIfAbsent(index, key, value_Renamed);
	}
	
	public System.Object put(int index, System.Object key, System.Object value_Renamed)
	{
		LRUCache lmap = LRUMaps[index];
		System.Threading.Monitor.Enter(lmap.lock_Renamed);
		try
		{
			lmap.put(key, value_Renamed);
			return true;
		}
		finally
		{
			System.Threading.Monitor.Exit(lmap.lock_Renamed);
		}
	}
	
	/// <summary>
	/// Lookup and insert happen under one lock hold, so two threads racing on the same key cannot
	/// both insert; a lookup returning null counts as absent, otherwise the found value is
	/// returned.
	/// </summary>
	public System.Object putIfAbsent(int index, System.Object key, System.Object value_Renamed)
	{
		LRUCache lmap = LRUMaps[index];
		System.Threading.Monitor.Enter(lmap.lock_Renamed);
		try
		{
			Object found = lmap.get_Renamed(key);
			if (found == null)
			{
				lmap.put(key, value_Renamed);
				return true;
			}
			
			return found;
		}
		finally
		{
			System.Threading.Monitor.Exit(lmap.lock_Renamed);
		}
	}
	
	/// <summary>
	/// Segment sizes are read one after another without their locks, so concurrent puts and removes
	/// can make the total off; size and isEmpty share this.
	/// </summary>
	public new int approximateSize()
	{
		int totsize = 0;
		for (int i = 0; i < fConcurrency; i++)
		{
			totsize += LRUMaps[i].size();
		}
		return totsize;
	}
	
	public new int size()
	{
		return approximateSize();
	}
	
	public new bool isEmpty()
	{
		return approximateSize() == 0;
	}
	
	public new bool containsKey(Object key)
	{
		int index = getIndex(key);
		return containsKey(index, key);
	}
	
	public new bool containsKey(int index, Object key)
	{
		LRUCache lmap = LRUMaps[index];
		System.Threading.Monitor.Enter(lmap.lock_Renamed);
		try
		{
			return lmap.getLookup().containsKey(key);
		}
		finally
		{
			System.Threading.Monitor.Exit(lmap.lock_Renamed);
		}
	}
	
	/// <summary>
	/// Holds only the current segment's lock; returning from inside try still releases it through
	/// finally.
	/// </summary>
	public new bool containsValue(Object value_Renamed)
	{
		for (int i = 0; i < fConcurrency; i++)
		{
			LRUCache lmap = LRUMaps[i];
			System.Threading.Monitor.Enter(lmap.lock_Renamed);
			try
			{
				HashMapGlue map = lmap.getLookup();
				if (map.containsValue(value_Renamed))
					return true;
			}
			finally
			{
				System.Threading.Monitor.Exit(lmap.lock_Renamed);
			}
		}
		return false;
	}
	
	public new Object remove(Object key)
	{
		int index = getIndex(key);
		return remove(index, key);
	}
	
	public new Object remove(int index, Object key)
	{
		LRUCache lmap = LRUMaps[index];
		System.Threading.Monitor.Enter(lmap.lock_Renamed);
		try
		{
			lmap.remove(key);
			return true;
		}
		finally
		{
			System.Threading.Monitor.Exit(lmap.lock_Renamed);
		}
	}
	
	public new void putAll()
	{
		throw new System.NotSupportedException();
	}
	
	public new void putAll(MapGlue map)
	{
		throw new System.NotSupportedException();
	}
	
	/// <summary>
	/// Segments are cleared one at a time, so a put into an already-cleared segment can survive
	/// while later segments are still being cleared.
	/// </summary>
	public new void  clear()
	{
		for (int i = 0; i < fConcurrency; i++)
		{
			LRUCache lmap = LRUMaps[i];
			System.Threading.Monitor.Enter(lmap.lock_Renamed);
			try
			{
				lmap.clear();
			}
			finally
			{
				System.Threading.Monitor.Exit(lmap.lock_Renamed);
			}
		}
	}
	
	public new SetGlue keySet()
	{
		throw new System.NotSupportedException();
	}
	
	public new CollectionGlue values()
	{
		throw new System.NotSupportedException();
	}
	
	public new SetGlue entrySet()
	{
		throw new System.NotSupportedException();
	}
	
	public IModuleFeedbackChannel getFeedback()
	{
		return fFeedback;
	}
	
	public void  setFeedback(IModuleFeedbackChannel fFeedback)
	{
		this.fFeedback = fFeedback;
	}
	
	/// <summary>
	/// Assigns the same listener to every segment without locking; the volatile field lets later
	/// removals on other threads see it.
	/// </summary>
	public void  setCallback(IOnEntryRemovedListener callback)
	{
		for (int i = 0; i < fConcurrency; i++)
		{
			LRUCache lmap = LRUMaps[i];
			lmap.fCallback = callback;
		}
	}
	
	/// <summary>
	/// Copies one segment's keys under its lock, then relocks per key to fetch the value and runs
	/// the delegate outside the lock, so the segment is not held while the callback runs; a key
	/// removed in between yields a null value. keylist is cleared after each segment so earlier
	/// keys are not revisited.
	/// </summary>
	public void  iterateThrougEntries(IOperateOnEntry delegate_Renamed)
	{
		Object key;
		Object value;
		List<Object> keylist = new List<Object>();
		MutableMapEntry entry = new MutableMapEntry(this);
		for (int i = 0; i < fConcurrency; i++)
		{
			LRUCache lmap = LRUMaps[i];
			System.Threading.Monitor.Enter(lmap.lock_Renamed);
			try
			{
				keylist.AddRange((IEnumerable<Object>)(Object) lmap.getLookup().keySet().iterator());
			}
			finally
			{
				System.Threading.Monitor.Exit(lmap.lock_Renamed);
			}
			IEnumerator<Object> iterator = keylist.GetEnumerator();
			while (iterator.MoveNext())
			{
				System.Threading.Monitor.Enter(lmap.lock_Renamed);
				try
				{
					key = iterator.Current;
					value = lmap.get_Renamed(key);
				}
				finally
				{
					System.Threading.Monitor.Exit(lmap.lock_Renamed);
				}
				entry.setKey(key);
				entry.setValue(value);
				delegate_Renamed.doOnEntry(entry);
			}
			keylist.Clear();
		}
	}
	
	/// <summary>
	/// Sums inner sizes of values: element count for ListGlue and QueueWrapper, character count for
	/// strings, nothing for nulls or other types. Values "abc" and a three-element list give 6.
	/// </summary>
	public int deepSize()
	{
		int deepSize = 0;
		for (int i = 0; i < fConcurrency; i++)
		{
			LRUCache lmap = LRUMaps[i];
			System.Threading.Monitor.Enter(lmap.lock_Renamed);
			try
			{
				IteratorGlue i1 = LRUMaps[i].getLookup().values().iterator();
				while (i1.hasNext())
				{
					Object o = i1.next();
					if (o != null && o is ListGlue)
					{
						deepSize += ((ListGlue) o).size();
					}
					else if (o != null && o is QueueWrapper)
					{
						deepSize += ((QueueWrapper) o).size();
					}
					else if (o != null && o is System.String)
					{
						deepSize += ((System.String) o).Length;
					}
				}
			}
			finally
			{
				System.Threading.Monitor.Exit(lmap.lock_Renamed);
			}
		}
		return deepSize;
	}
}
}
