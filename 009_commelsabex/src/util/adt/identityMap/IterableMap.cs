using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt.identityMap
{
    /// <summary>
    /// Identity-keyed map that also exposes a MapIterator.
    /// </summary>
    public interface IterableMap : MapGlue
    {
        MapIterator mapIterator();
    }
}
