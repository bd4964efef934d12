/*
 * Adds to the framework socket a disposal flag and a call that turns on TCP keep-alive with given
 * timing. Both disposal paths set the flag, and the keep-alive values are marshaled through
 * unmanaged memory into bytes for the socket's I/O control call.
 */
using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace com.melsabex.dotnetglue.java.net
{
    /**
    * TCP extension dealing with just that aspect.
    */
    public class SocketExt : Socket
    {
        /// <summary>
        /// Volatile, so a write made on another thread, such as the finalizer thread, is seen by
        /// reads on any thread.
        /// </summary>
        private volatile bool isDisposed = false;

        public SocketExt(SocketInformation socketInformation) : base(socketInformation)
        {}

        public SocketExt(SocketType socketType, ProtocolType protocolType) : base(socketType, protocolType)
        {}

        public SocketExt(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType) : base(addressFamily, socketType, protocolType)
        {}

        ~SocketExt()
        {
            Dispose(false);
        }

        /// <summary>
        /// The flag is set before base disposal, so a repeated call through this type does nothing.
        /// </summary>
        public new void Dispose()
        {
            if (!isDisposed) {
                isDisposed = true;
                base.Dispose();
            }
        }

        protected override void Dispose(bool disposing)
        {
            isDisposed = true;
            base.Dispose(disposing);
        }

        public bool IsDisposed()
        {
            return isDisposed;
        }

        internal struct TcpKeepAlive 
        {
            /// <summary>
            /// The field order and uint widths must match the native keep-alive structure that the
            /// I/O control code expects.
            /// </summary>
            internal uint onoff;
            internal uint keepalivetime;
            internal uint keepaliveinterval;
        }

        /// <summary>
        /// The first argument fills keepaliveinterval and the second fills keepalivetime, the
        /// reverse of the struct's order.
        /// </summary>
        public void SetKeepAlive(uint keepAliveInterval, uint keepAliveTime)
        {
            TcpKeepAlive tcpKeepAlive = new TcpKeepAlive();
            tcpKeepAlive.onoff = 1;
            tcpKeepAlive.keepaliveinterval = keepAliveInterval;
            tcpKeepAlive.keepalivetime = keepAliveTime;

            int structSize = Marshal.SizeOf(tcpKeepAlive);
            IntPtr structP = Marshal.AllocHGlobal(structSize);
            Marshal.StructureToPtr(tcpKeepAlive, structP, true);

            byte[] forgetMarshaling = new byte[structSize];
            Marshal.Copy(structP, forgetMarshaling, 0, structSize);

            Marshal.FreeHGlobal(structP);

            IOControl(IOControlCode.KeepAliveValues, forgetMarshaling, null);
        }			

    }
}
