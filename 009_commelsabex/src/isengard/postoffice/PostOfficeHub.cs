using System;
using com.melsabex;
using com.melsabex.isengard;
using com.melsabex.isengard.registry;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.io;
using com.melsabex.util.thread;
using System.IO;
using com.melsabex.dotnetglue.java.lang;
using System.Threading;
using com.melsabex.isengard.message;
using com.melsabex.isengard.postofficehub;
using com.melsabex.isengard.postofficehub.auth;
using com.melsabex.isengard.postofficehub.link;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.isengard.util.parameter;
using com.melsabex.util.concurrent;
using com.melsabex.util.properties;
using com.melsabex.util.exception;
using com.melsabex.util.adt;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.wilyassert;


namespace com.melsabex.isengard.postoffice {
	
	/// <summary> Class PostOfficeHub
	/// 
	/// The central hub that permits Post Office nodes to send messages between
	/// each other.
	/// 
	/// The PostOfficeHub object is a logical view of the PostOffice hub, so it is
	/// possible to have multiple PostOfficeHub objects represent the same physical
	/// PostOffice hub
	/// 
	/// </summary>
	public class PostOfficeHub {
		public static readonly System.String kDefaultClassLoaderName = "";
		
		protected internal static com.melsabex.util.feedback.Module sModule = new com.melsabex.util.feedback.Module("PostOfficeHub");
		
		private System.String fHubName;
		
		
		private com.melsabex.isengard.postofficehub.RoutingTable fRouteTable; // guard with synchronized(this)
		private com.melsabex.dotnetglue.java.util.LinkedListGlue fRouteTransports; // guard with synchronized(this)
		//for routing into cluster
		private Address fRegistryAddress;
		private com.melsabex.EDU.oswego.cs.dl.util.concurrent.Latch fConnectionLatch;
		private com.melsabex.dotnetglue.java.util.HashMapGlue fPostOffices; // guard with synchronized(this)
		private IPostOfficeNotification fNotification;
		private IApplicationNotification fAppNotification;
		private bool fClosing;
		private PostOffice fHubPO;
		private com.melsabex.util.adt.IntHashMap fLinkProtocolHandler; // guard with synchronized(this)
		private com.melsabex.isengard.postofficehub.auth.IAuthenticateServerGroup fAuthenticateServerGroup;
		
		private com.melsabex.util.feedback.IModuleFeedbackChannel fFeedback;
		private com.melsabex.util.properties.IndexedProperties fProperties;
		
		private ClassLoaderManager fClassLoaderManager; //ClassName to classloader
		private com.melsabex.util.thread.IThreadFactory fThreadFactory;
		private com.melsabex.isengard.api.TransportConfiguration fDefaultTransportConfig;
		
		private com.melsabex.isengard.postofficehub.link.IOutgoingConnection fOutgoingConnection;
		private com.melsabex.EDU.oswego.cs.dl.util.concurrent.QueuedExecutor fAsyncExecutionQueue;
		private com.melsabex.EDU.oswego.cs.dl.util.concurrent.QueuedExecutor fRouteDownQueue;
		
		private bool fIsGlobalRegistryOwner;
		private com.melsabex.isengard.registry.RegistryServiceLocal fLocalRegistry;

		// for debug stats
		private int fCorruptedMessageCount;
		
		public PostOfficeHub(System.String hubName, IAuthenticateServerGroup authServerGroup, com.melsabex.isengard.api.TransportConfiguration defaultTransportConfig, com.melsabex.util.feedback.IModuleFeedbackChannel feedback, com.melsabex.dotnetglue.java.lang.ClassLoaderGlue defaultClassloader, com.melsabex.util.thread.IThreadFactory threadFactory, com.melsabex.util.properties.IndexedProperties properties) {
			fHubName = hubName;
			fThreadFactory = threadFactory;
			fFeedback = feedback;
			fProperties = properties;
			// Int32.MaxValue capacity makes the queue unbounded in practice, so execute() does not
			// block producers waiting for space.
			fAsyncExecutionQueue = new com.melsabex.EDU.oswego.cs.dl.util.concurrent.QueuedExecutor(new BoundedLinkedQueue(Int32.MaxValue));
			fAsyncExecutionQueue.setThreadFactory(new ConstantNameThreadFactory("PO Async Executor", threadFactory));
			
			fRouteDownQueue = new com.melsabex.EDU.oswego.cs.dl.util.concurrent.QueuedExecutor(new BoundedLinkedQueue(Int32.MaxValue));
			fRouteDownQueue.setThreadFactory(new ConstantNameThreadFactory("PO Route Down Executor", threadFactory));

			fRouteTable = new com.melsabex.isengard.postofficehub.RoutingTable(this);
			fRouteTransports = new com.melsabex.dotnetglue.java.util.LinkedListGlue();
			fPostOffices = new com.melsabex.dotnetglue.java.util.HashMapGlue();
			fAppNotification = new DefaultApplicationNotification(getFeedbackChannel());
			fLinkProtocolHandler = new com.melsabex.util.adt.IntHashMap();
			fAuthenticateServerGroup = authServerGroup;
			fDefaultTransportConfig = defaultTransportConfig;
			fClassLoaderManager = new ClassLoaderManager(defaultClassloader);
			fLocalRegistry = new com.melsabex.isengard.registry.RegistryServiceLocal();			
		}
		//used for test cases etc
		public PostOfficeHub(com.melsabex.isengard.api.TransportConfiguration defaultTransportConfig, com.melsabex.util.feedback.IModuleFeedbackChannel feedback, com.melsabex.util.thread.IThreadFactory threadFactory, com.melsabex.util.properties.IndexedProperties properties) : this("UnknownHub", null, defaultTransportConfig, feedback, com.melsabex.dotnetglue.java.lang.ClassGlue.getClassLoader(typeof(PostOfficeHub)), threadFactory, properties) {
			//do nothing
		}
		
