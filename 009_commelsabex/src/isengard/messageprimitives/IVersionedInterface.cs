/*
 * Declares a lookup that returns a handler object for a given older interface version number.
 */
namespace com.melsabex.isengard.messageprimitives
{
    public interface IVersionedInterface
    {
        object getOldVersionHandler(int version);
    }
}
