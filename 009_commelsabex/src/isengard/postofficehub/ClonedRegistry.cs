using System;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.registry;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.isengard.message;
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.isengard.util.tree;
using com.melsabex.isengard.util.parameter;
using com.melsabex.isengard.postofficehub.link;
using com.melsabex.util.feedback;
using com.melsabex.util.exception;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.isengard.ongoingquery;
namespace com.melsabex.isengard.postofficehub
{
	/// <summary> The ClonedRegistry has 2 state: it will fetch data from one remote registy
	/// while it can delivery from the clone it received from allover the network.
	/// The class uses a HashMap cache.
	/// 
	/// In a client/server net it is used to avoid to pull all the data from the real registry
	/// on the server.
	/// 
	/// This object is inserted at the right position in the routing table after at least one connection
	/// (a server) has been established. The peer must fetch the registry only from this particular 
	/// connection, The whole network will then be visible from this registry.
	/// 
	/// </summary>
	public class ClonedRegistry:MessageService, IRegistryService
	{
		/// <summary>
		/// Query observer that mirrors every registry entry it is told about into the shared
		/// path-keyed cache, so reads can be served locally.
		/// </summary>
		private class RegistryClone:AQueryNotification
		{
			private const long serialVersionUID = -8217805732943434375L;
			private HashMapGlue fRegistryCache;
			public RegistryClone()
			{
			}
			
			public RegistryClone(PostOffice po, HashMapGlue registryCache):base(po)
			{
				fRegistryCache = registryCache;
			}
			
			
			public override void  dataAdded(CollectionGlue dataset)
			{
				// Notifications and the outer getEntry/deleteEntry lock the same map, so a batch
				// is applied atomically with respect to lookups.
				lock (fRegistryCache)
				{
					IteratorGlue it = dataset.iterator();
					while (it.hasNext())
					{
						DirectoryPathAndEntry pathentry = (DirectoryPathAndEntry) it.next();
						String path = pathentry.getPath().getPathString();
						fRegistryCache.put(path, pathentry.getEntry());
					}
				}
			}
			
			
			public override void  dataRemoved(CollectionGlue dataset)
			{
				lock (fRegistryCache)
				{
					IteratorGlue it = dataset.iterator();
					while (it.hasNext())
					{
						DirectoryPathAndEntry pathentry = (DirectoryPathAndEntry) it.next();
						String path = pathentry.getPath().getPathString();
						fRegistryCache.remove(path);
					}
				}
			}
			
			/// <summary>
			/// A changed entry overwrites the one under the same path string, so it is handled
			/// exactly like an add.
			/// </summary>
			public override void  dataChanged(CollectionGlue dataset)
			{
				dataAdded(dataset);
			}
			
			/// <summary>
			/// Nothing is waited on and exceptions are dropped: an empty or stale clone is
			/// tolerated and reads fall back to the real registry.
			/// </summary>
			public override void  initialMatchesFinished()
			{
			}
			
			public override void  noticeException(Exception e)
			{
			}
		}
		/// <summary> constructor
		/// 
		/// </summary>
		/// <param name="po">MessagePost your msg to here
		/// </param>
		/// <param name="realRegistry">we read from this specific registry the full registry...
		/// </param>
		public ClonedRegistry(PostOffice po, Address realRegistry):base(po, 1)
		{
			// configure this as a service which implements the registry interace
			try
			{
				// Registers this object as the handler for the registry interface; a failure here
				// is a programming error, so it is rethrown unchecked.
				initialize(typeof (IRegistryService), this);
			}
			catch (InvalidIsengardInterface e)
			{
				throw new UnexpectedExceptionError(e);
			}
			
			// The message is built once up front so every call made after the transport goes down
			// throws the same text naming the real registry address.
			fRealRegistryTransportDownMessage = String.Format("Tranport for the registry service at address: {0} is down", new Object[]{realRegistry});
			fRegistry = (IRegistryService) MessageServiceFactory.getService(po, typeof (IRegistryService), realRegistry);
			
			// The cache must exist before cloneRegistry runs, because the notification object
			// captures this reference.
			fRegistryCache = new HashMapGlue();
			
			cloneRegistry();
			allowAllGroupsToAccess();
		}
		
