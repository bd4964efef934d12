/*
 * Declares matching against the current state and against added, changed or removed state arrays,
 * each returning the matching collection.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.isengard.ongoingquery
{
    public interface IQueriable
    {
        CollectionGlue matchState();

        CollectionGlue matchAddedState(object[] state);

        CollectionGlue matchChangedState(object[] state);

        CollectionGlue matchRemovedState(object[] state);
    }
}
