/*
 * Its put, get, remove and contains methods all carry a Weak suffix, and put and remove return
 * objects.
 */
namespace com.melsabex.util.adt
{
    /// <summary>WeakHashMap clone exposed through IConcurrentMapFactory.</summary>
    public interface IWeakIdentityMap 
    {
        object putWeak(object key, object value_Renamed);

        object getWeak(object key);

        object removeWeak(object key);

        bool containsWeakKey(object key);
    }
}
