using com.melsabex.wilyassert;
namespace com.melsabex.util.adt
{
	/// <summary>
	/// A cache that tells each ICacheable value when it is added to the cache and when it is
	/// removed.
	/// </summary>
	public class NotifyingCache : Cache
    {
        /// <summary> default constructor for the notifying cache</summary>

        public NotifyingCache()
        {
        }
        
        /// <summary> notifying cache constructor that accepts a max size for the cache</summary>
        public NotifyingCache(int maxSize) : base(maxSize)
        {
        }
        
        /// <summary> notifying cache constructor that accepts a max size and enforce value uniqueness
        /// for the cache
        /// </summary>
        public NotifyingCache(int maxSize, bool uniqueValues)
		    : base(maxSize, uniqueValues)
        {
        }
        
        /// <summary> put - The client is providing a key and a value and is asking the cache to cache the value information.
        /// 
        /// Precondition - input value object must implement com.Melsabex.util.ICacheable
        /// 
        /// </summary>
        /// <param name="key">         The cache lookup key
        /// 
        /// </param>
        /// <param name="value_Renamed">   the cached value to be inserted in the cache
        /// 
        /// </param>

        public override void  put(object key, object value_Renamed)
        {
            lock (this)
            {
                Assertion.melsabexAssert(value_Renamed is ICacheable);
                // The cast selects the ICacheable overload, so the object overload does not call
                // itself recursively.
                put(key, (ICacheable) value_Renamed);
            }
        }

        /// <summary> put - The client is providing a key and a value and is asking the cache to cache the value information.
        /// 
        /// 
        /// </summary>
        /// <param name="key">         The cache lookup key
        /// 
        /// </param>
        /// <param name="value_Renamed">   the cached value to be inserted in the cache
        /// 
        /// </param>

        public virtual void  put(object key, ICacheable value_Renamed)
        {
            lock (this)
            {
                base.put(key, value_Renamed);
                // The value is told about the add only after base.put has finished, so any
                // eviction notice for an older entry arrives first.
                value_Renamed.ICacheable_addedToCache(this);
            }
        }

        protected internal override void  objectRemoved(object value_Renamed)
        {
            //	Notify the cacheable object that it is being removed from the cache.
            
            Assertion.melsabexAssert(value_Renamed is ICacheable);
            ICacheable cacheable = (ICacheable) value_Renamed;
            // Every removal path of the base cache ends here, so each value must implement
            // ICacheable or the cast fails.
            cacheable.ICacheable_removedFromCache(this);
        }
    }
}
