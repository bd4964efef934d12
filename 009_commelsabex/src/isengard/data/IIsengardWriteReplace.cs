/*
 * Declares one writeReplace method that returns an object for Isengard data types.
 */
namespace com.melsabex.isengard.data
{
    public interface IIsengardWriteReplace 
    {
        object writeReplace();
    }
}
