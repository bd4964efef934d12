using System;
using System.IO;

using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.dotnetglue.java.util;

using com.melsabex.isengard.api;
using com.melsabex.isengard.postoffice;
using com.melsabex.util.feedback;

namespace com.melsabex.isengard.postofficehub.link
{
	/// <summary>
	/// Client connection that runs the hub protocol over a plain socket.
	/// </summary>
	public class OutgoingConnection : IOutgoingConnection
	{
		private TransportConfiguration fTransportConfig;
		private ServerInstanceLocator fServerLocator;
		private PostOfficeHub fHub;
		private IRemoteClientTransport fTransport;
		private SocketGlue fSocket;

        private static Module sModule = new Module("OutgoingConnection");
		
		/// <summary> Creates a new OutgoingConnection instance.
		/// 
		/// </summary>
		/// <param name="transportConfig">
		/// </param>
		/// <param name="serverLocator">
		/// </param>
		/// <param name="hub">
		/// </param>
		public OutgoingConnection(TransportConfiguration transportConfig, ServerInstanceLocator serverLocator, PostOfficeHub hub)
		{
			fTransportConfig = transportConfig;
			fServerLocator = serverLocator;
			fHub = hub;
		}

		/// <summary> Driving method on this instance.  Invoked by <see cref="ClientHubFactory">ClientHubFactory</see> to instantiate
		/// a connection back to the parent hub.
		/// </summary>
		/// <param name="groupName">the name of the group to which the connection is being made</param>
		/// <param name="credential">the credential to be used to authenticate as the given group name</param>
		///    
		/// <returns>a text message from the server, or null if no message was sent by the server</returns>
		public virtual String connect(String groupName, String credential)
		{
			String hubName = null;
			IRemoteClientTransport transport = null;
			SocketGlue socket = null;
            IModuleFeedbackChannel feedbackChannel = fHub.getFeedbackChannel();
			
			try
			{
                
				TransportFactory transportFactory = new TransportFactory();
				
				// For the client the "server" transport attached to a particular client
				// has both an input and output stream.
				// The client uses a socket which is enhanced with a ThreadAwareSocketInputStream
				// So the client can be closed while being block in a read call
				socket = fServerLocator.createSocket();
				transport = transportFactory.newSocketTransportInstance(socket, KIsengardConstants.kIsengardProtocolVersion);
				
				// remember socket so as to close before factory exit
				fSocket = socket;
				
				// Send write occurs in-line and should complete quickly
				int originalSocketTimeout = socket.getSoTimeout();
				
				// The 30 000 ms timeout is replaced a few lines later by the configured value,
				// before any read takes place.
				socket.setSoTimeout(30000);
				
				// Try not to block by buffering two many messages
				socket.NoDelay = true;
				
				// Apply the socket configuration to the socket
				socket.setSoTimeout(fTransportConfig.getSocketTimeout());
								
                if (feedbackChannel.isDebugEnabled(sModule))
                {
                    feedbackChannel.debug(sModule, "Established client connection: host: " + socket.getInetAddress() + ", port: " + socket.getPort() + ", socket send buffer size [bytes]: " + socket.getSendBufferSize() + ", socket receive buffer size [bytes]: " + socket.getReceiveBufferSize());
                }

				transport.setThreadFactory(fHub.getThreadFactory());
				transport.setTransportConfiguration(fTransportConfig);

				ClientHandShaker handShaker = new ClientHandShaker();
				handShaker.doInitialHandshake(transport);
				
			    transport.initialize(fHub);
			    
				// This call is synchronous.  It will not return... actually it will have returned with null if the operation timed out.
                hubName = transport.connect(groupName, credential, fServerLocator.getSocketCreationProperties());

				fTransport = transport;
				
				// restore original timeout...in case socket gets reused in another context
				fSocket.setSoTimeout(originalSocketTimeout);
			}
			catch (SocketExceptionGlue se)
			{
			    // The socket is null when creating it failed, so there is no address to log.
			    if (socket == null)
			    {
			        feedbackChannel.debug(sModule, se.Message);
			    }
			    else
			    {
			        feedbackChannel.debug(sModule, "Client connection attempt timed out after " + socket.getSoTimeout() + " milliseconds: host: " + socket.getInetAddress() + ", port: " + socket.getPort());
			    }
			    	
			    throw se;
			}
			finally
			{
				// Closes the transport and socket only when no hub name came back and a transport
				// was built; a socket whose transport creation failed is not closed here.
				closeTransportOnConnectionFailure(hubName, transport, socket);
			}
			
			return hubName;
		}
		
		/// <summary>1.3 lacks socket.isClosed
		/// Also note socket may be closed remotely or by the keepalive manager
		///  
		/// </summary>
		virtual public bool isConnected()
		{
			return fTransport != null && !fTransport.isClosed();
		}
		
		virtual public void  close()
		{
			if (isConnected())
			{
				fTransport.close();
			}
			
			closeSocket(fSocket);
		}

		private void  closeTransportOnConnectionFailure(String hubName, IRemoteTransport transport, SocketGlue socket)
		{
			if (hubName == null && transport != null)
			{
				// Failed to connect; clean up
				transport.close();
				
				closeSocket(socket);
			}
		}
		
		/// <summary>
		/// Errors on close are ignored, since the socket is being discarded anyway.
		/// </summary>
		private void  closeSocket(SocketGlue socket)
		{
			if (socket != null)
			{
				try
				{
					socket.close();
				}
				catch (IOException)
				{
					// Ignore
				}
			}
		}
		
	}
}
