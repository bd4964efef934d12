/*
 * Declares a notification that is told which CallbackConnector is closing.
 */
namespace com.melsabex.isengard.messageprimitives.callback
{
    public interface ICallbackConnectorCloseNotification
    {
        void closing(CallbackConnector connector);
    }
}
