using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.isengard.postofficehub.link.net;
using com.melsabex.isengard.util.parameter;
using com.melsabex.util.feedback;
using System;
using System.IO;
using System.Net;

namespace com.melsabex.isengard.postofficehub.link.v1
{
    /// <summary>A TCP/IP Socket wrapper Isengard Transport. This one is for client side connections - in other words, connections initiated
    /// from this side of the socket. </summary>
    public sealed class ClientSocketTransport : ABaseClientTransport
    {
        /// <summary>Constructor</summary>
        ///<param name="socket">The socket.</param>
        ///<param name="version">The Isengard Wire protocol version.</param>
        public ClientSocketTransport(SocketGlue socket, int version)
            : base(version)
        {
            CheckParameter.notNull("Socket", socket);
            fSocket = socket;
        }

        /// <summary>Returns the raw input stream</summary>
        public override Stream getRawInputStream()
        {
            return (fSocket is ObfuscatedSocket) ? ((ObfuscatedSocket)fSocket).getInputStream() : fSocket.getInputStream();
        }

        /// <summary>Returns the raw output stream</summary>
        public override Stream getRawOutputStream()
        {
            return (fSocket is ObfuscatedSocket) ? ((ObfuscatedSocket)fSocket).getOutputStream() : fSocket.getOutputStream();
        }

        /// <summary>Returns the IPAddress of the remote host</summary>
        public override IPAddress getRemoteAddress()
        {
            return fSocket.getInetAddress();
        }

        /// <summary>Returns the remote port</summary>
        public override int getRemotePort()
        {
            return fSocket.getPort();
        }

        /// <summary>Closes the connection with the remote host.</summary>
        public override void closeRemoteConnection()
        {
            // ignore interrupt on this thread so we can clean up
            ThreadGlue.interrupted();
            
            try
            {
                // flush the data - writers are not decorated and do not take a lock so they should be finished already
                try
                {
                    // Output is shut down first so that buffered data is flushed before the read
                    // side and the socket are closed.
                    fSocket.shutdownOutput();
                }
                catch (Exception t)
                {
                    // no worries, already closed.
                }

                // clean up readers as well since we don't know if subclasses implementations are read decorating
                try
                {
                    // This is in its own try block so a failure on the output side cannot skip it.
                    fSocket.shutdownInput();
                }
                catch (Exception t)
                {
                    // no worries, already closed.
                }
            }
            finally
            {
                try
                {
                    // This is in finally so the socket is closed even if a shutdown call throws
                    // something that is not caught.
                    fSocket.close();
                }
                catch (IOException e)
                {
                    //Windows generates IO Exception when isInputShutdown() is called, so need to catch here
                    //in case line above was throwing it.
                }
            }
        }

        /// <summary>Returns a flat used to indicate whether the transport requires obfuscation (only should be used by sockets transport - not tunnels).</summary>
        /// <returns>The result.</returns>
        protected internal override bool isTrafficObfuscated()
        {
            // Returning true makes the base class wrap both socket streams with the encrypt
            // wrappers.
            return true;
        }

        /// <summary>Returns the type of underlying transport (tcp/ip, http, etc)</summary>
        public override string getType()
        {
            return "socket";
        }

        /// <summary>Returns the current remote hostname</summary>
        public override string getRemoteHostName()
        {
            // Unlike the HTTP transport, this goes through the resolved address and a host name
            // lookup on every call. Nothing is cached.
            return CoreCompat.GetHostName(getRemoteAddress());
        }

        public override string ToString()
        {
            return "Socket Transport connected with " + fSocket.ToString();
        }

        private SocketGlue fSocket;
    }
}
