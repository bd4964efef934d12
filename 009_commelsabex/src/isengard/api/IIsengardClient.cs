/*
 * Declares callbacks for losing and gaining the connection to the Isengard server.
 */
namespace com.melsabex.isengard.api
{
    public interface IIsengardClient
    {
        void lostConnectionToIsengardServer();

        void connectedToIsengardServer();
    }
}
