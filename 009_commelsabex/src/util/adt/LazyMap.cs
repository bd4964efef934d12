/*
 * Presents a map whose keys are known up front, from the provider's key set plus an extra key set.
 * Values are fetched from the provider only when a key is first read, and are then cached in the
 * backing map fMap. size counts virtual keys by adding the sizes of the two key sets and
 * subtracting devirtualizedElementsCount, the number of virtual keys already copied into fMap. put
 * and putAll raise that counter, while clear and changeMap reset it. values and entrySet fetch
 * every virtual key through getValue, after which size reads fMap alone.
 */
using System;

using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt
{
	
	public class LazyMap : MapGlue
	{
		private ILazyMapProvider provider;
		/// <summary>No key check is done here. so be sure to have a good one.. ;) </summary>
		private SetGlue fAdditionalKeys;
		private SetGlue fKeys;
		/// <summary>The actual map where the data is being stored </summary>
		protected internal volatile MapGlue fMap;
		private volatile bool hasBeenDevirtualized;
		private volatile int devirtualizedElementsCount;
		private bool hasStrictKeyCheck;
		/// <summary>
		/// Sentinel stored in fMap when the provider returns null for a key, so the key counts as
		/// fetched and the provider is not asked again. getValue turns it back into null, and it is
		/// always compared by reference.
		/// </summary>
		public static readonly System.Object NULL = new System.Object();
		private volatile int staticSize;
		
		public LazyMap(ILazyMapProvider provider) : this(provider, new HashMapGlue(), new HashSetGlue(), true)
		{
		}
		
		public LazyMap(ILazyMapProvider provider, MapGlue map) : this(provider, map, new HashSetGlue(), true)
		{
		}
		
		public LazyMap(ILazyMapProvider provider, MapGlue map, SetGlue additionalKeys, bool hasStrictKeyCheckAndSize)
		{
			this.provider = provider;
			this.fMap = map;
			this.fAdditionalKeys = additionalKeys;
			this.hasStrictKeyCheck = hasStrictKeyCheckAndSize;
			fKeys = provider.getKeySet();
			if (!hasStrictKeyCheckAndSize)
			{
				provider.warn("Lazy map initialized with not strict check on keys. Size() method will not be reliable");
			}
		}
		
		public LazyMap(ILazyMapProvider provider, SetGlue additionalKeys) : this(provider, new HashMapGlue(), additionalKeys, true)
		{
		}
		
		public virtual int size()
		{
			if (hasBeenDevirtualized)
			{
				return fMap.size();
			}
			// Example: 3 provider keys and 2 additional keys with fMap empty give 5. After
			// getValue caches one of them, fMap holds 1 entry and the counter is 1, so the result
			// stays 1 + 5 - 1 = 5.
			return fMap.size() + getStaticSize() - devirtualizedElementsCount;
		}

		private int getStaticSize()
        {
			// The sum is cached on first use, and zero marks it as not yet computed. With two
			// empty key sets it is therefore recomputed on each call. Once cached, later changes
			// to either key set are not seen.
			if (staticSize == 0)
			{
				staticSize = fKeys.size() + fAdditionalKeys.size();
			}
			return staticSize;
		}
		
		public virtual bool isEmpty()
		{
			return false;
		}
		
		public virtual bool containsKey(System.Object key)
		{
			return fMap.containsKey(key) || containsVirtualKey(key);
		}
		
		private bool containsVirtualKey(System.Object key)
		{
			return fAdditionalKeys.contains(key) || fKeys.contains(key);
		}
		
		public virtual bool containsValue(System.Object value_Renamed)
		{
			provider.warn("containsValue is not implemented");
			return false;
		}
		
		public virtual System.Object getValue(System.Object key)
		{
			if (fMap.containsKey(key))
			{
				System.Object aux = fMap.getValue(key);
				if (aux == NULL)
				{
					return null;
				}
				else
				{
					return aux;
				}
			}
			else
			{
				System.Object returnValue;
				// In strict mode only keys from the two virtual sets reach the provider. Any other
				// missing key returns null and nothing is cached.
				if (hasStrictKeyCheck)
				{
					if (containsVirtualKey(key))
					{
						try
						{
							System.Object aux = provider.get_Renamed(key);
							if (aux == null)
							{
								fMap.put(key, NULL);
							}
							else
							{
								fMap.put(key, aux);
							}
							devirtualizedElementsCount++;
							returnValue = aux;
						}
						catch (DoesNotHaveTheKeyException)
						{
							// When the provider lacks a listed key, nothing is cached and the
							// counter is unchanged, so a later read asks the provider again.
							provider.warn("The key " + key + " is marked in the virtual set of keys but it has not been satisfied by the virtual provider");
							returnValue = null;
						}
					}
					else
					{
						return null;
					}
				}
				else
				{
					// Without the strict check, every missing key goes to the provider. A
					// successful result is cached and counted even if the key was never in either
					// virtual set.
					try
					{
						System.Object aux = provider.get_Renamed(key);
						if (aux == null)
						{
							fMap.put(key, NULL);
						}
						else
						{
							fMap.put(key, aux);
						}
						devirtualizedElementsCount++;
						returnValue = aux;
					}
					catch (DoesNotHaveTheKeyException)
					{
						returnValue = null;
					}
				}
				return returnValue;
			}
		}
		
		public virtual System.Object put(System.Object key, System.Object value_Renamed)
		{
			System.Object returnValue = fMap.put(key, value_Renamed);
			if (hasStrictKeyCheck)
			{
				if (containsVirtualKey(key))
				{
					// A null return from fMap.put is taken to mean the key was new to fMap, so a
					// virtual key is counted on its first put.
					if (returnValue == null)
					{
						devirtualizedElementsCount++;
					}
				}
			}
			return returnValue;
		}
		
		public virtual System.Object remove(System.Object key)
		{
			throw new System.NotSupportedException("LazyMap does not support remove");
		}
		
		public virtual void  putAll(MapGlue t)
		{
			if (hasStrictKeyCheck)
			{
				IteratorGlue keyIterator = t.keySet().iterator();
				while (keyIterator.hasNext())
				{
					System.Object key = keyIterator.next();
					// Keys are counted before fMap.putAll runs, so keys already in fMap are not
					// counted a second time.
					if (containsVirtualKey(key) && !fMap.containsKey(key))
					{
						devirtualizedElementsCount++;
					}
				}
			}
			fMap.putAll(t);
		}
		
		public virtual void  clear()
		{
			// staticSize stays cached, so after clear, size equals the combined size of the two
			// key sets.
			this.hasBeenDevirtualized = false;
			this.devirtualizedElementsCount = 0;
			fMap.clear();
		}
		
		public virtual SetGlue keySet()
		{
			// Builds a fresh union of the three sets, so changes to the returned set do not reach
			// this map.
			SetGlue keys = new HashSetGlue();
			keys.addAll(fMap.keySet());
			keys.addAll(fAdditionalKeys);
			keys.addAll(fKeys);
			return keys;
		}
		
		protected internal virtual SetGlue getProviderKeys()
		{
			return fKeys;
		}
		
		protected internal virtual SetGlue getAdditionalKeys()
		{
			return fAdditionalKeys;
		}
		
		public virtual CollectionGlue values()
		{
			return deVirtualize(createValue, new ArrayListGlue());
		}
		
		private CollectionGlue deVirtualize(DoWithKeyValue createValue, CollectionGlue returnValue)
		{
			// The flag is set first so that size reads fMap alone from here on.
			this.hasBeenDevirtualized = true;
			SetGlue handledKeys = new HashSetGlue();
			IteratorGlue keyIterator;
			object key;
			object val;
			keyIterator = fKeys.iterator();
			while (keyIterator.hasNext())
			{
				key = keyIterator.next();
				// getValue caches the value in fMap as a side effect. handledKeys keeps the final
				// loop from emitting the same key a second time.
				val = getValue(key);
				//the value should have been put into the backing map now
				handledKeys.add(key);
				if (val != null && val != NULL)
				{
					//create entry safely
					returnValue.add(createValue.doWithKeyValue(key, val));
				}
			}
			keyIterator = fAdditionalKeys.iterator();
			while (keyIterator.hasNext())
			{
				key = keyIterator.next();
				val = getValue(key);
				//the value should have been put into the backing map now
				handledKeys.add(key);
				if (val != null && val != NULL)
				{
					//create entry safely
					returnValue.add(createValue.doWithKeyValue(key, val));
				}
			}
			// This loop picks up entries that were put directly and whose keys are in neither
			// virtual set.
			keyIterator = fMap.entrySet().iterator();
			while (keyIterator.hasNext())
			{
				MapEntryGlue entry = (MapEntryGlue) keyIterator.next();
				if (!handledKeys.contains(entry.getKey()))
				{
					returnValue.add(createValue.doWithKeyValue(entry.getKey(), entry.getValue()));
				}
			}
			return returnValue;
		}
		
		public virtual SetGlue entrySet()
		{
			return (SetGlue) deVirtualize(createEntry, new HashSetGlue());
		}
		
		/// <summary> this call has to be made with extreme care. All the keys put into this map</summary>
		/// <summary> need to have the same meaning in the new map.. Using the same provider.</summary>
		/// <param name="newSupportMap"></param>
		public virtual void  changeMap(MapGlue newSupportMap)
		{
			if (newSupportMap == (MapGlue) this)
			{
				throw new ArgumentException("Cannot have myself as support map");
			}
			// Values already fetched from the provider are copied into the new backing map before
			// it replaces fMap.
			newSupportMap.putAll(fMap);
			//put the devirtualized values in
			// so now we can put the new map to our support map
			fMap = newSupportMap;
			this.hasBeenDevirtualized = false;
			this.devirtualizedElementsCount = 0;
		}
		
		private abstract class DoWithKeyValue
		{
			public abstract object doWithKeyValue(object key, object value);
		}
		
		private sealed class LazyMapEntry : MapEntryGlue
		{
			internal object key;
			internal object value;
			internal LazyMapEntry(object k, object v)
			{
				key = k;
				value = v;
			}
			public object getKey()
			{
				return key;
			}
			
			public object getValue()
			{
				return value;
			}
			
			public object setValue(object value)
			{
				return value;
			}
		}
		
		public sealed class DoesNotHaveTheKeyException:System.Exception
		{
		}
		
		public interface ILazyMapProvider
		{
			void  warn(string string_Renamed);
			SetGlue getKeySet();
			object get_Renamed(object key);
		}
		
		static LazyMap()
		{
			// Two shared strategy objects: createEntry wraps each pair in a LazyMapEntry for
			// entrySet, and createValue returns only the value for values.
			createEntry = new AnonymousClassDoWithKeyValue();
			createValue = new AnonymousClassDoWithKeyValue1();
		}
		private static readonly DoWithKeyValue createEntry;

		private class AnonymousClassDoWithKeyValue : DoWithKeyValue
		{
			public override object doWithKeyValue(object key, object value)
			{
				return new LazyMapEntry(key, value);
			}
		}
		private static readonly DoWithKeyValue createValue;

		private class AnonymousClassDoWithKeyValue1 : DoWithKeyValue
		{
			public override object doWithKeyValue(object key, object value)
			{
				return value;
			}
		}
	}
}