		public virtual com.melsabex.isengard.api.TransportConfiguration getDefaultTransportConfiguration() {
			return fDefaultTransportConfig;
		}
		
		public virtual com.melsabex.isengard.postofficehub.auth.IAuthenticateServerGroup getAuthenticationPolicy() {
			return fAuthenticateServerGroup;
		}
		
		public virtual void setPostOfficeNotification(IPostOfficeNotification notification) {
			fNotification = notification;
		}
		
		public virtual com.melsabex.dotnetglue.java.lang.ClassLoaderGlue getDefaultClassloader() {
			return fClassLoaderManager.getDefaultClassLoader();
		}
		
		public virtual com.melsabex.util.thread.IThreadFactory getThreadFactory() {
			return fThreadFactory;
		}
		
		//used by ClonedRegistry
		public virtual void  setApplicationNotification(IApplicationNotification notification) {
			fAppNotification = notification;
		}
		
		internal virtual void  setRegistryAddress(Address address) {
			com.melsabex.wilyassert.Assertion.melsabexAssert(address != null);
			fRegistryAddress = address;
			// Setting the address marks this hub as registry owner, which makes notifyTransportUp
			// announce the registry to every new transport.
			fIsGlobalRegistryOwner = true;
		}
		
		// Used by ClonedRegistry
		internal virtual Address getRegistryAddress() {
			// Callers that need the registry fail with a connection error until an owner has
			// announced it.
			if (fRegistryAddress == null)
				throw new com.melsabex.isengard.messageprimitives.ConnectionException();
			return fRegistryAddress;
		}
		
		public virtual System.String getHubName() {
			return fHubName;
		}

		public virtual PostOffice getHubPO() {
			return fHubPO;
		}
		
		public virtual PostOffice getOrCreatePostOffice(System.String postOfficeName) {
			// Returns a new, unregistered instance when the name is unknown; adding it to
			// fPostOffices is left to addLocalPostOffice.
			lock (this) {
				PostOffice postOffice = (PostOffice) fPostOffices.getValue(postOfficeName);
				if (postOffice == null)
					postOffice = new PostOffice(this, postOfficeName);
				return postOffice;
			}
		}
		
		public virtual PostOffice[] getPostOffices() {
			lock (this) {
				return (PostOffice[]) fPostOffices.values().toArray(new PostOffice[fPostOffices.values().size()]);
			}
		}
		
		public virtual void  createClonedRegistry() {
			com.melsabex.isengard.postofficehub.ClonedRegistry clonedRegistry;
			try {
				clonedRegistry = new com.melsabex.isengard.postofficehub.ClonedRegistry(fHubPO, getRegistryAddress());
			}
			catch (MailboxInUseException ignore) {
				throw new UnexpectedExceptionError(ignore);
			}
			// From here on the cloned registry's local mailbox is used instead of the remote
			// owner's.
			fRegistryAddress = clonedRegistry.getAddress();
		}


		internal virtual void  addLocalPostOffice(PostOffice postOffice) {
			lock (this) {
				// The first post office added becomes the hub's own post office and stays so even
				// if later removed.
				if (fHubPO == null)
					fHubPO = postOffice;
				
				//guarantee that post office names are unique
				if (fPostOffices.getValue(postOffice.getSpecifier().getPostOfficeName()) != null)
					throw new PostOfficeAlreadyExistsError("PostOffice: " + postOffice.getSpecifier().getPostOfficeName() + " already exists on this hub");
				
				fPostOffices.put(postOffice.getSpecifier().getPostOfficeName(), postOffice);
				//the first transport is the loopback transport
				com.melsabex.isengard.postofficehub.LoopbackTransport transport = new com.melsabex.isengard.postofficehub.LoopbackTransport(postOffice);
				// The loopback transport is registered before its route is added so that addRoute
				// can skip notifying it about its own post office.
				notifyTransportUp(transport);
				// Local post offices have zero hops.
				addRoute(postOffice.getSpecifier(), transport, 0);
			}
		}

		
		internal virtual void  removePostOffice(PostOffice postOffice) {
			lock (this) {
				fPostOffices.remove(postOffice.getSpecifier().getPostOfficeName());
				com.melsabex.isengard.postofficehub.Route postOfficeRoute = fRouteTable.getRoute(postOffice.getSpecifier());
				// Assumes the post office still has a route; a missing one leaves postOfficeRoute
				// null and fails on the next call.
				removeRoute(postOfficeRoute);
				notifyTransportDown(postOfficeRoute.getRouteTransport());
			}
		}
		
