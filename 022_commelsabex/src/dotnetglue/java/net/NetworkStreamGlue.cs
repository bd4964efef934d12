/*
 * Exposes the Socket that a NetworkStream wraps through the public GetSocket method. Each
 * constructor passes its arguments unchanged to the matching NetworkStream constructor.
 */
using System.IO;
using System.Net.Sockets;

namespace com.melsabex.dotnetglue.java.net
{
    public class NetworkStreamGlue : NetworkStream
    {
        public NetworkStreamGlue(Socket socket)
            : base(socket)
        {
        }

        public NetworkStreamGlue(Socket socket, bool ownsSocket)
            : base(socket, ownsSocket)
        {
        }

        public NetworkStreamGlue(Socket socket, FileAccess access)
            : base(socket, access)
        {
        }

        public NetworkStreamGlue(Socket socket, FileAccess access, bool ownsSocket)
            : base(socket, access, ownsSocket)
        {
        }

        ~NetworkStreamGlue()
        {
            // On finalization, only the Dispose(false) path of the base stream runs.
            Dispose(false);
        }

        public Socket GetSocket()
        {
            return Socket;
        }
    }
}
