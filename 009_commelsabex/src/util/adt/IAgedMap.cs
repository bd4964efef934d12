/*
 * Each method takes a key and returns an object, for putting a value, reading it, or putting it
 * only when the key is absent.
 */
namespace com.melsabex.util.adt
{
    /// <summary>Aging map exposing addAged/getAged/addAgedIfAbsent.</summary>
    public interface IAgedMap 
    {
        object addAged(object key, object value_Renamed);

        object getAged(object key);

        object addAgedIfAbsent(object key, object value_Renamed);
    }
}
