using System.Net;
using com.melsabex.isengard.postofficehub.link.net;
using com.melsabex.util.thread;

namespace com.melsabex.isengard.postofficehub.link
{
    /// <summary>
    /// Inherits IRouteTransport, so it has both close and closeRemoteConnection below.
    /// </summary>
    public interface IRemoteTransport : IRouteTransport
    {
        /// <summary>Return a Stream version of the raw input stream.</summary>
        System.IO.Stream getRawInputStream();

        /// <summary>Return a Stream version of the raw output stream.</summary>
        System.IO.Stream getRawOutputStream();

        IPAddress getRemoteAddress();

        string getRemoteHostName();

        int getRemotePort();

        void setThreadFactory(IThreadFactory factory);

        void setTransportConfiguration(com.melsabex.isengard.api.TransportConfiguration transportConfig);

        /// <summary>
        /// The thread factory and transport configuration are set by the two setters above, not by
        /// this call.
        /// </summary>
        void initialize(postoffice.PostOfficeHub hub);

        void pingRemoteHost();

        /// <summary>
        /// Separate from the inherited close; the contract doesn't say whether either one calls the
        /// other.
        /// </summary>
        void closeRemoteConnection();

        int getIsengardProtocolVersion();

        void notifyTransportDown();
    }
}
