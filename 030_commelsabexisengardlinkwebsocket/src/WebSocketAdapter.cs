/*
 * Presents a ClientWebSocket as a SocketGlue socket, so code written against sockets can run over
 * a WebSocket connection. The constructor creates the client and a Stream wrapper around it, and
 * adds a bearer token header when a credential is configured. A factory then adjusts options
 * through getClientOptions and calls connect. After that, reads and writes go through the single
 * ClientWebSocketStream returned for both input and output, each blocking on the matching
 * asynchronous WebSocket call. Socket tuning calls are accepted and ignored, and address queries
 * are answered from the URI.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.Net.WebSockets;

namespace com.melsabex.isengard.link.websocket {
    using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
    using XLocalizer = com.melsabex.util.XLocalizer;
    using SocketGlue = com.melsabex.dotnetglue.java.net.SocketGlue;
    using SocketConstants = com.melsabex.dotnetglue.java.net.SocketConstants;
    using SocketType = com.melsabex.dotnetglue.java.net.SocketType;
    using ProtocolFamily = com.melsabex.dotnetglue.java.net.ProtocolFamily;
    using IndexedProperties = com.melsabex.util.properties.IndexedProperties;
    using java.nio.channels;
    using com.melsabex.util.text;
    using System.Threading;

    public class WebSocketAdapter : com.melsabex.dotnetglue.java.net.SocketGlue {
        private const string kBearerToken = "Bearer ";
        private const string kAuthorizationHeader = "Authorization";

        private ClientWebSocket fClient;
        private ClientWebSocketStream fStream;
        private Uri fUri;
        private String fCredential;
        private IndexedProperties fProperties;
        private IModuleFeedbackChannel fFeedback;

        /// <summary>
        /// Headers have to be set before connect because the client sends them in the opening
        /// handshake; with credential "abc" the request carries Authorization: Bearer abc.
        /// </summary>
        public WebSocketAdapter(Uri uri, IndexedProperties props, IModuleFeedbackChannel feedback) {
            fClient = new ClientWebSocket();
            fStream = new ClientWebSocketStream(fClient, feedback);
            fUri = uri;
            fProperties = props;
            fFeedback = feedback;

            fCredential = props.getProperty("agentManager.credential");
            if (fCredential != null && fCredential.Length > 0) {
                fClient.Options.SetRequestHeader(kAuthorizationHeader, kBearerToken + fCredential);
            }
        }

        public ClientWebSocketOptions getClientOptions() {
            return fClient.Options;
        }


        public Uri URI { get { return fUri; } }

        public void connect() {
            // Blocks the calling thread until the opening handshake finishes or fails.
            fClient.ConnectAsync(fUri, CancellationToken.None).Wait();
        }

        // This shouldn't be required, but 
        // 1) we get a socket from the pool and call close on it, so we fail to call Dispose on a previously connected ClientWebSocket
        // 2) we must make sure close() is called for ClientWebSocket otherwise the CLR leaks resources. So, if close is needed it's only on the case that we are disposing the ClientWebSocket that we put on the pool
        public override void close() {
            // Starts the close handshake without waiting for it; the returned task is dropped, so
            // close returns before the connection is actually closed.
            fClient.CloseAsync(WebSocketCloseStatus.Empty, "", CancellationToken.None);   
        }

        /// <summary>
        /// Buffer sizes, timeouts and the no-delay setting have no counterpart on ClientWebSocket,
        /// so the setters do nothing and the getters report 0.
        /// </summary>
        public override void setSendBufferSize(int size) { }

        public override int getSendBufferSize() {
            return 0;
        }

        public override void setReceiveBufferSize(int size) { }

        public override int getReceiveBufferSize() {
            return 0;
        }

        public override int getSoTimeout() {
            return 0;
        }

        public override void setSoTimeout(int timeout) { }

        public override bool NoDelay { set {} }

        /// <summary>
        /// Input and output share one stream object, so both directions go through the same
        /// ClientWebSocket.
        /// </summary>
        public override Stream getInputStream() {
            return fStream;
        }

        public override Stream getOutputStream() {
            return fStream;
        }

        public override void shutdownInput() { }

        public override void shutdownOutput() { }

        public override IPAddress getInetAddress() {
            // Resolves the URI host on every call, blocking on DNS, and returns the first address
            // in the list.
            IPHostEntry entry = Dns.GetHostEntryAsync(fUri.Host).Result;

            if (entry != null) {
                return entry.AddressList[0];
            }
            return null;
        }

        public override int getPort() {
            return fUri.Port;
        }

        /// <summary>
        /// Local address and port report the remote host's address and port.
        /// </summary>
        public override IPAddress getLocalAddress() {
            return getInetAddress();
        }

        public override int getLocalPort() {
            return getPort();
        }

        /// <summary>
        /// Stream view of the WebSocket that ignores message boundaries when reading and turns each
        /// write into one binary message; length, position and seeking throw.
        /// </summary>
        public class ClientWebSocketStream : Stream {
            private ClientWebSocket fClient;
            private IModuleFeedbackChannel fFeedback;
            public ClientWebSocketStream(ClientWebSocket client, IModuleFeedbackChannel feedback) {
                fClient = client;
                fFeedback = feedback;
            }
            public override bool CanRead {
                get { return true; }
            }

            public override bool CanSeek {
                get { return false; }
            }

            public override bool CanWrite {
                get { return true; }
            }

            public override long Length {
                get { throw new NotImplementedException(); }
            }

            public override long Position {
                get { throw new NotImplementedException(); }
                set { throw new NotImplementedException(); }
            }

            /// <summary>
            /// Nothing is buffered, because Write sends at once.
            /// </summary>
            public override void Flush() {}

            /// <summary>
            /// Makes a single receive call, which can return fewer bytes than count or only part of
            /// a message; a close frame reports 0 bytes, which Stream callers take as end of
            /// stream.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) {
                ArraySegment<byte> seg = new ArraySegment<byte>(buffer, offset, count);
                var result = fClient.ReceiveAsync(seg, CancellationToken.None).Result;
                fFeedback.trace("ReadAsync type: " + result.MessageType.ToString() 
                    + " EOM: " + result.EndOfMessage.ToString()
                    + " count: " + result.Count.ToString() + " of " + count.ToString());
                return result.Count;
            }

            public override long Seek(long offset, SeekOrigin origin) {
                throw new NotImplementedException();
            }

            public override void SetLength(long value) {
                throw new NotImplementedException();
            }

            /// <summary>
            /// Sends the bytes as one complete binary message and blocks until it is sent, so two
            /// writes of 10 bytes become two separate 10-byte messages.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count) {
                fFeedback.trace("WriteAsync type: " + WebSocketMessageType.Binary.ToString()
                    + " EOM: " + true.ToString()
                    + " count: " + count.ToString());
                ArraySegment<byte> seg = new ArraySegment<byte>(buffer, offset, count);
                fClient.SendAsync(seg, WebSocketMessageType.Binary,
                    true, CancellationToken.None).Wait();

            }
        }
    }
}
