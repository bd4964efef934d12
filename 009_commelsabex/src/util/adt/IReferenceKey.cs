/*
 * Declares a reference key whose held object is returned by get_Renamed.
 */
namespace com.melsabex.util.adt
{
    public interface IReferenceKey
    {
        object get_Renamed();
    }
}
