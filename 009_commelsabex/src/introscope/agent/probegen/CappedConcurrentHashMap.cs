using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;

namespace com.melsabex.introscope.agent.probegen
{
	/// <summary>
	/// Concurrent map that stops accepting new keys once the count of successful inserts reaches
	/// maxSize.
	/// </summary>
	public class CappedConcurrentHashMap : ConcurrentHashMap 
	{
		// this is done because the ConcurrentHashMap does a non-permissable conversion from NULL to Object
		public new static readonly Object DUMMY_VALUE = new Object();

        /// <summary>
        /// Counts only inserts made through putIfAbsent; removals never decrement it.
        /// </summary>
        private  AtomicInteger currentSize = new AtomicInteger(0);
        private  AtomicInteger maxSize = new AtomicInteger();

		/// <summary>
		/// Creates an empty heterogeneous map with size and a default load factor.
		/// </summary>
		/// <param name="size">the maximum size for this map</param>
		public CappedConcurrentHashMap(int size):base()
            {
                maxSize.set_Renamed(size);
            }

	
                public override Object putIfAbsent(Object key, Object value) {
                    
                    // The check and the insert are separate steps, so concurrent callers can push
                    // the count past the cap.
                    if (checkSize()) {
						
                        Object retVal = base.putIfAbsent(key, value);
                        // A null result means the key was new; an existing key leaves the count
                        // unchanged.
                        if (retVal == null) {
		                    currentSize.incrementAndGet();
                        }
                        
                        return retVal;
                    }else{
						// A rejected insert returns DUMMY_VALUE, which callers see as "already
						// present".
						return DUMMY_VALUE;
                    }
                }

                private Boolean checkSize() {
                    // Holds while currentSize < maxSize; a cap of 0 or less rejects every insert.
                    return (currentSize.get() <= maxSize.get() - 1);
                }
                /// <summary>
                /// Returns the tracked insert count, not the live entry count.
                /// </summary>
                public new int Size() {
                    return currentSize.get();
                }
                internal void ResetMaxSize(int v)
                {
                    // Lowering the cap below the current count blocks further inserts but evicts
                    // nothing.
                    maxSize.getAndSet(v);
                }
            }
}