		internal virtual void  reportUnrecoverableException(System.Exception t) {
			if (fAppNotification != null)
				fAppNotification.reportUnrecoverableException(t);
			else
				getFeedbackChannel().error("Caught an unrecoverable exception", t);
		}
		
	    /// <summary> The hub default transport configuration is used</summary>
	    public virtual void  connectToServerHub(long timeout, System.String groupName, System.String credential, com.melsabex.isengard.api.ServerInstanceLocator serverLocator) {
			connectToServerHub(timeout, groupName, credential, getDefaultTransportConfiguration(), serverLocator);
		}
		
		/// <summary> Attempt to connect to the informed server hub and attach the local postoffice node, this method is synchronous upon returning the connection has been seeded or timed out.  If the hub doesn't include the provided credentials the hub will ignore the connection request.
		/// 
		/// </summary>
		/// <param name="timeout">
		/// </param>
		/// <param name="groupName">
		/// name the hub is listening to
		/// </param>
		/// <param name="credential">
		/// password to be seeded to the remote hub
		/// </param>
		/// <param name="serverLocator">
		/// add the server to the post office
		/// </param>
		public virtual void  connectToServerHub(long timeout, System.String groupName, System.String credential, com.melsabex.isengard.api.TransportConfiguration transportConfig, com.melsabex.isengard.api.ServerInstanceLocator serverLocator) {
			com.melsabex.isengard.postofficehub.link.IOutgoingConnection connection = null;
			com.melsabex.isengard.postofficehub.link.OutgoingConnectionFactory connFactory = new com.melsabex.isengard.postofficehub.link.OutgoingConnectionFactory();
			
			if (serverLocator.isHttpTunnelingRequested()) {
				connection = connFactory.newHttpBasedConnection(transportConfig, serverLocator, this);				
			}
			else {
				connection = connFactory.newSocketBasedConnection(transportConfig, serverLocator, this);				
			}
			
			// wait until a remote hub has informed this node of its presence
			fConnectionLatch = new com.melsabex.EDU.oswego.cs.dl.util.concurrent.Latch();
			bool ackReceived = false;
			try {
				System.String hubName = connection.connect(groupName, credential);
				// Need to revert back to the hubs proper name, AS IS
				setHubName(hubName);
				// The latch is created before connect() so an AckMessage arriving during the
				// handshake releases it instead of being dropped; attempt() waits at most timeout
				// milliseconds.
				if (!fConnectionLatch.attempt(timeout))
					throw new System.IO.IOException("Connection failed since client did not receive timely ACK from server when connecting to remote hub: " + hubName);
				ackReceived = true;
			}
			finally {
				// Closes the connection on timeout, on interruption and on any exception from
				// connect(), so a half-open link is never kept; only an acknowledged connection is
				// stored.
				if (!ackReceived) {
					connection.close();
				}
			}
			// Reached only after an acknowledgement arrived, so only an acknowledged connection is
			// stored here.
			fOutgoingConnection = connection;
		}
		
		/// <summary> Shuts down the post office and it's underlying processing components.</summary>
		public virtual void  close() {
			lock (this) {
				// Only the first caller proceeds; later calls return at once, so shutdown steps
				// run once even when close is called from several threads.
				if (fClosing) {
					return ;
				}
				else // setting it, happens only once
				{
					fClosing = true;
				}
			}

			IteratorGlue iter;
			lock(this) {
				// Iterates over a copy because notifyTransportDown removes each transport from
				// fRouteTransports.
				iter = new ArrayListGlue(fRouteTransports).iterator();
			}

			// notify remote hubs this hub is going away first
			while (iter.hasNext()) {
				com.melsabex.isengard.postofficehub.IRouteTransport transport = (com.melsabex.isengard.postofficehub.IRouteTransport) iter.next();
				notifyTransportDown(transport);
			}
			
			closeOutgoingConnections();
			
			// Queued route-down and async tasks still run before the executor threads stop, so
			// listeners receive the removals just posted.
			fAsyncExecutionQueue.shutdownAfterProcessingCurrentlyQueuedTasks();
			fRouteDownQueue.shutdownAfterProcessingCurrentlyQueuedTasks();
		}
		
