/*
 * Declares a handle to a registered message service that can unregister it.
 */
namespace com.melsabex.isengard.container
{
    public interface IMessageServiceReference 
    {
        void unregister();
    }
}
