/*
 * Declares the client side of a remote transport, which writes its version and connects to a group
 * using reconnect properties.
 */
using com.melsabex.dotnetglue.java.io;
using com.melsabex.util.properties;

namespace com.melsabex.isengard.postofficehub.link
{
    public interface IRemoteClientTransport : IRemoteTransport
    {
        void writeVersion(DataOutputGlue out_Renamed);

        string connect(string groupName, string credential, IndexedProperties reconnectToProperties);
    }
}
