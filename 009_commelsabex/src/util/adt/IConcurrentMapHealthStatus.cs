/*
 * Declares access to an iterator over the current map health status items.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt
{
    public interface IConcurrentMapHealthStatus 
    {
        IteratorGlue getCurrentHealthStatusItems();
    }
}
