/*
 * Declares a notification that is called when a message pipe closes.
 */
namespace com.melsabex.isengard.messageprimitives.pipe
{
    public interface IMessagePipeNotification
    {
        void pipeClosed();
    }
}
