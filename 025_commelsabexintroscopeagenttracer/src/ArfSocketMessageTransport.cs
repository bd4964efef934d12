/*
 * Carries ARF messages as newline-terminated text over one TCP connection to a collector at a
 * fixed host and port. Every Write, WriteBatch and Read first calls CheckConnection, which
 * reconnects a closed socket at most once per retry interval and sends the init message as the
 * first line of each new connection. A transport built with a primary first brings the primary up
 * and waits briefly for it to hear from its collector before connecting itself. CheckConnection
 * and Close lock on the instance, while the read and write paths copy the stream fields to locals
 * so a concurrent Close cannot null them mid-use.
 */
using System;
using System.Net.Sockets;
using System.IO;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.tracer.arf
{
    public class ArfSocketMessageTransport : IArfMessageTransport
    {
        private IModuleFeedbackChannel fFeedback;
        private FeedbackDebugFlag fDebug;

        private Socket fSocket;
        private String fHost;
        private int fPort;
        StreamWriter fOutStream;
        StreamReader fInStream;
        private ArfMessage fInitMessage;
        /// <summary>
        /// Set only on a secondary transport; CheckConnection uses it to connect the primary first.
        /// </summary>
        private ArfSocketMessageTransport fPrimary;
        /// <summary>
        /// Starts at 0, so the first connect attempt is never held back.
        /// </summary>
        private long fLastConnectAttempt;
        /// <summary>
        /// Time of the last non-empty line read; Close resets it to 0, which the secondary's wait
        /// loop reads as no answer yet.
        /// </summary>
        private long fLastRead;
        // milliseconds
        private long fRetryInterval = 5000;

        public ArfSocketMessageTransport(String host, int port, IModuleFeedbackChannel feedback,
                ArfMessage initMessage, ArfSocketMessageTransport primary = null) {
            fPrimary = primary;
            fFeedback = feedback;
            fDebug = new FeedbackDebugFlag(feedback);
            fHost = host;
            fPort = port;
            fInitMessage = initMessage;
            // Connecting here sends the init message before the first Write; a failure is only
            // warned about and retried on later use.
            try{
                CheckConnection();
            }
            catch (Exception e) {
                fFeedback.warn("Failed to connect to collector.",e);
            }
        }

        private Socket NewSocket() {
            Socket socket = new Socket(
                AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Lingering is switched off for this socket.
            socket.LingerState = new LingerOption(false, 0);
            return socket;
        }

        private bool CheckConnection() {
            lock (this) {
                // A secondary transport first makes sure the primary is connected, then waits in
                // 500 ms steps until the primary has read a line, for at most one retry interval,
                // so a primary that stays open and silent does not hold this lock for ever.
                if (fPrimary != null && !fPrimary.IsOpen) {
                    fPrimary.CheckConnection();
                    long waitEnd = SystemGlue.currentTimeMillis() + fRetryInterval;
                    while (fPrimary.IsOpen && fPrimary.LastRead == 0 && SystemGlue.currentTimeMillis() < waitEnd) {
                        // We have connected to the primary collector but we haven't received
                        // a response yet. 
                        ThreadGlue.sleep(500); 
                    }
                }
                if (!IsOpen) {
                    long currenttime = SystemGlue.currentTimeMillis();
                    // After an attempt at t=10000 ms, calls before t=15000 return false without
                    // trying, and the attempt time is recorded whether the connect succeeds or
                    // not.
                    if ((fLastConnectAttempt + fRetryInterval) > currenttime) {
                        return false;
                    }
                    fLastConnectAttempt = currenttime;
                    try {
                        if (fDebug.Enabled()) {
                            fFeedback.debug("Connecting to " + fHost + ":" + fPort);
                        }
                        fSocket = NewSocket();
                        fSocket.Connect(fHost, fPort);
                        NetworkStream networkStream = new NetworkStream(fSocket);
                        fOutStream = new StreamWriter(networkStream);
                        fInStream = new StreamReader(networkStream);
                        if (fDebug.Enabled()) {
                            fFeedback.debug("ARF: Opened socket " + fHost + ":" + fPort);
                        }
                        // Write re-enters CheckConnection on the same thread; the lock is
                        // reentrant and IsOpen is now true, so it goes straight to writing the
                        // init line.
                        Write(fInitMessage.WriteMessage());
                    } catch (Exception e) {
                        fFeedback.warn("ARF: error connecting to " + fHost + ":" + fPort + " "
                            + e.Message);
                        // Close disposes whatever was opened, so a half-built connection leaves
                        // the socket and both streams null.
                        Close();
                    }
                }
            }
            // This returns true even when the connect attempt just failed; that attempt has closed
            // the socket and streams, so Write and Read then see a null stream and skip.
            return true;
        }

        public void Reconnect() {
            CheckConnection();
        }

        public int Write(String message) {
            if (!CheckConnection()) {
                return 0;
            }
            StreamWriter outStream = fOutStream;
            if (outStream != null) {
                if (fDebug.Enabled()) {
                    fFeedback.debug("ARF: Writing " + message);
                }
                outStream.WriteLine(message);
                outStream.Flush();
            }
            // Counts the newline added by WriteLine as one character.
            return message.Length + 1;
        }

        public int WriteBatch(String[] messages) {
            int numWritten = 0;
            if (!CheckConnection()) {
                return numWritten;
            }
            StreamWriter outStream = fOutStream;
            if (outStream != null) {
                // Null entries are skipped and add nothing to the count; all lines are flushed
                // together once at the end.
                foreach (String msg in messages) {
                    if (msg != null) {
                        if (fDebug.Enabled()) {
                            fFeedback.debug("ARF: Writing " + msg);
                        }
                        outStream.WriteLine(msg);
                        numWritten += msg.Length + 1;
                    }
                }
                outStream.Flush();
            }
            return numWritten;
        }

        public String Read() {
            if (!CheckConnection()) {
                return null;
            }
            StreamReader inStream = fInStream;
            if (inStream != null) {
                String line = inStream.ReadLine();
                // ReadLine returns null at end of stream: the collector has closed the link, so it
                // is closed here too and IsOpen turns false, which makes the harvest thread reconnect.
                if (line == null) {
                    Close();
                    return null;
                }
                // Empty lines are returned but do not update LastRead.
                if (line.Length > 0) {
                    fLastRead = SystemGlue.currentTimeMillis();
                    if (fDebug.Enabled()) {
                        fFeedback.debug("Received ARF message: " + line);
                    }
                }
                return line;
            }
            return null;
        }

        public long LastRead {
            get {return fLastRead;}
        }

        public bool IsOpen {
            get {
                // Copies the field to a local so a concurrent Close setting it to null cannot fail
                // between the null check and Connected.
                Socket socket = fSocket;
                return socket != null && socket.Connected;
            }
        }

        public void Close() {
            lock (this) {
                // Reset even when no socket is open, so LastRead reads 0 after any Close.
                fLastRead = 0;
                if (fSocket == null) {
                    return;
                }
                if (fDebug.Enabled()) {
                    fFeedback.debug("closing socket: " + fSocket.ToString());
                }
                safeClose(fInStream);
                safeClose(fOutStream);
                safeClose(fSocket);
                fInStream = null;
                fOutStream = null;
                fSocket = null;
            }
        }

        /// <summary>
        /// Swallows any exception from Dispose so Close always goes on to clear all three fields.
        /// </summary>
        private void safeClose(IDisposable disposable) {
            try {
                disposable.Dispose();
            } catch (Exception) {
            }
        }
    }
}
