/*
 * Connects a client to a server hub and owns the hub, main post office and bean container that
 * come out of it. connect builds them in that order, optionally clones the registry, then clears
 * fIsClosed and notifies the IIsengardClient. Any exception before that point leaves fIsClosed
 * set, so the finally block tears down whatever was already created. The hub calls back into
 * postOfficeAdded and postOfficeRemoved, and losing the server hub's post office marks the cloned
 * registry's transport down and closes the client. close is guarded by the instance lock, so only
 * the first call after a connect runs cleanup and the lost-connection notification.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.isengard;
using com.melsabex.isengard.container;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.postofficehub;
using com.melsabex.isengard.postofficehub.auth;
using com.melsabex.isengard.util;
using com.melsabex.isengard.util.tree;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;
using com.melsabex.util.thread;
using com.melsabex.wilyassert;
using KHandshakeOpcodes = com.melsabex.isengard.postofficehub.link.KHandshakeOpcodes;

namespace com.melsabex.isengard.api
{
    /**
     * APM Server, client API.
     */
	public class IsengardClient : IPostOfficeNotification
	{
		/// <summary>
		/// Takes every dependency from the caller, including properties, class loader and thread
		/// factory, which connect hands to the new PostOfficeHub.
		/// </summary>
		public IsengardClient(IModuleFeedbackChannel feedback, IndexedProperties properties, System.String groupName, System.String credentials, TransportConfiguration transportConfig
                            , ServerInstanceLocator serverLocator, IIsengardClient client, com.melsabex.dotnetglue.java.lang.ClassLoaderGlue loader, com.melsabex.util.thread.IThreadFactory threadFactory)
		{
			fGroupName = groupName;
			fCredentials = credentials;
			fTransportConfig = transportConfig;
			fServerLocator = serverLocator;
			fClientNotification = client;
			fDefaultClassloader = loader;
			fThreadFactory = threadFactory;
      		fFeedback = feedback;
      		fProperties = properties;
      
			initialize();
		}

		/// <summary>
		/// Builds defaults for the rest: the default client transport configuration, a locator for
		/// the given host and port, this type's class loader and a DefaultThreadFactory.
		/// fProperties is left null, so connect passes null properties to the hub.
		/// </summary>
		public IsengardClient(IModuleFeedbackChannel feedback, System.String hostName, int port, System.String groupName, System.String credentials, IIsengardClient client)
		{
			fGroupName = groupName;
			fCredentials = credentials;
			fTransportConfig = TransportConfiguration.getDefaultClientConfiguration();
			fServerLocator = new ServerInstanceLocator(hostName, port, feedback);
			fClientNotification = client;
			fDefaultClassloader = com.melsabex.dotnetglue.java.lang.ClassGlue.getClassLoader(GetType());
			fThreadFactory = new DefaultThreadFactory(false);
      		fFeedback = feedback;

			initialize();
		}

		private void  initialize()
		{
		    // Registry cloning is on by default. setCacheRegistry only has an effect if it is
		    // called before connect, because connect is where this flag is read.
		    fCacheRegistry = true;
		}

		public virtual ServerInstanceLocator getServerInstanceLocator()
		{
			return fServerLocator;
		}

		public virtual void  setUseExplicitSerialization()
		{
			// Changes the transport configuration that connect builds the hub from, so it must be
			// called before connect.
			fTransportConfig.setSerializationMode(KHandshakeOpcodes.kOp_ExplicitSerializeMode);
		}

    public virtual void  connect()
		{
			// Default timeout of 120 * 1000, that is 120000, passed on unchanged.
			connect(120 * 1000);
		}
		
    public virtual void  connect(long timeout)
		{
			// Precondition: the client must not be connected. fIsClosed starts true and is only
			// cleared at the end of a successful connect.
			Assertion.melsabexAssert(fIsClosed, "Isengard client should be closed.");

			try
			{
				fHub = new PostOfficeHub("UnknownHub", null, fTransportConfig, getFeedbackChannel(), fDefaultClassloader, fThreadFactory, fProperties);
				fHub.connectToServerHub(timeout, fGroupName, fCredentials, fServerLocator);
				// Set after connectToServerHub returns. From here, post office events for this hub
				// reach postOfficeAdded and postOfficeRemoved.
				fHub.setPostOfficeNotification(this);

        // Connect/create the PostOffice when the hub has successfully connected with the server.
        // If we don't do this, then we will probably "steal" the default post office for the new hub.
        fPO = new PostOffice(fHub, "client_main", fTransportConfig.getIsengardClientPOThreadPoolSize(), fTransportConfig.getIncomingMessageQueueSize());
        getFeedbackChannel().debug(sModule, "Number of client po threads " + fTransportConfig.getIsengardClientPOThreadPoolSize().ToString());

			try
			{
			    // Create the "local" registry by request (this should only be used by automation, 
			    // for getting plugin data, once it is no longer useful we will remove this again)
                if (fCacheRegistry) {
                  fHub.createClonedRegistry();
                }

			  getFeedbackChannel().debug(sModule, "Client successfully connected with Isengard server.");
			  
			  // The container is named after the hub and uses the main post office, so both must
			  // exist before it is built.
			  fBeanContainer = new BeanContainerCore(fPO, fHub.getHubName());
			}
			catch (EntryAlreadyExistsException e)
			{
				throw new com.melsabex.util.exception.UnexpectedExceptionError((Exception)e);
			}
			catch (InvalidPathException e)
			{
				throw new com.melsabex.util.exception.UnexpectedExceptionError((Exception)e);
			}
                        catch (ConnectionException) 
                        {
                          // The ConnectionException is turned into an IOException, and the
                          // original exception is not attached.
                          throw new System.IO.IOException("Caught ConnectionException while communicating with the remote host");
                        }           

            // We could move this into BeanContainerCore, and let it cache isClosed in some way,
            // versus having two separate checks on this condition
			lock (this)
			{
			    // Marks the client connected only after every step above has succeeded; the
			    // finally block below relies on this flag to detect a failure.
			    fIsClosed = false;
			}
			}
			finally
			{
			    // If the client is still closed here, an exception is propagating, so the partly
			    // built hub, post office and container are released.
			    if (fIsClosed) {
			        cleanup();
			    }
			}
			
			// Placed after the try block, so it is only reached when connect succeeds.
			fClientNotification.connectedToIsengardServer();
		}
		
    public virtual PostOffice getMainPO()
		{
			return fPO;
		}

    public virtual PostOfficeHub getPostOfficeHub() { 
        return fHub;
    }

    public virtual void  close()
		{
			lock (this)
			{
				// The lock makes the check and the set atomic, so concurrent or repeated close
				// calls, including the one from postOfficeRemoved, do the teardown once.
				if (fIsClosed)
				{
					return ;
				}
				else
				{
					fIsClosed = true;
				}
			}

      // Teardown and the notification run outside the lock.
      cleanup();

			fClientNotification.lostConnectionToIsengardServer();
		}

		private void  cleanup()
		{
			// Releases in the reverse of the creation order in connect: container, then post
			// office, then hub. The null checks cover a connect that failed part way.
			if (fBeanContainer != null)
				fBeanContainer.shutdownContainer();

			if (fPO != null)
				fPO.close();
			
			if (fHub != null)
				fHub.close();
		}
		
    /// <summary>
    /// Ignores the argument and records "Server" as the hub name that postOfficeRemoved watches
    /// for.
    /// </summary>
    public virtual void  postOfficeAdded(PostOfficeSpecifier postOffice)
		{
			// well, hard-wiring is slightly evil, but this really feels like the first time you were connected with a server hub which is called Server...
			fServerHubName = "Server";
		}
		
    public virtual void  postOfficeRemoved(PostOfficeSpecifier postOffice)
		{
			// Until postOfficeAdded has run, fServerHubName is null and Equals returns false, so
			// no removal triggers a close. Removals that arrive after close are also ignored.
			if (postOffice.getHubName().Equals(fServerHubName) && !fIsClosed)
			{
			    getFeedbackChannel().debug(sModule, "Lost connection to server tier");
			    
				if (fCacheRegistry) {
				  try
				  {
				    // The cast assumes the registry is the ClonedRegistry that connect created
				    // when caching is on. Any failure here, including a failed cast, is logged at
				    // debug level and ignored, so close still runs.
				    ClonedRegistry globalRegistry = (ClonedRegistry)fPO.getRegistry();
				    globalRegistry.setRealRegistryTransportDown();
				  }
				  catch(Exception e)
				  {
				    getFeedbackChannel().debug("Ignoring in IsengardClient#postOfficeRemoved. ", e);
				  }
				}
				
				close();
			}
		}

    public virtual IModuleFeedbackChannel getFeedbackChannel()
		{
      		return fFeedback;
		}

    public virtual BeanContainerCore getBeanContainer()
		{
			return fBeanContainer;
		}

        public virtual bool isConnected() {
            // Reads the volatile flag without the lock, so a concurrent connect or close may
            // change the state right after this returns.
            return ! fIsClosed;
        }

        public virtual void setCacheRegistry(System.Boolean cacheRegistry)
		{
            fCacheRegistry = cacheRegistry;
		}

		public virtual void  hardDisconnect()
		{
			// Requires a prior connect, since fHub is only assigned there.
			fHub.hardDisconnect();
		}
	    
	    //-------------------------------------------------------------
	    
		private static readonly Module sModule = new Module("IsengardClient");

		private System.String fGroupName, fCredentials;
		/// <summary>
		/// Set in postOfficeAdded and read in postOfficeRemoved. Being volatile, it shows a
		/// callback thread the latest value.
		/// </summary>
		private volatile System.String fServerHubName;
		
		private PostOfficeHub fHub;
		private PostOffice fPO;
		/// <summary>
		/// True before the first connect and after close. It is read outside the lock by
		/// isConnected and postOfficeRemoved, so it is volatile.
		/// </summary>
		private volatile bool fIsClosed = true;
		private bool fCacheRegistry;
		
		private TransportConfiguration fTransportConfig;
		private ServerInstanceLocator fServerLocator;
		private BeanContainerCore fBeanContainer;
		private IIsengardClient fClientNotification;
		private com.melsabex.dotnetglue.java.lang.ClassLoaderGlue fDefaultClassloader;
		private com.melsabex.util.thread.IThreadFactory fThreadFactory;
        private IModuleFeedbackChannel fFeedback;
		private com.melsabex.util.properties.IndexedProperties fProperties;
	}
}
