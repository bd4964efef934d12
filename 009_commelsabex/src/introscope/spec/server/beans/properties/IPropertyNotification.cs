/*
 * Declares a callback that receives found property events as an array.
 */
namespace com.melsabex.introscope.spec.server.beans.properties
{
    public interface IPropertyNotification
    {
        void handlePropertyEvents(PropertyEvent[] events);
    }
}
