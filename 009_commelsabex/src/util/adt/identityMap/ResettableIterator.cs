using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt.identityMap
{
    /// <summary>IteratorGlue that can be reset to the start position.</summary>
    public interface ResettableIterator : IteratorGlue
    {
        void reset();
    }
}
