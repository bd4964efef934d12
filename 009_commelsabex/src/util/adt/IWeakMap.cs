/*
 * Offers the same four Weak-suffixed put, get, remove and contains methods as IWeakIdentityMap.
 */
namespace com.melsabex.util.adt
{
    /// <summary>WeakHashMap-like clone (equals-based) exposed through IConcurrentMapFactory.</summary>
    public interface IWeakMap 
    {
        object putWeak(object key, object value_Renamed);

        object getWeak(object key);

        object removeWeak(object key);

        bool containsWeakKey(object key);
    }
}