		private void  cloneRegistry()
		{
			// Construct the local query observer
			RegistryClone notifcation = new RegistryClone(getPostOffice(), fRegistryCache);
			
			// pull registry reply with a complete snapshot of the registry database
			// according to the query pattern
			try
			{
				// The pattern ".*" matches every path, so the clone receives the whole registry
				// visible through this connection.
				fRegistry.registerOngoingQuery(".*", notifcation);
			}
			catch (Exception)
			{
				// This exception is normally thrown by the even request, so
				// the node may not be there, the call to the registry may be bad or
				// an error occured on the server
				// We send a request only to a server node and empty Clone can be
				// normal.
			}
		}
		
		private IRegistryService fRegistry;
		private HashMapGlue fRegistryCache;
		/// <summary>
		/// Volatile because setRealRegistryTransportDown is called from another thread than the
		/// callers that read it; once set it is never cleared.
		/// </summary>
		private volatile bool fRealRegistryTransportDown;
		private String fRealRegistryTransportDownMessage;
		
		/// <summary> queryEntries
		/// 
		/// </summary>
		public virtual DirectoryPathAndEntry[] queryEntries(String query)
		{
			if (!fRealRegistryTransportDown)
			{
				return fRegistry.queryEntries(query);
			}
			else
			{
				throw new ConnectionException(fRealRegistryTransportDownMessage);
			}
		}
		
		/// <summary> registerOngoingQuery
		/// 
		/// </summary>
		public virtual void  registerOngoingQuery(String query, AQueryNotification notification)
		{
			if (!fRealRegistryTransportDown)
			{
				fRegistry.registerOngoingQuery(query, notification);
			}
			else
			{
				throw new ConnectionException(fRealRegistryTransportDownMessage);
			}
		}
		
		/// <summary> addEntry
		/// 
		/// </summary>
		public virtual void  addEntry(PostOfficeSpecifier postOffice, DirectoryPath path, RegistryEntry entry)
		{
			if (!fRealRegistryTransportDown)
			{
				fRegistry.addEntry(postOffice, path, entry);
			}
			else
			{
				throw new ConnectionException(fRealRegistryTransportDownMessage);
			}
		}
		
		/// <summary> getEntry
		/// 
		/// </summary>
		public virtual RegistryEntry getEntry(DirectoryPath path)
		{
			// Only the cached lookup is done under the lock; the remote call below runs unlocked
			// so a slow registry does not block notifications.
			lock (fRegistryCache)
			{
				RegistryEntry cachedEntry = (RegistryEntry) fRegistryCache.getValue(path.getPathString());
				if (cachedEntry != null)
					return cachedEntry;
			}
			// A cache miss goes to the real registry while the transport is up, and throws
			// ConnectionException once it is down, even for paths that could exist remotely.
			if (!fRealRegistryTransportDown)
			{
				return fRegistry.getEntry(path);
			}
			else
			{
				throw new ConnectionException(fRealRegistryTransportDownMessage);
			}
		}
		
		/// <summary> deleteEntry
		/// 
		/// </summary>
		public virtual void  deleteEntry(DirectoryPath path)
		{
			// The local copy is dropped before the remote delete, so the entry disappears from
			// getEntry even when the remote call then throws.
			lock (fRegistryCache)
			{
				fRegistryCache.remove(path.getPathString());
			}
			if (!fRealRegistryTransportDown)
			{
				fRegistry.deleteEntry(path);
			}
			else
			{
				throw new ConnectionException(fRealRegistryTransportDownMessage);
			}
		}
		
		/// <summary> getSubDirectories
		/// 
		/// </summary>
		public virtual String[] getSubDirectories(DirectoryPath path)
		{
			if (!fRealRegistryTransportDown)
			{
				return fRegistry.getSubDirectories(path);
			}
			else
			{
				throw new ConnectionException(fRealRegistryTransportDownMessage);
			}
		}
		
		/// <summary>
		/// One-way switch: afterwards every call that reaches the real registry throws
		/// ConnectionException; getEntry still answers cached paths.
		/// </summary>
		public virtual void  setRealRegistryTransportDown()
		{
			fRealRegistryTransportDown = true;
		}
	}
}
