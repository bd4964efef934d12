/*
 * Declares a value holder that is read back through its get_Renamed method.
 */
namespace com.melsabex.util.adt
{
    public interface IAgedValue 
    {
        object get_Renamed();
    }
}