		public virtual void  hardDisconnect() {
			closeOutgoingConnections();
		}
		
		// setHandlerForLinkProtocol(int, IIncomingConnectionHandler)
		public virtual void  setHandlerForLinkProtocol(int protocol, com.melsabex.isengard.postofficehub.link.IIncomingConnectionHandler handler) {
			// Written without the hub lock, unlike the read in getHandlerForLinkProtocol.
			fLinkProtocolHandler.put(protocol, handler);
		}
		
		public virtual com.melsabex.isengard.postofficehub.link.IIncomingConnectionHandler getHandlerForLinkProtocol(int protocol) {
			lock (this) {
				    return (com.melsabex.isengard.postofficehub.link.IIncomingConnectionHandler) fLinkProtocolHandler.getValue(protocol);
			}
		}
		
		private void  setHubName(System.String hubName) {
			lock (this) {
				if (getFeedbackChannel().isDebugEnabled(sModule))
					getFeedbackChannel().debug(sModule, "Hub name set to: " + hubName);
				fHubName = hubName;
			}
		}
		
		private void  addRoute(PostOfficeSpecifier postOfficeName, com.melsabex.isengard.postofficehub.IRouteTransport transport, int hops) {
			com.melsabex.isengard.postofficehub.Route route = new com.melsabex.isengard.postofficehub.Route(postOfficeName, transport, hops);

			bool addedRoute;
			com.melsabex.isengard.postofficehub.IRouteTransport[] currentRoute;
			lock (this) {
				addedRoute = fRouteTable.addIfNotExists(route);
				
				// Transports are copied under the lock and notified outside it, so a transport
				// calling back into the hub while handling routeUp cannot deadlock.
				currentRoute = (com.melsabex.isengard.postofficehub.IRouteTransport[]) fRouteTransports.toArray(new com.melsabex.isengard.postofficehub.IRouteTransport[0]);
			}

			// Notifications go out only when the table really changed, so a duplicate announcement
			// of a known post office neither floods transports nor fires postOfficeAdded twice.
			if (addedRoute) {
				// notify each transport about the new route
				for (int i = 0; i < currentRoute.Length; i++) {
					// The transport the route came in on already knows it, so echoing it back is
					// skipped.
					if (currentRoute[i] != transport)
						// Don't notify the transport whose routes just got updated
						currentRoute[i].routeUp(route);
				}
				// Must inform the application level about the new connection here!
				if (fNotification != null)
					fNotification.postOfficeAdded(postOfficeName);
			}
		}

		
		private void  removeRoute(com.melsabex.isengard.postofficehub.Route route) {
			com.melsabex.isengard.postofficehub.IRouteTransport[] currentRoute;
			lock (this) {
				fRouteTable.remove(route);
				
				currentRoute = (com.melsabex.isengard.postofficehub.IRouteTransport[]) fRouteTransports.toArray(new com.melsabex.isengard.postofficehub.IRouteTransport[0]);
			}
			
			// We need to use a separate thread to propagate this information to avoid deadlock.  
			ThreadGlue.interrupted();
			try {
				// Route-down fan-out runs on its own queue rather than under the hub lock, so
				// transports and listeners that call back into the hub cannot deadlock against
				// this thread.
				fRouteDownQueue.execute(new RouteDown(this, route, currentRoute));
			}
			catch (ThreadInterruptedException) {
				getFeedbackChannel().debug(sModule, "RouteDown task execution interrupted for hub: " + getHubName());
			}
		}
		
		public virtual bool isConnectedPO(PostOfficeSpecifier spec) {
			com.melsabex.isengard.postofficehub.Route postOfficeRoute = null;
			lock (this) {
				postOfficeRoute = fRouteTable.getRoute(spec);
			}
			if (postOfficeRoute == null)
				return false;
			return true;
		}
		
		internal virtual void  routeMessage(com.melsabex.isengard.message.AMessage message, Address destination) {
			com.melsabex.isengard.postofficehub.Route postOfficeRoute = null;
			lock (this) {
				postOfficeRoute = fRouteTable.getRoute(destination.getPostOffice());
			}
			// Do we have a route to the remote host?
			if (postOfficeRoute != null) {
				// There is a route to the remote host, send the message
				//dunno if something needs to be done over here since there is a situation where a post office has had a route removed but a route up message has not been recieved yet .. which means currently whoever has a message will be marked as undeliverable
				postOfficeRoute.sendMessage(message, destination);
			}
			else {
				getFeedbackChannel().debug(sModule, "No route for message " + message + " -> " + destination);
				//create a new undelivierable message but since it has not been incremented then any router that receives this message will treat it as a message from the current device
				if (!(message is com.melsabex.isengard.message.AControlMessage)) {
					MessageUndeliverableMessage undeliverable = new MessageUndeliverableMessage(message, destination, "Route Unavailable", null);
					routeMessage(undeliverable, message.getSourceAddress());
				}
			}
		}
		
