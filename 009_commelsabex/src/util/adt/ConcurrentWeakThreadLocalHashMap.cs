using com.melsabex.util.heartbeat;

using com.melsabex.util.feedback;

namespace com.melsabex.util.adt
{

	/// <summary>  A ConcurrentWeakThreadLocalHashMap is a ConcurrentWeakBehaviorThreadLocalHashMap that supports the IWeakMap interface.
	///
	/// </summary>
	public class ConcurrentWeakThreadLocalHashMap : AConcurrentWeakBehaviorThreadLocalHashMap, IWeakMap
	{
		private const long serialVersionUID = 1L;

		public ConcurrentWeakThreadLocalHashMap(IntervalHeartbeat beat, IModuleFeedbackChannel feedback, bool useThreadLocal, long staleCheckFrequency) : base(beat, feedback, useThreadLocal, staleCheckFrequency)
		{
		}
		public ConcurrentWeakThreadLocalHashMap(IntervalHeartbeat beat, IModuleFeedbackChannel feedback, bool useThreadLocal, int initialSize, int threadLocalSize, float loadFactor, long staleCheckFrequency, int numThreads) : base(beat, feedback, useThreadLocal, initialSize, threadLocalSize, loadFactor, staleCheckFrequency, numThreads)
		{
		}
		/// <summary>
		/// The parameterless constructor leaves every setting to the base class defaults.
		/// </summary>
		public ConcurrentWeakThreadLocalHashMap()
		{
		}
		
		/// <summary>Adds the provided key and value to the WeakMap.  The key is used for stale entry removal </summary>
		/// <param name="key">key
		/// </param>
		/// <param name="value_Renamed">value
		/// </param>
		/// <returns> Object or null
		/// </returns>
		public virtual System.Object putWeak(System.Object key, System.Object value_Renamed)
		{
			// The key is wrapped with the reference queue, so stale entries can be found later
			// through that queue.
			return put(new WeakReferenceKey(key, fWeakReferenceQueue), value_Renamed);
		}
		
		/// <summary>  Removes the specified key and originally mapped object from the WeakMap.
		/// Returns true if the key-value pair was removed, otherwise returns false.
		/// 
		/// </summary>
		/// <param name="key">key
		/// </param>
		/// <param name="value_Renamed">value
		/// </param>
		/// <returns> boolean 
		/// </returns>
		public virtual bool removeWeak(System.Object key, System.Object value_Renamed)
		{
			// Lookups wrap the key in SimpleReferenceKey, which matches a stored key when its
			// Equals agrees with the referent's Equals. A null key therefore never matches.
			return remove(new SimpleReferenceKey(key), value_Renamed) != null;
		}
		
		/// <summary> Removes the mapped value for the specified key from this map if present.
		/// 
		/// </summary>
		/// <param name="key">key
		/// </param>
		/// <returns> the removed value or null
		/// </returns>
		public virtual System.Object removeWeak(System.Object key)
		{
			return remove(new SimpleReferenceKey(key));
		}
		
		/// <summary> Retrieves the value associated with the provided key,
		///  or returns null if the key cannot be found.
		/// 
		/// </summary>
		/// <param name="key">
		/// </param>
		/// <returns> 
		/// </returns>
		public virtual System.Object getWeak(System.Object key)
		{
			// With thread locals on and consolidation off, this reads only the calling thread's
			// local map.
			return get_Renamed(new SimpleReferenceKey(key));
		}
		
		/// <summary> Determine whether the provided key is contained by the weak map.
		/// 
		/// </summary>
		/// <param name="key">
		/// </param>
		/// <returns> 
		/// </returns>
		public virtual bool containsWeakKey(System.Object key)
		{
			return containsKey(new SimpleReferenceKey(key));
		}
		
		protected internal static readonly Module kModule = new Module("ConcurrentWeakThreadLocalHashMap");
	}
}
