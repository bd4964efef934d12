/*
 * Static entry points that turn a service interface into a callable proxy. Name-based overloads
 * build a registry path under /service/ from the interface's full name and an optional relative
 * location, look the entry up in the PostOffice's registry, and wrap its address in a
 * MessageServiceClient. Address-based overloads skip the registry. If the address carries an
 * invocation handler, that handler is returned instead of a client proxy. The overloads differ in
 * timeout handling and in how failures surface: getInterface and getServiceSafe rethrow them as
 * other exception types, while getService lets them propagate.
 */
using System;

using com.melsabex.isengard.message;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.registry;
using com.melsabex.isengard.util.tree;
using com.melsabex.util.exception;

namespace com.melsabex.isengard.messageprimitives.service
{
    public sealed class MessageServiceFactory
    {	    
	    public static System.Object getInterface(PostOffice po, System.Type interfaceClass)
		{
			return getInterface(po, interfaceClass, (System.String) null);
		}
		
		public static System.Object getInterface(PostOffice po, Type interfaceClass, MessageServiceInfo info)
		{
		    return getService(po, interfaceClass, info);
		}
		
		/// <summary>
		/// An access refusal arrives as IllegalAccessException and is turned back into
		/// IllegalServiceAccessException. Any other ServiceException, including
		/// ServiceNotFoundException, becomes UnexpectedExceptionError.
		/// </summary>
		public static System.Object getInterface(PostOffice po, Type interfaceClass, System.String location)
		{
			try
			{
				return internalGetServiceInterface(po, interfaceClass, location, (IMessageReplyTimeout) null);
			}
			catch (IllegalAccessException e)
			{
				throw new IllegalServiceAccessException(Messages.getString("MessageServiceFactory.IllegalServiceAccessException"), e);
			}
			catch (ServiceException e)
			{
				throw new UnexpectedExceptionError(e);
			}
		}
		
		/// <summary>
		/// Every exception, a missing service included, is wrapped in UnexpectedExceptionError.
		/// </summary>
		public static System.Object getServiceSafe(PostOffice po, Type interfaceClass)
		{
			try
			{
				return getService(po, interfaceClass);
			}
			catch (System.Exception t)
			{
				throw new UnexpectedExceptionError(t);
			}
		}
		
		public static System.Object getServiceSafe(PostOffice po, Type interfaceClass, System.String location)
		{
			try
			{
				return getService(po, interfaceClass, location);
			}
			catch (System.Exception t)
			{
				throw new UnexpectedExceptionError(t);
			}
		}
		
		public static System.Object getService(PostOffice po, System.Type interfaceClass)
		{
		    return internalGetServiceInterface(po, interfaceClass, (System.String) null, (IMessageReplyTimeout) null);
		}
		
		public static System.Object getService(PostOffice po, System.Type interfaceClass, IMessageReplyTimeout timeout)
		{
			return internalGetServiceInterface(po, interfaceClass, (System.String) null, timeout);
		}
		
		public static System.Object getService(PostOffice po, System.Type interfaceClass, long timeout)
		{
			return internalGetServiceInterface(po, interfaceClass, (System.String) null, timeout);
		}
		
		public static System.Object getService(PostOffice po, System.Type interfaceClass, System.String location)
		{
			return internalGetServiceInterface(po, interfaceClass, location, (IMessageReplyTimeout) null);
		}
		
		public static System.Object getService(PostOffice po, System.Type interfaceClass, Address address)
		{
			// Uses MessageServiceClient.kDefaultTimeoutValue as the timeout.
			return getService(po, interfaceClass, address, MessageServiceClient.kDefaultTimeoutValue);
		}
		
		public static System.Object getService(PostOffice po, System.Type interfaceClass, Address address, long timeout)
		{
			// An address with an invocation handler is served by that handler directly, and no
			// client is created.
			if (address.getInvocationHandler() != null)
			{
				return address.getInvocationHandler();
			}
			
			MessageServiceClient client = new MessageServiceClient(po, interfaceClass, address, timeout);
			return client.proxyInterface();
		}
		