		public virtual void  notifyTransportDown(com.melsabex.isengard.postofficehub.IRouteTransport transport) {
			if (!(transport is com.melsabex.isengard.postofficehub.LoopbackTransport))
				getFeedbackChannel().verbose(sModule, "Disconnected From: " + transport.getRouteConnectionInfo());
			//Remove all routes that use the specified transport and send appropriate notifications
			com.melsabex.isengard.postofficehub.Route[] routes = null;
			com.melsabex.dotnetglue.java.util.LinkedListGlue removedRoutes = new com.melsabex.dotnetglue.java.util.LinkedListGlue();
			lock (this) {
				fRouteTransports.remove(transport);
				// Every route through the transport is collected, including routes to remote post
				// offices learned over it, so all of them are withdrawn when it drops.
				foreach (com.melsabex.isengard.postofficehub.Route route in fRouteTable.getRoutes()) {
					if (route.getRouteTransport() == transport) {
						removedRoutes.add(route);
					}
				}
			}

			// The transport is closed before the routes are withdrawn, so it receives no
			// route-down messages of its own.
			transport.close();
			routes = (com.melsabex.isengard.postofficehub.Route[]) removedRoutes.toArray(new com.melsabex.isengard.postofficehub.Route[0]);
			
			for (int i = 0; i < routes.Length; i++) {
				getFeedbackChannel().trace(sModule, "Route down: " + routes[i]);
				removeRoute(routes[i]);
			}
		}
		
		public virtual void  notifyTransportUp(com.melsabex.isengard.postofficehub.IRouteTransport transport) {
			//first publish all routes to the this transport
			com.melsabex.isengard.postofficehub.Route[] routes = null;
			com.melsabex.dotnetglue.java.util.LinkedListGlue initialRoutes = new com.melsabex.dotnetglue.java.util.LinkedListGlue();
			lock (this) {
				fRouteTransports.add(transport);
				routes = fRouteTable.getRoutes();
				int length = routes.Length;
				for (int i = 0; i < length; i++) {
					com.melsabex.isengard.postofficehub.Route route = routes[i];
					// Only routes of zero or one hop (local post offices and direct neighbours)
					// are sent to a new transport; farther routes reach it through the hubs that
					// own them.
					if (route.getHops() <= 1) {
						// only publish leaf routes to new transport
						initialRoutes.add(route);
					}
				}
			}

			routes = (com.melsabex.isengard.postofficehub.Route[]) initialRoutes.toArray(new com.melsabex.isengard.postofficehub.Route[0]);
			for (int i = 0; i < routes.Length; i++) {
				transport.routeUp(routes[i]);
			}
			getFeedbackChannel().debug(sModule, "Transport up: " + transport);
			if (fIsGlobalRegistryOwner) {
				com.melsabex.wilyassert.Assertion.melsabexAssert(fRegistryAddress != null);
				transport.sendMessage(new RegistryAvailableMessage(fRegistryAddress), new Address(this));
			}
			//send an ack message since a connection up means the other side is able to talk
			transport.sendMessage(new AckMessage(), new Address(this));
			if (!(transport is com.melsabex.isengard.postofficehub.LoopbackTransport))
				getFeedbackChannel().verbose(sModule, "Connected To: " + transport.getRouteConnectionInfo());
		}
		
		public virtual void  notifyMessageReceived(com.melsabex.isengard.message.AMessage message, Address destination, com.melsabex.isengard.postofficehub.IRouteTransport routeTransport) {
			if (message is com.melsabex.isengard.postofficehub.ARoutingMessage) {
				onRoutingMessage(routeTransport, (com.melsabex.isengard.postofficehub.ARoutingMessage) message);
				return ;
			}
			try {
				routeMessage(message, destination);
			}
			catch (Exception e) {
				getFeedbackChannel().error(sModule, "Failed to route message: " + message.toString(destination), e);
			}
		}


        public virtual IModuleFeedbackChannel getFeedbackChannel() {
            return fFeedback;
        }

        public IndexedProperties getProperties() {
            return fProperties;
        }
		
