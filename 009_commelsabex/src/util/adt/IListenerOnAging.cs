/*
 * Declares a listener that is told an aged key and value, its date, and the current aging value.
 */
namespace com.melsabex.util.adt
{
    public interface IListenerOnAging 
    {
        void onAging(object agedKey, object agedValue, long dateOfAgedObject, long currentAgingValue);
    }
}