		public static System.Object getService(PostOffice po, System.Type interfaceClass, MessageServiceInfo serviceInfo)
		{
			return getService(po, interfaceClass, serviceInfo.getServiceAddress());
		}

		public static System.Object getService(PostOffice po, System.Type interfaceClass, MessageServiceInfo serviceInfo, long timeout)
		{
			return getService(po, interfaceClass, serviceInfo.getServiceAddress(), timeout);
		}

		/// <summary>
		/// A numeric timeout is passed on with no callback.
		/// </summary>
		private static System.Object internalGetServiceInterface(PostOffice po, System.Type interfaceClass, System.String relativeServiceName, long timeout)
		{
			return internalGetServiceInterface(po, interfaceClass, relativeServiceName, timeout, (IMessageReplyTimeout) null);
		}
		
		private static System.Object internalGetServiceInterface(PostOffice po, System.Type interfaceClass, System.String relativeServiceName, IMessageReplyTimeout timeout)
		{
		    // A callback is passed on with -1 as the marker for no numeric timeout.
		    return internalGetServiceInterface(po, interfaceClass, relativeServiceName, -1, timeout);
		}
		
		private static System.Object internalGetServiceInterface(PostOffice po, System.Type interfaceClass, System.String relativeServiceName, long timeout, IMessageReplyTimeout timeoutCallback)
		{
			// A null PostOffice fails with ConnectionException before any lookup.
			if (po == null)
				throw new ConnectionException(Messages.getString("MessageServiceFactory.NoPostOfficeSpecifiedException"));			
			
			System.String serviceName;
			if (relativeServiceName != null)
			{
				// kRootPath is the character '/'. Example: interface a.b.IFoo with relative name
				// east gives /service/a.b.IFoo/east, and with no relative name it gives
				// /service/a.b.IFoo.
				serviceName = "/service/" + interfaceClass.FullName + kRootPath + relativeServiceName;
			}
			else
			{
				serviceName = "/service/" + interfaceClass.FullName;
			}
			
			try
			{
				IRegistryService reg = po.getRegistry();
				RegistryEntry entry = reg.getEntry(new DirectoryPath(serviceName));
				Address address = entry.getAddress();
				if (address != null && address.getInvocationHandler() != null)
				{
				    return address.getInvocationHandler();
				}			
				
				MessageServiceClient client = null;
				// A callback takes precedence, then a numeric timeout other than -1; otherwise the
				// client uses its own defaults.
				if (timeoutCallback != null)
				{
				    client = new MessageServiceClient(po, interfaceClass, address, timeoutCallback);
				}
				else if (timeout != -1)
				{
				    client = new MessageServiceClient(po, interfaceClass, address, timeout);
				}
				else
				{
				    client = new MessageServiceClient(po, interfaceClass, address);
				}
				return client.proxyInterface();
			}
			catch (IllegalServiceAccessException e)
			{
				throw new IllegalAccessException(Messages.getString("MessageServiceFactory.IllegalServiceAccessException"), e);
			}
			catch (com.melsabex.isengard.util.tree.InvalidPathException)
			{
				// An invalid path is reported as a missing service, with an EntryNotFoundException
				// naming the path as its cause.
				throw new ServiceNotFoundException(Messages.getString("MessageServiceFactory.InvalidRegistryPathException"), new EntryNotFoundException(serviceName));
			}
			catch (EntryNotFoundException e)
			{
				throw new ServiceNotFoundException(Messages.getString("MessageServiceFactory.EntryNotFoundException"), e);
			}
		}
		
        /// <summary>
        /// The private constructor keeps the class static-only.
        /// </summary>
        private MessageServiceFactory()
        {
        }
		
        private const char kRootPath = '/';
    }
}