		private void  onRoutingMessage(com.melsabex.isengard.postofficehub.IRouteTransport routeTransport, com.melsabex.isengard.postofficehub.ARoutingMessage message) {
			if (message is com.melsabex.isengard.postofficehub.AddRouteMessage) {
				com.melsabex.isengard.postofficehub.AddRouteMessage addRouteMessage = (com.melsabex.isengard.postofficehub.AddRouteMessage) message;
				// A route learned from a neighbour is one hop farther than the neighbour reported,
				// e.g. a hub's own post office at 0 hops arrives here as 1, and a route relayed
				// from that hub at 1 hop becomes 2.
				addRoute(addRouteMessage.getPostOffice(), routeTransport, addRouteMessage.getHops() + 1);
				return ;
			}
			else if (message is com.melsabex.isengard.postofficehub.RemoveRouteMessage) {
				com.melsabex.isengard.postoffice.PostOfficeSpecifier removedRoute = ((com.melsabex.isengard.postofficehub.RemoveRouteMessage) message).getPostOffice();
				// An unknown post office is ignored, so a repeated removal has no effect.
				com.melsabex.isengard.postofficehub.Route route = fRouteTable.getRoute(removedRoute);
				if (route != null) {
					removeRoute(route);
					return ;
				}
			}
			else if (message is com.melsabex.isengard.postofficehub.AckMessage) {
				// An acknowledgement arriving when no connect is pending is accepted and ignored.
				if (fConnectionLatch != null)
					fConnectionLatch.release();
				return ;
			}
            else if (message is com.melsabex.isengard.postofficehub.RegistryAvailableMessage) 
            {
                // The last announcement wins; a later RegistryAvailableMessage replaces any
                // earlier address.
                fRegistryAddress = ((com.melsabex.isengard.postofficehub.RegistryAvailableMessage)message).getAddress();
				return;
			}
			else {
				getFeedbackChannel().error(sModule, "Unknown routing message: " + message);
				com.melsabex.wilyassert.Assertion.melsabexAssert(false, "Unknown routing message: " + message);
			}
		}
		
	    /// <summary> This method forces a remote connection to close, the goal is to mimic
	    /// logical connection drop.  This method is used in jmxmodule testcase
	    /// mostly
	    /// 
	    /// </summary>
	    public virtual void  debug_dropRemoteConnection() {
			closeOutgoingConnections();
		}
		
		private void  closeOutgoingConnections() {
			if (fOutgoingConnection != null) {
				fOutgoingConnection.close();
			}
		}
		
		public virtual com.melsabex.EDU.oswego.cs.dl.util.concurrent.Executor getAsyncExecutor() {
			return fAsyncExecutionQueue;
		}
		
		public virtual ClassLoaderManager getClassLoaderManager() {
			return fClassLoaderManager;
		}
		
		public virtual com.melsabex.dotnetglue.java.util.MapGlue getRegisteredClassLoaders() {
			return fClassLoaderManager.getRegisteredClassLoaders();
		}
		
		public virtual com.melsabex.util.io.IKeyedClassLoader getKeyedClassLoader() {
			return fClassLoaderManager.getKeyedClassLoader();
		}
		
		public virtual com.melsabex.dotnetglue.java.util.MapGlue getRegisteredClassLoadersByClassName() {
			return fClassLoaderManager.getRegisteredClassLoadersByClassName();
		}
		
		public virtual void  registerClassLoader(com.melsabex.dotnetglue.java.lang.ClassLoaderGlue loader, System.String loaderName) {
			fClassLoaderManager.registerClassLoader(loader, loaderName);
		}
		
		public virtual void  unregisterClassLoader(com.melsabex.dotnetglue.java.lang.ClassLoaderGlue loader, System.String loaderName) {
			fClassLoaderManager.unregisterClassLoader(loader, loaderName);
		}
		
		public virtual void  addKeyedClassLoader(com.melsabex.util.io.IKeyedClassLoader clMap) {
			fClassLoaderManager.addKeyedClassLoader(clMap);
		}
		
		public virtual void  removeKeyedClassLoader(com.melsabex.util.io.IKeyedClassLoader clMap) {
			fClassLoaderManager.removeKeyedClassLoader(clMap);
		}
			
		public virtual IRegistryServiceLocal getLocalRegistry() {
			return fLocalRegistry;
		}
		
		public virtual void  incrementCorruptedMessageCount() {
			lock (this) {
				fCorruptedMessageCount++;
			}
		}
		
		public virtual int getCorruptedMessageCount() {
			lock (this) {
				return fCorruptedMessageCount;
			}
		}
		
	    /// <summary> RouteDown may take a long time to execute depending on how many other call
	    /// back calls are occurring in the system.  To avoid any weird deadlocks at
	    /// the higher layers we decouple by running it a separate thread
	    /// 
	    /// </summary>
	    private class RouteDown : com.melsabex.dotnetglue.java.lang.RunnableGlue{
			public RouteDown(PostOfficeHub enclosingInstance, com.melsabex.isengard.postofficehub.Route route, com.melsabex.isengard.postofficehub.IRouteTransport[] currentRoute) {
				InitBlock(enclosingInstance);
				this.fRoute = route;
				this.fCurrentRoute = currentRoute;
			}
			
