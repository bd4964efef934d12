using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.adt.identityMap
{
    /// <summary>
    /// MapIterator extension, exposing direct key/value access and remove/setValue.
    /// </summary>
    public interface MapIterator : IteratorGlue
    {
        /// <summary>
        /// These new members hide the IteratorGlue ones; a call made through an IteratorGlue
        /// reference reaches the base members.
        /// </summary>
        new bool hasNext();
        new object next();
        object getKey();
        object getValue();
        new void remove();
        object setValue(object value_Renamed);
    }
}
