/*
 * Presents a ClientWebSocket through the socket-shaped SocketGlue contract, so stream-based link
 * code can run over a web socket. The constructor builds the client and one nested stream, and
 * adds a bearer Authorization header taken from properties. Callers may change the client options
 * further, then call connect, which blocks until the handshake ends. After that one stream object
 * handles both reads and writes. Address and port queries are answered from the target URI.
 */
using System;
using System.IO;
using System.Threading;

using System.Net;
using System.Net.WebSockets;

using com.melsabex.dotnetglue.java.net;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using System.Net.Sockets;


namespace com.melsabex.isengard.link.websocket {
    public class WebSocketAdapter : SocketGlue {
        
        const String kBearerToken = "Bearer ";
        const String kAuthorizationHeader = "Authorization";

        private ClientWebSocket fClient;
        private ClientWebSocketStream fStream;
        private Uri fUri;
        private String fCredential;
        IndexedProperties fProperties;
        IModuleFeedbackChannel fFeedback;

        public WebSocketAdapter(Uri uri, IndexedProperties props, IModuleFeedbackChannel feedback) {
            fClient = new ClientWebSocket();
            fStream = new ClientWebSocketStream(fClient, feedback);

            fUri = uri;
            fProperties = props;
            fFeedback = feedback;

            fCredential = props.getProperty("agentManager.credential");
            // The header is only added for a non-empty credential. With credential "abc" the
            // handshake carries "Authorization: Bearer abc", so it must be set here, before
            // connect.
            if (fCredential != null && fCredential.Length > 0) {
                fClient.Options.SetRequestHeader(kAuthorizationHeader, kBearerToken + fCredential);
            }
        }

        /// <summary>
        /// Exposes the live options object so a factory can add proxy settings and headers. Changes
        /// only count if they are made before connect starts the handshake.
        /// </summary>
        public ClientWebSocketOptions getClientOptions() {
            return fClient.Options;
        }
        
        public Uri URI {
            get { return fUri; }
        }

        /// <summary>
        /// Blocks the caller on the asynchronous handshake. A failure comes out of Wait wrapped in
        /// an AggregateException.
        /// </summary>
        public void connect() {
            fClient.ConnectAsync(fUri, CancellationToken.None).Wait();
        }

        public override void close() {
            fClient.CloseAsync(WebSocketCloseStatus.Empty, "", CancellationToken.None);
        }
        /// <summary>
        /// Buffer sizes, timeouts and NoDelay have no counterpart on the web socket here. The
        /// setters discard the value and the getters report 0.
        /// </summary>
        public override void setSendBufferSize(int size) {
        }
        public override int getSendBufferSize() {
            return 0;
        }
        public override void setReceiveBufferSize(int size) {
        }
        public override int getReceiveBufferSize() {
            return 0;
        }
        public override int getSoTimeout() {
            return 0;
        }
        public override void setSoTimeout(int timeout) {
        }
        public override bool NoDelay {
            set {
            }
        }
        /// <summary>
        /// Input and output return the same stream object, so reads and writes share one
        /// ClientWebSocket.
        /// </summary>
        public override Stream getInputStream() {
            return fStream;
        }
        public override Stream getOutputStream() {
            return fStream;
        }
        public override void shutdownInput() {
            // NOOP
        }
        public override void shutdownOutput() {
            // NOOP
        }
        public override IPAddress getInetAddress() {
            // Resolves the URI host through DNS on every call, blocking on the result, and returns
            // the first address listed.
            IPHostEntry hostEntry = Dns.GetHostEntryAsync(fUri.Host).Result;
            return (hostEntry != null ? hostEntry.AddressList[0] : null); 
        }
        public override int getPort() {
            return fUri.Port;
        }
        public override IPAddress getLocalAddress() {
            return this.getInetAddress();
        }
        public override int getLocalPort() {
            return this.getPort();
        }

        /// <summary>
        /// Stream view over the client. It cannot seek or report length, and Flush has nothing to
        /// do because each Write is sent at once.
        /// </summary>
        public class ClientWebSocketStream : Stream {

            private ClientWebSocket fClient;
            private IModuleFeedbackChannel fFeedback;
            public ClientWebSocketStream(ClientWebSocket client, IModuleFeedbackChannel feedback) : base() {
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
                get { throw new NotSupportedException(); }
            }
            public override long Position {
                get { throw new NotSupportedException(); }
                set { throw new NotSupportedException(); }
            }
            public override void Flush() { }
            /// <summary>
            /// Blocks until one receive completes. The result may be shorter than count: a 10-byte
            /// message read with count 4 yields 4, 4, then 2, with EndOfMessage false until the
            /// last. The message type is traced but not checked.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) {
                ArraySegment<byte> arraySegment = new ArraySegment<byte>(buffer, offset, count);
                WebSocketReceiveResult result = fClient.ReceiveAsync(arraySegment, CancellationToken.None).Result;
                fFeedback.trace("ReadAsync type: " + result.MessageType + " EOM: " + result.EndOfMessage + " count: " + result.Count + " of " + count);
                return result.Count;
            }
            public override long Seek(long offset, SeekOrigin origin) {
                throw new NotSupportedException();
            }
            public override void SetLength(long value) {
                throw new NotSupportedException(); 
            }
            /// <summary>
            /// Each call goes out as one whole binary message and blocks until the send completes,
            /// so message boundaries follow Write calls.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count) {
                fFeedback.trace("WriteAsync type: " + WebSocketMessageType.Binary + " EOM: " + true + " count: " + count);
                ArraySegment<byte> arraySegment = new ArraySegment<byte>(buffer, offset, count);
                fClient.SendAsync(arraySegment, WebSocketMessageType.Binary, true, CancellationToken.None).Wait();
            }
        }
    }
}
