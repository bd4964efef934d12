/*
 * Declares an identity key whose wrapped object is returned by get_Renamed.
 */
namespace com.melsabex.util.adt
{
    public interface IIdentityKey 
    {
        object get_Renamed();
    }
}
