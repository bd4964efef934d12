/*
 * Declares parameterless callbacks for a connection coming up and going down.
 */
namespace com.melsabex.introscope.agent.connection
{
    public interface IServerConnectionNotification
    {
        void connectionUp();
        void connectionDown();
    }
}
