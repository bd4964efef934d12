/*
 * Client side of the login exchange that follows the handshake. writeVersion sends the protocol
 * version as an int, and connect exchanges the group name, node name, credential and serialization
 * mode with the server before passing the streams to completeConnection.
 */
using System;

using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.postofficehub;
using com.melsabex.isengard.postofficehub.auth;
using com.melsabex.isengard.postofficehub.link;
using com.melsabex.util.exception;
using com.melsabex.util.heartbeat;
using com.melsabex.util.properties;
namespace com.melsabex.isengard.postofficehub.link.v1
{
    /// <summary>	Base class for all client transports
	/// 
	/// </summary>
    public abstract class ABaseClientTransport : ABaseTransport, IRemoteClientTransport
    {
        #region IRemoteClientTransport Members

        public ABaseClientTransport(int version)
            : base(version)
        {
        }

        public virtual void writeVersion(DataOutputGlue os)
        {
            os.writeInt(getIsengardProtocolVersion());
        }


        public virtual String connect(String groupName, String credential, IndexedProperties reconnectToProperties)
        {
            ABaseTransport.DataStreams streams = createStreams(getRawInputStream(), getRawOutputStream(), false);
            DataOutputStreamGlue os = streams.getDataOutputStream();
            DataInputStreamGlue is_Renamed = streams.getDataInputStream();

            // Each write is flushed before the read that answers it: the server's node name comes
            // back only after the group name is sent, and the auth result only after the
            // credential.
            os.writeUTF(groupName);
            os.Flush();
            String nodeName = is_Renamed.readUTF();
            setNodeName(nodeName);
            os.writeUTF(credential);
            os.Flush();
            bool authenticated = is_Renamed.readBoolean();

            if (!authenticated)
            {
                // When the server rejects the login it sends a reason string, which is thrown as a
                // FailedToAuthenticateException.
                String reason = is_Renamed.readUTF();
                throw new FailedToAuthenticateException(reason);
            }
            else
            {
                String text = is_Renamed.readUTF();
                int mode = getTransportConfiguration().getSerializationMode();
                // The configured mode is sent as one byte, and the same value selects the local
                // serialization handler, so both sides use the same mode before any messages flow.
                os.writeByte(mode);
                os.Flush();

                setSerializationHandler(mode);

                completeConnection(streams, new SessionBasedMessageDeliveryStrategy(this), true);

                return text;
            }
        }

        #endregion
    }
}
