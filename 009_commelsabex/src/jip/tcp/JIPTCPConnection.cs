/*
 * Wraps an already-open socket as an IJIPConnection. At construction it caches the input stream, a
 * buffered output stream, both buffer sizes and the socket's string form. The timeout members pass
 * through to the socket while it is set and swallow socket errors. Close flushes, then closes the
 * socket and both streams, nulling each field.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.net;
using System.IO;

namespace com.melsabex.jip.tcp
{
    public class JIPTCPConnection : IJIPConnection
    {
        private SocketGlue fSocket;
        private Stream fReadStream;
        private Stream fWriteStream;
        private int fReadBufferSize;
        private int fWriteBufferSize;
        private String fSocketName;

        /// <summary>
        /// Sets the read timeout before fetching the streams. Unlike the other members, this
        /// constructor has no try blocks, so any exception from these socket calls reaches the
        /// caller.
        /// </summary>
        public JIPTCPConnection(SocketGlue openSocket, int socketReadTimeoutInMillis)
        {
            fSocket = openSocket;
            fSocket.setSoTimeout(socketReadTimeoutInMillis);
            fReadStream = fSocket.getInputStream();
            fReadBufferSize = fSocket.getReceiveBufferSize();
            fWriteBufferSize = fSocket.getSendBufferSize();
            // Writes gather in a buffer the size of the socket's send buffer. They reach the
            // socket only on flush, on close, or when the buffer fills.
            fWriteStream = new BufferedStream(fSocket.getOutputStream(), fWriteBufferSize);
            // Captured once here so ToString still returns a name after close has nulled fSocket.
            fSocketName = fSocket.ToString();
        }

        #region IJIPConnection Members

        public virtual Stream IJIPConnection_getReadStream()
        {
            return fReadStream;
        }

        public virtual Stream IJIPConnection_getWriteStream()
        {
            return fWriteStream;
        }

        public virtual void IJIPConnection_setSocketTimeout(int timeoutInMillis)
        {
            if (fSocket != null)
            {
                try
                {
                    fSocket.setSoTimeout(timeoutInMillis);
                }
                catch (SocketExceptionGlue)
                {
                }
            }
        }

        public virtual int IJIPConnection_getSocketTimeoutInMillis()
        {
            // Stays 0 if the connection is closed or getSoTimeout throws, so 0 cannot be told
            // apart from a real zero timeout.
            int timeout = 0;
            if (fSocket != null)
            {
                try
                {
                    timeout = fSocket.getSoTimeout();
                }
                catch (SocketExceptionGlue)
                {
                }
            }
            return timeout;
        }


        public virtual void IJIPConnection_close()
        {
            // Flushes first so buffered output goes out while the socket is still open. Each step
            // has its own try, so one failure does not skip the steps after it.
            try
            {
                if (fWriteStream != null)
                    fWriteStream.Flush();
            }
            catch (IOException)
            {
            }
            try
            {
                if (fSocket != null)
                    fSocket.close();
            }
            catch (IOException)
            {
            }
            fSocket = null;
            try
            {
                if (fReadStream != null)
                    fReadStream.Close();
            }
            catch (IOException)
            {
            }
            fReadStream = null;
            try
            {
                // The buffered stream was flushed above, before the socket was closed; any
                // IOException from closing it is swallowed.
                if (fWriteStream != null)
                    fWriteStream.Close();
            }
            catch (IOException)
            {
            }
            fWriteStream = null;
        }

        public override String ToString()
        {
            return fSocketName;
        }


        public virtual string IJIPConnection_toString()
        {
            return ToString();
        }


        public virtual int IJIPConnection_getReadBufferSize()
        {
            return fReadBufferSize;
        }

        public virtual int IJIPConnection_getWriteBufferSize()
        {
            return fWriteBufferSize;
        }

        #endregion
    }
}
