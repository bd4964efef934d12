using System;
using com.melsabex.dotnetglue.java.net;
using com.melsabex.dotnetglue.java.lang;

using com.melsabex.isengard.api;
using com.melsabex.isengard.postofficehub;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.postofficehub.link;
using com.melsabex.isengard.postofficehub.link.http;
using com.melsabex.isengard.postofficehub.link.http.client;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.isengard.util.reflect;


namespace com.melsabex.isengard.postofficehub.link
{
	/// <summary>
	/// Client connection that runs the hub protocol over an HTTP tunnel instead of a raw socket.
	/// </summary>
	public class HttpOutgoingConnection : IOutgoingConnection
	{
		private TransportConfiguration fTransportConfig;
		private ServerInstanceLocator fLocator;
		private PostOfficeHub fHub;
		private IModuleFeedbackChannel fFeedback;
		private IndexedProperties fProperties;
		private IRemoteClientTransport fTransport;
		private HttpTransportAdapter fTransportAdapter;
		private HttpTunnelingClientLifecycleManager fTunnelingClientMgr;
		
		private static Module sModule = new Module("HttpOutgoingConnection");
		
		
		/// <summary> Creates a new HttpOutgoingConnection instance.
		/// 
		/// </summary>
		/// <param name="transportConfig">
		/// </param>
		/// <param name="locator">
		/// </param>
		/// <param name="hub">
		/// </param>
		public HttpOutgoingConnection(TransportConfiguration transportConfig, ServerInstanceLocator locator, PostOfficeHub hub)
		{
			fTransportConfig = transportConfig;
			fLocator = locator;
			fHub = hub;
			fFeedback = hub.getFeedbackChannel();
			fProperties = hub.getProperties();
		}
		
		/// <summary> Driving method on this instance.  Invoked by HubFactory to create a connection
		/// back to a parent JVM.
		/// 
		/// </summary>
		/// <param name="groupName">the name of the group to whcih the connection is being made
		/// 
		/// </param>
		/// <param name="credential">the credential to be used to authenticate as the given group name
		/// </param>
		public virtual String connect(String groupName, String credential)
		{
			String hubName = null;
			IRemoteClientTransport transport = null;
			
			try
			{
				
				// Construct the transport
				fTransportAdapter = new HttpTransportAdapter(fLocator);
				
				TransportFactory transportFactory = new TransportFactory();
				// The adapter must exist before the transport, which is built on top of it through
				// reflection.
				transport = transportFactory.newHttpTransportInstance(fTransportAdapter, KIsengardConstants.kIsengardProtocolVersion);
				transport.setThreadFactory(fHub.getThreadFactory());
				transport.setTransportConfiguration(fTransportConfig);
				
				IModuleFeedbackChannel feedbackChannel = getFeedbackChannel();
				
				// Construct the tunneling client channel
				fTunnelingClientMgr = new HttpTunnelingClientLifecycleManager(fTransportAdapter, feedbackChannel, fProperties);
				
				if (feedbackChannel.isDebugEnabled(sModule))
				{
					feedbackChannel.debug(sModule, "Established client connection: host: " + fLocator.getHostName() + ", port: " + fLocator.getPort() + ", socket send buffer size [bytes]: " + fLocator.getSocketSendBufferSize() + ", socket receive buffer size [bytes]: " + fLocator.getSocketReceiveBufferSize());
				}
				
				// Start Tunneling Client
				fTunnelingClientMgr.start(fHub.getThreadFactory(), "HTTP Tunneling Client");
				
				// Handshake across transport adapter
				ClientHandShaker handShaker = new ClientHandShaker();
				handShaker.doInitialHandshake(transport);
				
				// Initialize the HTTP transport -- needs to know
				// how to communicate directly with the HUB
				transport.initialize(fHub);
				
				// This call is synchronous.  It will not return
				// until the connection is complete.
				hubName = transport.connect(groupName, credential, new IndexedProperties());
				
				fTransport = transport;
			}
			finally
			{
				// Runs on success and failure alike; cleanup only happens when no hub name came
				// back.
				closeTransportOnConnectionFailure(hubName, transport);
			}
			
			return hubName;
		}
		
		public virtual bool isConnected()
		{
			return fTransport != null && !fTransport.isClosed();
		}
		
		/// <summary>
		/// The tunnel and adapter are stopped even when the transport is already closed.
		/// </summary>
		public virtual void  close()
		{
			if (isConnected())
			{
				fTransport.close();
			}
			closeTunnelingClient();
			closeTransportAdapter();
		}
		
		/// <summary> If a connection creation fails at an intermediate point it's the responsibility of
		/// this class to clean up any resources used during the creation process.   If there's any 
		/// connection instance, connection transport, string socket, ... that's been created before the
		/// exception is thrown then close it.
		/// </summary>
		private void  closeTransportOnConnectionFailure(String hubName, IRemoteTransport transport)
		{
			// A non-null hubName means connect succeeded; a null transport means nothing was
			// created that needs closing.
			if (hubName == null && transport != null)
			{
				transport.close();
				closeTunnelingClient();
				closeTransportAdapter();
			}
		}
		
		private void  closeTransportAdapter()
		{
			if (fTransportAdapter != null)
			{
				fTransportAdapter.close();
			}
		}
		
		private void  closeTunnelingClient()
		{
			if (fTunnelingClientMgr != null)
			{
				fTunnelingClientMgr.stop(true);
			}
		}
		
		private IModuleFeedbackChannel getFeedbackChannel()
		{
			return fFeedback;
		}
	}
}
