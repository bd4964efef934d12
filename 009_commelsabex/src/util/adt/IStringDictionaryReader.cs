using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt
{
    /// <summary>
    /// A subset of Map methods which is guaranteed to be read-only access.
    /// </summary>
    public interface IStringDictionaryReader 
    {
        string getValue(string key);

        int size();

        bool isEmpty();

        bool containsKey(string key);

        bool containsValue(string value_Renamed);

        MapGlue newMap();
    }
}
