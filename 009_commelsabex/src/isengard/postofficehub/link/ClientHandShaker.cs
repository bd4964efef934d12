using System;
using System.IO;
using com.melsabex.dotnetglue.java.io;
namespace com.melsabex.isengard.postofficehub.link
{
	
	/// <summary> Logic client processed handshake with the server to match the transport protocol.
	/// Passes on to the transport the output stream to write to server (socket output stream)
	/// and the input stream to read from the server (socket input stream).
	/// 
	/// </summary>
	internal class ClientHandShaker
	{
		
		public ClientHandShaker()
		{
		}
		
		/// <summary> Telling transport we're done.</summary>
		/// <param name="transport">we use this as callback to read exactly
		/// the number of bytes the server knows we send...
		/// 
		/// </param>
		public virtual void  doInitialHandshake(IRemoteClientTransport transport)
		{
			// A closed transport cannot carry the handshake, so it is rejected before any stream
			// is read.
			if (transport.isClosed())
			{
				throw new ArgumentException("The transport: " + transport + " is closed.");
			}
			
			// Enable the server to wait ...
			DataOutputStreamGlue os = new DataOutputStreamGlue(transport.getRawOutputStream());
			
			// The client is now ready to get the data from the server, that
			// will tell the protocol version.
			DataInputStreamGlue is_Renamed = new DataInputStreamGlue(transport.getRawInputStream());
			// The server speaks first: the client waits for a hello byte, and any other value ends
			// the handshake with an IOException.
			int handshakeMessageType = is_Renamed.readByte();
			if (handshakeMessageType != KHandshakeOpcodes.kOp_hello)
			{
				throw new System.IO.IOException("Unexpected handshake data from server");
			}
			// The reply is the protocol opcode followed by the transport's version, which the
			// server reads to choose the protocol.
			os.writeByte(KHandshakeOpcodes.kOp_IsengardProtocol);
			transport.writeVersion(os);
			
		}
	}
}
