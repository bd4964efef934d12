/*
 * Set facade over a weak hash map glue that stores each member as a key mapped to the shared
 * kPRESENT marker. Membership, size and iteration all come from the map's keys. addAll and
 * containsAll throw UnimplementedException.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.wilyassert;

using System;
namespace com.melsabex.util.adt
{
	public sealed class WeakHashSet
    {
        private static readonly System.Object kPRESENT = new System.Object();

        private WeakHashMapGlue fInternalMap;

        public WeakHashSet() 
        {
            fInternalMap = new WeakHashMapGlue();
        }

        public WeakHashSet(WeakHashSet t) 
        {
            fInternalMap = new WeakHashMapGlue((MapGlue) t.fInternalMap);
        }

        public SetGlue entrySet() 
        {
            return fInternalMap.entrySet();
        }

        public SetGlue keySet() 
        {
            return fInternalMap.keySet();
        }

        public bool isEmpty() 
        {
            return fInternalMap.isEmpty();
        }

        public int size() 
        {
            return fInternalMap.size();
        }

        public bool remove(System.Object o) 
        {
            // True only when a mapping existed and its value was the marker, which every add
            // stores.
            return fInternalMap.remove(o) == kPRESENT;
        }

        public bool add(System.Object o) {
            // The map returns null for a key it did not hold, so true means the object was newly
            // added.
            return fInternalMap.put(o, kPRESENT) == null;
        }

		public bool addAll(CollectionGlue c){
            throw new UnimplementedException("Not a supported method");
        }

        public void clear() {
            fInternalMap.clear();
        }

        public bool contains(System.Object o){
            return fInternalMap.containsKey(o);
        }

        public bool containsAll(CollectionGlue c) {
            throw new UnimplementedException("Not a supported method");
        }

        public override bool Equals(System.Object o) {
            // Equality is delegated to the support helper, which compares the underlying map
            // viewed as a collection with o. GetHashCode stays the default per-instance hash.
            return SupportClass.EqualsSupport.Equals((System.Collections.ICollection) (object) fInternalMap, o);
        }

        public IteratorGlue iterator() {
            return fInternalMap.keySet().iterator();
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }
      }
    }
