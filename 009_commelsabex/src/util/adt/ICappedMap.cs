/*
 * Declares a setter for the removal callback and iteration over entries through an
 * IOperateOnEntry.
 */
namespace com.melsabex.util.adt
{
    public interface ICappedMap 
    {
        void setCallback(IOnEntryRemovedListener callback);

        void iterateThrougEntries(IOperateOnEntry delegate_Renamed);
    }
}