			public virtual void  run() {
				// The transport the route used is excluded because it is already being torn down.
				if (fCurrentRoute != null) {
					// Notify each transports of the downed route
					for (int i = 0; i < fCurrentRoute.Length; i++) {
						if (fRoute.getRouteTransport() != fCurrentRoute[i]) {
							// don't notify transport that is going away.
							Enclosing_Instance.getFeedbackChannel().debug(sModule, "Notifying transport " + fCurrentRoute[i] + " that route " + fRoute.ToString() + " is down");

							fCurrentRoute[i].routeDown(fRoute);							
						}
					}
				}
				
				// Must inform the application level about the down connection here!
				if (Enclosing_Instance.fNotification != null)
					Enclosing_Instance.fNotification.postOfficeRemoved((com.melsabex.isengard.postoffice.PostOfficeSpecifier) fRoute.getPostOffice());
			}
			private void  InitBlock(PostOfficeHub enclosingInstance) {
				this.enclosingInstance = enclosingInstance;
			}
			private PostOfficeHub enclosingInstance;
			public PostOfficeHub Enclosing_Instance {
				get {
					return enclosingInstance;
				}
				
			}
			private com.melsabex.isengard.postofficehub.Route fRoute;
			private com.melsabex.isengard.postofficehub.IRouteTransport[] fCurrentRoute;
		}
	}
}
namespace com.melsabex.isengard.postoffice
{
	using ExternalizableGlue = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using SerializableGlue = com.melsabex.dotnetglue.java.io.SerializableGlue;
	using AControlMessage = com.melsabex.isengard.message.AControlMessage;
	using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	using IIsengardCachedData = com.melsabex.isengard.data.IIsengardCachedData;
	using CheckParameter = com.melsabex.isengard.util.parameter.CheckParameter;
	using IRouteTransport = com.melsabex.isengard.postofficehub.IRouteTransport;

	public class PostOfficeRemovedMessage:AControlMessage
	{
		private const long serialVersionUID = 1902577718799193900L;
		
		private PostOfficeSpecifier fPostOffice;
		
		public PostOfficeRemovedMessage()
		{
		}
		
		public PostOfficeRemovedMessage(PostOfficeSpecifier po)
		{
			fPostOffice = po;
		}
		
		public virtual PostOfficeSpecifier getPostOffice()
		{
			return fPostOffice;
		}
		
		public override System.String ToString()
		{
			return base.ToString() + " PostOfficeRemovedMessage: {" + fPostOffice + "}";
		}
	}
	
	public sealed class PostOfficeSpecifier:ExternalizableGlue, SerializableGlue, IIsengardCachedData
	{
		private const long serialVersionUID = -363369970730854542L;
		
		private System.String fHubName;
		private System.String fPostOfficeName;
		private System.String fFullPostOfficeName;
		private int fHashCode;
		
		public PostOfficeSpecifier()
		{
		}
		
		public PostOfficeSpecifier(System.String hubName, System.String postOfficeName)
		{
			CheckParameter.notNull("Hub Name", hubName);
			CheckParameter.notNull("Post Office Name", postOfficeName);
			fHubName = hubName;
			fPostOfficeName = postOfficeName;
			fFullPostOfficeName = createFullPostOfficeName(fHubName, fPostOfficeName);
			fHashCode = calculateHashCode(fHubName, fPostOfficeName);
		}
		
		
		/// <summary>Get the Full name of the PostOfficeSpecifier</summary>
		/// <returns> the full Name of the PostOfficeSpecifier
		/// </returns>
		public System.String getFullPostOfficeName()
		{
			return fFullPostOfficeName;
		}
		
		public System.String getPostOfficeName()
		{
			return fPostOfficeName;
		}
		
		public System.String getHubName()
		{
			return fHubName;
		}


		public bool postOfficeHubEquals(String hubName){
			if (getHubName().Equals(hubName))
				return true; 
			return false;

		}
		
		public override System.String ToString()
		{
			return getFullPostOfficeName();
		}
		
		// Object Overrides
		public  override bool Equals(System.Object o)
		{
			if (this == o)
				return true;
			if (o is PostOfficeSpecifier)
			{
				PostOfficeSpecifier postOfficeSpecifier = (PostOfficeSpecifier) o;
				// Equality uses both names, matching the hash computed from the same two fields.
				return postOfficeSpecifier.getHubName().Equals(getHubName()) && postOfficeSpecifier.getPostOfficeName().Equals(getPostOfficeName());
			}
			else
				return false;
		}
		
		// Object Overrides
		public override int GetHashCode()
		{
			return fHashCode;
		}
		
		// ExternalizableLoaderGlue Implementation
		public void  readExternal(ObjectInputGlue in_Renamed)
		{
			CheckParameter.notNull("Input Stream", in_Renamed);
			fHubName = in_Renamed.readUTF();
			fPostOfficeName = in_Renamed.readUTF();
			// The full name and hash are recomputed after deserialisation because only the two
			// names are written.
			fFullPostOfficeName = createFullPostOfficeName(fHubName, fPostOfficeName);
			fHashCode = calculateHashCode(fHubName, fPostOfficeName);
		}
		
		public void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			out_Renamed.writeUTF(getHubName());
			out_Renamed.writeUTF(getPostOfficeName());
		}
		
