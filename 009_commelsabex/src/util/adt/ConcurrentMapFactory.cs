using System;
using System.Reflection;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.lang.reference;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.util.container;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;

namespace com.melsabex.util.adt
{
	/// <summary>
	/// The map factory ConcurrentFactoryLoader loads by name: every map it hands out is safe for
	/// concurrent use and is also a MapGlue, since callers cast the weak and aged maps to MapGlue
	/// to walk or clear them. Each call makes a new map; the name only labels it.
	/// </summary>
	public class ConcurrentMapFactory : IConcurrentMapFactory
	{
		private IModuleFeedbackChannel fFeedback;

		/// <summary>Caches by name, for getConcurrentCache.</summary>
		private ConcurrentHashMap fCaches = new ConcurrentHashMap();

		public ConcurrentMapFactory()
		{
		}

		public ConcurrentMapFactory(IModuleFeedbackChannel feedback, IndexedProperties properties)
		{
			fFeedback = feedback;
		}

		/// <summary>
		/// Keeps the feedback channel; the maps made here need no periodic work, so the heartbeat is
		/// not used.
		/// </summary>
		public virtual void startConcurrentMapFactory(IModuleFeedbackChannel feedback, IntervalHeartbeat beat)
		{
			fFeedback = feedback;
		}

		public virtual MapGlue getConcurrentMap(string name)
		{
			return new ConcurrentHashMap();
		}

		/// <summary>A map whose values are kept dated: its entries hold IAgedValue wrappers.</summary>
		public virtual IAgedMap getConcurrentAgingMap(string name)
		{
			return new ConcurrentAgedMap();
		}

		/// <summary>Keys held weakly and compared with Equals.</summary>
		public virtual IWeakMap getConcurrentWeakMap(string name)
		{
			return new ConcurrentWeakMap(new ConcurrentHashMap(), false);
		}

		/// <summary>Keys held weakly and compared by identity.</summary>
		public virtual IWeakIdentityMap getConcurrentWeakIdentityMap(string name)
		{
			return new ConcurrentWeakMap(new ConcurrentHashMap(), true);
		}

		/// <summary>As getConcurrentWeakIdentityMap, over a least-recently-used map of the default size.</summary>
		public virtual IWeakIdentityMap getConcurrentCappedWeakIdentityMap(string name)
		{
			return new ConcurrentWeakMap(new ConcurrentHighPerformanceLRUHashMap(), true);
		}

		/// <summary>A least-recently-used map of the default size.</summary>
		public virtual MapGlue getConcurrentCappedMap(string string_Renamed)
		{
			return new ConcurrentHighPerformanceLRUHashMap();
		}

		/// <summary>The cache of that name, made by newConcurrentCache on first use.</summary>
		public virtual System.Object getConcurrentCache(System.String className, System.String cacheName, int size_Renamed)
		{
			System.Object cache = fCaches.get_Renamed(cacheName);
			if (cache == null)
			{
				cache = newConcurrentCache(className, cacheName, size_Renamed);
				if (cache != null)
				{
					System.Object previous = fCaches.putIfAbsent(cacheName, cache);
					if (previous != null)
					{
						cache = previous;
					}
				}
			}
			return cache;
		}

		public virtual System.Object newConcurrentCache(System.String className, System.String cacheName, int size, bool secondary, Mutex editMutex)
		{
			return newConcurrentCache(className, cacheName, size);
		}

		/// <summary>
		/// An instance of the named class, built with its (int size) constructor; null, reported to
		/// the feedback channel, when that fails.
		/// </summary>
		public virtual System.Object newConcurrentCache(System.String className, System.String cacheName, int size)
		{
			try
			{
				return ClassGlue.getConstructor(ClassGlue.forName(className), new System.Type[]{typeof(int)}).Invoke(new object[]{size});
			}
			catch (System.Exception e)
			{
				if (fFeedback != null)
				{
					fFeedback.error("Error while creating concurrent cache " + cacheName + " of class " + className);
					fFeedback.debug("newConcurrentCache()", e);
				}
				return null;
			}
		}

		/// <summary>A value with the time it was stored.</summary>
		private class AgedValue : DatedValue, IAgedValue
		{
			public AgedValue(System.Object referent) : base(referent)
			{
			}
		}

		private class ConcurrentAgedMap : ConcurrentHashMap, IAgedMap
		{
			private static System.Object unwrap(System.Object aged)
			{
				return aged == null ? null : ((IAgedValue) aged).get_Renamed();
			}

			public virtual object addAged(object key, object value_Renamed)
			{
				return unwrap(put(key, new AgedValue(value_Renamed)));
			}

			public virtual object getAged(object key)
			{
				return unwrap(get_Renamed(key));
			}

			public virtual object addAgedIfAbsent(object key, object value_Renamed)
			{
				return unwrap(putIfAbsent(key, new AgedValue(value_Renamed)));
			}
		}

		/// <summary>
		/// Weak keys over a concurrent map: the map's own keys are WeakIdentityKey (by identity) or
		/// WeakReferenceKey (by Equals), so walking entrySet gives the weak references; entries whose
		/// key was collected are dropped on the next putWeak.
		/// </summary>
		private class ConcurrentWeakMap : MapGlue, IWeakMap, IWeakIdentityMap
		{
			private MapGlue fMap;
			private bool fIdentity;
			private ReferenceQueueGlue fQueue = new ReferenceQueueGlue();

			public ConcurrentWeakMap(MapGlue map, bool identity)
			{
				fMap = map;
				fIdentity = identity;
			}

			private object lookupKey(object key)
			{
				return fIdentity ? (object) new SimpleIdentityKey(key) : new SimpleReferenceKey(key);
			}

			public virtual object putWeak(object key, object value_Renamed)
			{
				ReferenceGlue stale;
				while ((stale = fQueue.poll()) != null)
				{
					fMap.remove(stale);
				}
				return fMap.put(fIdentity ? (object) new WeakIdentityKey(key, fQueue) : new WeakReferenceKey(key, fQueue), value_Renamed);
			}

			public virtual object getWeak(object key)
			{
				return fMap.getValue(lookupKey(key));
			}

			public virtual object removeWeak(object key)
			{
				return fMap.remove(lookupKey(key));
			}

			public virtual bool containsWeakKey(object key)
			{
				return fMap.containsKey(lookupKey(key));
			}

			public virtual void clear() { fMap.clear(); }
			public virtual bool containsKey(Object key) { return fMap.containsKey(key); }
			public virtual bool containsValue(Object valueToTest) { return fMap.containsValue(valueToTest); }
			public virtual SetGlue entrySet() { return fMap.entrySet(); }
			public virtual Object getValue(Object key) { return fMap.getValue(key); }
			public virtual bool isEmpty() { return fMap.isEmpty(); }
			public virtual SetGlue keySet() { return fMap.keySet(); }
			public virtual Object put(Object key, Object newValue) { return fMap.put(key, newValue); }
			public virtual void putAll(MapGlue t) { fMap.putAll(t); }
			public virtual Object remove(Object key) { return fMap.remove(key); }
			public virtual int size() { return fMap.size(); }
			public virtual CollectionGlue values() { return fMap.values(); }
		}
	}
}
