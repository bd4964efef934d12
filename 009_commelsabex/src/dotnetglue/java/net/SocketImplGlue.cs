/*
 * Holds an empty public class with only a parameterless constructor.
 */
using System.Net.Sockets;
using com.melsabex.dotnetglue;

namespace com.melsabex.dotnetglue.java.net
{
    public class SocketImplGlue
    {
        public SocketImplGlue()
        {
        }
    }
}