		private System.String createFullPostOfficeName(System.String hubName, System.String postOfficeName)
		{
			// For example hub "A" and post office "B" give "A.B".
			return hubName + '.' + postOfficeName;
		}
		
		/// <summary> Calculates a consistent, unique hashcode for this object.  Note that no errors
		/// occur if this hashcode is not unique.
		/// </summary>
		private int calculateHashCode(System.String hubName, System.String postOfficeName)
		{
			// Combines both names as 37*(37*17 + h(hub)) + h(po); equal specifiers give equal
			// hashes, while unequal ones may collide.
			int result = 17;
			result = 37 * result + hubName.GetHashCode();
			result = 37 * result + postOfficeName.GetHashCode();
			return result;
		}
	}
}
namespace com.melsabex.isengard.postoffice
{
	
	/// <summary> <p> Object used for business logic within the Distributed PostOffice. It's used 
	/// to find information about the remote Callers </p> 
	/// 
	/// </summary>
	
	public class RemoteCallerInfo
	{
		private PostOfficeSpecifier fRemotePostOffice; // name of the remote post office
		private System.String fRemoteHost; // name of the host machine for the PostOffice
		
		/// <summary> Sets an instance of the RemoteCallerInfo </summary>
		/// <param name="remoteNode">name of the remote PostOffice
		/// </param>
		public RemoteCallerInfo(PostOfficeSpecifier remoteNode, System.String remoteHost)
		{
			fRemotePostOffice = remoteNode;
			fRemoteHost = remoteHost;
		}
		
		/// <summary> Returns Info for the remote PostOffice </summary>
		/// <returns> Name of the remote postoffice
		/// </returns>
		public virtual PostOfficeSpecifier getRemotePostOffice()
		{
			return fRemotePostOffice;
		}
		
		/// <summary> Gets the name of the host machine for the Remote PostOffice </summary>
		/// <returns> name of the host machine
		/// </returns>
		public virtual System.String getRemoteHost()
		{
			return fRemoteHost;
		}
	}
}
namespace com.melsabex.isengard.postofficehub
{
	
	/// <summary> AckMessage
	/// 
	/// This message is used to indicate that a socket transport has been accepted.
	/// 
	/// 
	/// </summary>
	public class AckMessage:ARoutingMessage
	{
		private const long serialVersionUID = -2779311677760757329L;

        public override System.String ToString()
		{
			return base.ToString() + "[AckMessage]";
		}

        public AckMessage()
        {
        }
	}
}

namespace com.melsabex.isengard.postofficehub
{
	using PostOfficeSpecifier = com.melsabex.isengard.postoffice.PostOfficeSpecifier;
	using ObjectInputGlue = com.melsabex.dotnetglue.java.io.ObjectInputGlue;
	using ObjectOutputGlue = com.melsabex.dotnetglue.java.io.ObjectOutputGlue;
	
	/// <summary> AddRouteMessage
	/// 
	/// This message informs the other PostOffice hub that a new PostOffice node
	/// can be reached via this hub.
	/// 
	/// 
	/// </summary>
	public class AddRouteMessage:ARoutingMessage
	{
		private const long serialVersionUID = 6903200396372336727L;
		
		private PostOfficeSpecifier fPostOffice;
		/// <summary>
		/// The sender's distance to the post office; the receiver adds one.
		/// </summary>
		private int fHops;

		public AddRouteMessage()
		{
		}

		public AddRouteMessage(PostOfficeSpecifier postOffice, int hops)
		{
			fPostOffice = postOffice;
			fHops = hops;
		}
		
		public virtual PostOfficeSpecifier getPostOffice()
		{
			return fPostOffice;
		}
		
		public virtual int getHops()
		{
			return fHops;
		}
		
		
		public override System.String ToString()
		{
			return base.ToString() + "[AddRouteMessage: " + fPostOffice + "]";
		}
		
		public override void  writeExternal(ObjectOutputGlue out_Renamed)
		{
			base.writeExternal(out_Renamed);
			out_Renamed.writeObject(fPostOffice);
			// The hop count is written after the specifier, and readExternal must read the fields
			// in this same order.
			out_Renamed.writeInt(fHops);
		}
		
		public override void  readExternal(ObjectInputGlue in_Renamed)
		{
			base.readExternal(in_Renamed);
			fPostOffice = (PostOfficeSpecifier) in_Renamed.readObject();
			fHops = in_Renamed.readInt();
		}
	}
}
namespace com.melsabex.isengard.postofficehub
{
	using AMessage = com.melsabex.isengard.message.AMessage;
	
	/// <summary> ARoutingMessage
	/// 
	/// Subclass of messages that are used for the purposes of routing only.
	/// 
	/// 
	/// </summary>
	public abstract class ARoutingMessage:AMessage
	{
		public ARoutingMessage()
		{
			// Every routing message is marked low latency at construction, so routing traffic is
			// not queued behind ordinary messages.
			setLowLatency();
		}
	}
}
