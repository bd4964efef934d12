using com.melsabex.dotnetglue;
using com.melsabex.isengard.postofficehub.link.http;
using com.melsabex.isengard.util.parameter;
using com.melsabex.util.feedback;
using System;
using System.IO;
using System.Net;

namespace com.melsabex.isengard.postofficehub.link.v1
{

    /// <summary>A client side Isengard HTTP transport.  This class wraps an underlying HTTP transport adapter.</summary>
    ///
    public sealed class ClientHttpTransport : ABaseClientTransport
    {
        /// <summary>Constructor
        /// </summary>
        ///<param name="transportAdapter">The underlying HTTP transport adapter.</param>
        ///<param name="version">The Isengard Wire protocol version.</param>
        public ClientHttpTransport(HttpTransportAdapter transportAdapter, int version)
            : base(version)
        {
            CheckParameter.notNull("HTTP Transport Adapter", transportAdapter);
            fTransportAdapter = transportAdapter;

        }

        /// <summary>Returns the raw input stream
        /// </summary>
        public override Stream getRawInputStream()
        {
            return fTransportAdapter.getIncomingHttpTrafficStream();
        }

        /// <summary>Returns the raw output stream
        /// </summary>
        public override System.IO.Stream getRawOutputStream()
        {
            return fTransportAdapter.getOutgoingHttpTrafficStream();
        }

        /// <summary>Returns the IPAddress of the remote host
        /// </summary>
        public override IPAddress getRemoteAddress()
        {
            // Only a successful lookup is cached. A failed lookup leaves the field null, so the
            // next call tries again.
            if (null == fRemoteAddress)
            {
                try
                {
                    // The address is resolved from the adapter's host name rather than taken from
                    // a socket, which can involve network lookups.
                    fRemoteAddress = CoreCompat.GetAddress(getRemoteHostName());

                }
                catch (Exception)
                {
                    fRemoteAddress = null;
                }
            }

            return fRemoteAddress;
        }

        /// <summary>Returns the remote port
        /// </summary>
        public override int getRemotePort()
        {
            return fTransportAdapter.getRemotePort();
        }

        /// <summary>Closes the connection with the remote host.
        /// </summary>
        public override void closeRemoteConnection()
        {
            fTransportAdapter.close();
        }

        /// <summary>Returns a flat used to indicate whether the transport requires obfuscation (only should be used by sockets transport - not tunnels).
        /// </summary>
        /// <returns>The result.
        /// </returns>
        protected internal override bool isTrafficObfuscated()
        {
            // Returning false keeps HTTP traffic out of the encrypt wrappers added by
            // decorateInputStream() and decorateOutputStream().
            return false;
        }

        /// <summary>Returns the type of underlying transport (tcp/ip, http, etc)
        /// </summary>
        public override string getType()
        {
            return "http";
        }

        /// <summary>Returns the actual host name in the same way getRemoteAddress() does, but without doing a call that requires reverse
        /// DNS lookup.
        /// </summary>
        public override string getRemoteHostName()
        {
            // This comes from the adapter directly, so it works even when getRemoteAddress()
            // returns null.
            return fTransportAdapter.getRemoteHostName();
        }

        public override string ToString()
        {
            return "HTTP Transport connected with " + fTransportAdapter.ToString();
        }

        private HttpTransportAdapter fTransportAdapter;

        // cache this value locally since hostname resolution of remote address may
        // require excessive network activity
        private IPAddress fRemoteAddress;
    }
}
