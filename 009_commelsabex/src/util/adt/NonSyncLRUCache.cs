using com.melsabex.dotnetglue.java.util;
using System;

namespace com.melsabex.util.adt
{
    /// <summary> Non-thread safe implementation of a caching adapter class that caches a mapping
    /// between keys and values.
    /// 
    /// 
    /// </summary>
	public class NonSyncLRUCache
    {
        /// <summary> This worker class contains a link to a "real" object.  An instance of this
        /// class links it owner into a double linked list.  Using this trick, we can
        /// easily handle the LRU (and MRU) and other doubly linked events.
        /// 
        /// </summary>
        private class ValueWrapper
        {
            private NonSyncLRUCache enclosingInstance;
            public object fKey;
            public object fValue;
            public ValueWrapper fPrev;
            public ValueWrapper fNext;

            private void InitBlock(NonSyncLRUCache enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }

            public NonSyncLRUCache Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }
            }

            /// <summary> InitValueWrapper - initialize this instance.
            /// 
            /// </summary>
            /// <param name="enclosingInstance">The cache that owns this ValueWrapper.
            /// </param>
            /// <param name="key">   This object acts as the key for this ValueWrapper.
            /// </param>
            /// <param name="value_Renamed">This object is the functional value of the ValueWrapper.
            /// 
            /// </param>
            public ValueWrapper(NonSyncLRUCache enclosingInstance, object key, object value_Renamed)
            {
                InitBlock(enclosingInstance);
                fKey = key;
                fValue = value_Renamed;
                fPrev = null;
                fNext = null;
            }
        }
        /// <summary> Default constructor method</summary>
        public NonSyncLRUCache() : this(- 1)
        {
        }
        /// <summary> This worker method will clear the cache.  All resources residing in
        /// the cache will be deallocated.
        /// </summary>
        virtual public  void clear()
        {
            // Each stored value is a ValueWrapper, so it is unwrapped before objectRemoved is
            // called, just as remove passes the unwrapped value.
            IteratorGlue nodes = fLookup.values().iterator();

            // iterate the doubly linked list nodes
            while (nodes.hasNext())
            {
                objectRemoved(((ValueWrapper) nodes.next()).fValue);
            }

            // Clear the peer hash map
            fLookup.clear();
            fFirst = null;
            fLast = null;
        }

        /// <summary> size - accessor method to get the cache's size
        /// 
        /// </summary>
        /// <returns> int - the cache's size
        /// </returns>
        virtual public  int size()
        {
            return fLookup.size();
        }

        /// <summary> get - retrieves a value from the cache based on it's corresponding key
        /// 
        /// </summary>
        /// <param name="key"> Identifies the value to be retrieved
        /// 
        /// </param>
        /// <returns> Object - the retrieved value or null if the requested key is
        /// is not represented in the cache
        /// </returns>
        virtual public  object get_Renamed(object key)
        {
            // A hit moves the entry to the most recently used end, so even a read changes the
            // eviction order.
            ValueWrapper valueWrapper = (ValueWrapper) fLookup.getValue(key);
            if (valueWrapper == null)
                return null;
            updateItem(valueWrapper);

            return valueWrapper.fValue;
        }
        
        /// <summary> getLookup - this is a potentially dangerous method, as it returns an
        /// internal data structure to the world.  This is a hack necessary to
        /// support the CmClassRegistry.
        /// 
        /// </summary>
        /// <returns> HashMapGlue - the internal lookup hash map
        /// </returns>
        /// <deprecated> This method should be removed soon.
        /// </deprecated>
        protected internal virtual HashMapGlue getLookup()
        {
            return fLookup;
        }

        /// <summary> keySnapshot - return the key set as of the call of this method.
        /// 
        /// </summary>
        /// <returns> a set containing the keys mapped in this cache
        /// 
        /// </returns>
        /// <seealso cref="SetGlue">
        /// </seealso>
        public virtual SetGlue keySnapshot()
        {
            // The clone is kept in a field and replaced on every call, so the returned key set
            // stays fixed while the cache itself keeps changing.
            fSnapshot = (HashMapGlue) fLookup.Clone();
            return fSnapshot.keySet();
        }
        
        /// <summary> put - associates a key (identified by "key") with a value (identified 
        /// by "value"
        /// 
        /// 
        /// </summary>
        /// <param name="key">  The value's "primary key" that will be used to retrieve the
        /// cached value going forward
        /// 
        /// </param>
        /// <param name="value_Renamed">The value associated with key "key"  The "value" is "cached" 
        /// and may be retrieved later by 
        /// 
        /// </param>
        virtual public  void  put(object key, object value_Renamed)
        {
            // ignore cache requests when cache is functionally disabled
            if (fMaxSize == 0)
            {
                return ;
            }
            
            // add the item to the back end list
            ValueWrapper valueWrapper = new ValueWrapper(this, key, value_Renamed);
            ValueWrapper oldValueWrapper;
            
            // When the cache is full, the least recently used entry is evicted before the new one
            // goes in. With maxSize 2 and keys A, B already stored, put(C) evicts A.
            if (fMaxSize != - 1 && size() == fMaxSize)
            {
                oldValueWrapper = fFirst;
                if (oldValueWrapper != null)
                {
                    // Eviction goes through remove, so objectRemoved is called for the evicted
                    // value.
                    remove(oldValueWrapper.fKey);
                }
            }
            
            // An existing wrapper for the same key is unlinked from the list without calling
            // objectRemoved. The map entry is then overwritten by the put that follows.
            oldValueWrapper = (ValueWrapper) fLookup.getValue(key);
            if (oldValueWrapper != null)
            {
                removeItem(oldValueWrapper);
                
            }
            
            fLookup.put(key, valueWrapper);
            addItem(valueWrapper);
        }
        
        // A subclass might need to execute an action after object removed.
        protected internal virtual void  objectRemoved(object value_Renamed)
        {
        }
        
        /// <summary> remove - remove a value from the cache (as identified by the
        /// value's associated key)
        /// 
        /// </summary>
        /// <param name="key"> the objects key
        /// 
        /// </param>
        /// <returns> Object - the removed object
        /// </returns>
        virtual public  object remove(object key)
        {
            ValueWrapper valueWrapper = (ValueWrapper) fLookup.remove(key);
            if (valueWrapper == null)
                return null;

            removeItem(valueWrapper);
            // The subclass is notified only after the entry has left both the map and the list.
            objectRemoved(valueWrapper.fValue);

            return valueWrapper.fValue;
        }

        /// <summary>
        /// New or touched entries are appended at fLast, the most recently used end, and fFirst
        /// stays the eviction candidate.
        /// </summary>
        private void  addItem(ValueWrapper wrapper)
        {
            if (fFirst == null)
            {
                fFirst = wrapper;
                fLast = wrapper;
            }
            else
            {
                wrapper.fPrev = fLast;
                if (fLast != null)
                {
                    fLast.fNext = wrapper;
                }
                fLast = wrapper;
            }
        }
        private void  updateItem(ValueWrapper wrapper)
        {
            removeItem(wrapper);
            addItem(wrapper);

        }

        /// <summary>
        /// Both links are cleared at the end so that the wrapper can be appended again by addItem.
        /// </summary>
        private void  removeItem(ValueWrapper wrapper)
        {
            //make the doubly list into a singly linked list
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
        /// 0 disables caching, -1 means unbounded, and any positive value is the entry limit.
        /// </summary>
        private int fMaxSize;

        /// <summary> This lookup stores all hashed interface pointers.  It is used by the put(),
        /// get(), and remove() methods.
        /// </summary>
        private HashMapGlue fLookup;

        private HashMapGlue fSnapshot;

        private ValueWrapper fFirst;    //Least recently used item
        private ValueWrapper fLast;     //Most recently used item

        /// <summary> Non-default constructor
        /// 
        /// </summary>
        /// <param name="maxSize">The maximum size cache to maintain - A value of "-1"
        /// will make the cache have an unlimited size
        /// 
        /// </param>
        public NonSyncLRUCache(int maxSize)
        {
            // Values below -1 are rejected. 0 is accepted and makes put a no-op.
            if (maxSize < - 1)
            {
                throw new System.ArgumentException("the cache size must be at least zero (or -1 if no max size)");
            }

            fMaxSize = maxSize;
            fLookup = new HashMapGlue();
            fFirst = null;
            fLast = null;
        }
    }
}
