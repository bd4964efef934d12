/*
 * A MessageService that publishes itself in the PostOffice registry under a path built from its
 * interface and an optional location, and removes itself on close. In grouped mode several
 * services share one entry: registering adds this service's address to an existing entry, and
 * unregistering removes the address and deletes the entry only once no addresses remain. Ungrouped
 * mode writes and deletes a whole entry. The name computed at registration is kept in fServiceName
 * for unregisterService and ToString.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.EDU.oswego.cs.dl.util.concurrent;
using com.melsabex.isengard.container;
using com.melsabex.isengard.message;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.registry;
using com.melsabex.isengard.util.tree;
using com.melsabex.util.exception;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;

namespace com.melsabex.isengard.messageprimitives.service
{
    public class RegisteredMessageService : MessageService
    {
		private System.String fServiceName;
		private MapGlue fProperties = new HashMapGlue();
		
		private bool fGrouped = false;

		public RegisteredMessageService(PostOffice po):base(po)
		{			
		}
		
		override public void  close()
		{
			// Unregistration failures are swallowed so that the base close still runs.
			try
			{
				unregisterService();
			}
			catch (System.Exception)
			{
			    // ok, just trap it.
			}
			
			base.close();
		}

		public virtual void setProperties(MapGlue properties)
		{
			fProperties = properties;
		}

		public virtual void setGrouped(bool grouped)
		{
		    fGrouped = grouped;
		}
		
		public override MessageServiceInfo getServiceInfo()
		{
		    return new MessageServiceInfo(getAddress(), fServiceName, fProperties);
		}
		
		public virtual void registerService(System.Type interfaceClass, IMessageService callHandler)
		{
			try
			{
				registerService(interfaceClass, null, callHandler);
			}
			catch (InvalidPathException e)
			{
				throw new UnexpectedExceptionError(e);
			}
		}		
		
		public virtual void  registerMessageService(MessageServiceRegistration registration)
		{
		    // Access groups and the grouped flag must be set before registerService, which reads
		    // fGrouped when deciding how to write the entry. Null security groups mean every group
		    // may access.
		    if (null == registration.getSecurityGroups())
		    {
		        allowAllGroupsToAccess();
		    }
		    else
		    {
		        setGroupAccess(registration.getSecurityGroups());
		    }
		    
		    setGrouped(registration.isGrouped());
		    
			System.String serviceName = registration.getRelativeServiceName();
			if (registration.isPrependHubNameToRelativeServiceName())
			{
			    // Example: hub h1 with relative name x gives h1/x, and a null or empty relative
			    // name gives just h1.
			    serviceName = getPostOffice().getPostOfficeHub().getHubName() + ((serviceName == null || serviceName.Length == 0) ? "" : "/" + serviceName);
			}
		          
		    if (serviceName == null)
		    {
		        registerService(registration.getInterfaceClass(), registration.getHandler());
		    }
		    else
		    {
		        registerService(registration.getInterfaceClass(), serviceName, registration.getHandler());
		    }
		    
		}
				
		public virtual void registerService(System.Type interfaceClass, System.String location, IMessageService callHandler)
		{
			// The base initialize runs before the name is built and the registry is touched.
			initialize(interfaceClass, callHandler);
			
			fServiceName = getServiceName(interfaceClass, location);
			
			IRegistryService registry = getPostOffice().getRegistry();
			
			if (fGrouped)
			{
				DirectoryPath path = new DirectoryPath(fServiceName);
				// A missing entry and an invalid path both fall back to creating a fresh entry.
				try
				{
				    RegistryEntry entry = registry.getEntry(path);
				    entry.addAddress(getAddress());
				    entry.setProperties(fProperties);
				}
				catch (EntryNotFoundException)
				{
					addEntry(registry);
				}
				catch (InvalidPathException)
				{
					// add the entry
					addEntry(registry);
				}
			}			
			else
			{
				addEntry(registry);
			}
		}

		private void  addEntry(IRegistryService client)
		{
			// A new entry gets this service's address, the current properties and the interface's
			// full name under kRegistryInterfaceProperty. It is added for the post office of this
			// service's own address.
			RegistryEntry entry = new RegistryEntry();
			entry.setAddress(getAddress());
			entry.setProperties(fProperties);
			
			entry.setProperty(kRegistryInterfaceProperty, getServiceInterface().FullName);
						
			client.addEntry(getAddress().getPostOffice(), new DirectoryPath(fServiceName), entry);
		}
		
		private void unregisterService()
		{
			IRegistryService client = getPostOffice().getRegistry();
			if (fGrouped)			
			{
				DirectoryPath path = new DirectoryPath(fServiceName);
				// An entry that has already gone is not treated as an error here.
				try
				{
				    RegistryEntry entry = client.getEntry(path);
				    entry.removeAddress(getAddress());
				    if (entry.getAddresses().size() == 0)
				    {
				        client.deleteEntry(path);	
				    }
				}
				catch (InvalidPathException)
				{
				    // entry may have been deleted.
				}
				catch (EntryNotFoundException)
				{
					// Entry may have been deleted.
				}
			}
			else
			{
				try
				{	
				    // fServiceName is null when registerService was never called, so there is
				    // nothing to delete.
				    if (fServiceName != null)
				    {
				        client.deleteEntry(new DirectoryPath(fServiceName));
				    }
				}
				catch (InvalidPathException)
				{
					// Entry may have been deleted
				}
			}
		}

		override public System.String ToString()
		{
			return fServiceName + " (" + getServiceInterface().FullName + ") Grouped:" + fGrouped.ToString();
		}

		private static System.String prependDefaultServiceContext(System.String relativeServiceName)
		{
			System.String serviceName = null;
			// A single leading '/' is dropped, so "x" and "/x" give the same path. The name must
			// be non-empty because its first character is read.
			if (relativeServiceName[0] == '/')
			{
				serviceName = kDefaultMessageServiceContext + relativeServiceName.Substring(1);
			}
			else
			{
				serviceName = kDefaultMessageServiceContext + relativeServiceName;
			}
			return serviceName;
		}

		public static System.String getServiceName(System.Type interfaceClass, System.String location)
		{
			System.String serviceName = null;
			// Example: interface a.IFoo with location east gives kDefaultMessageServiceContext
			// followed by a.IFoo/east, and with no location it gives kDefaultMessageServiceContext
			// followed by a.IFoo. A location starting with '/' is rejected with ArgumentException.
			if (location != null)
			{               
				if (location[0] == '/')
				{
					throw new System.ArgumentException("The location should not begin with the '/' character.");
				}
				
				serviceName = prependDefaultServiceContext( interfaceClass.FullName + "/" + location);
			}
			else
			{
				serviceName = prependDefaultServiceContext(interfaceClass.FullName);
			}
			return serviceName;
		}
    }
}
