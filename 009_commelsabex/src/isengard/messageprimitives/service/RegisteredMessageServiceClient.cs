/*
 * A MessageServiceClient that finds its service address in the registry by name and, when the
 * entry lists several addresses, prefers one near the caller. The base is built with a null
 * address, and setServiceAddress fills it in after the lookup succeeds.
 */
using System;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.registry;
using com.melsabex.isengard.util.tree;
using com.melsabex.wilyassert;

namespace com.melsabex.isengard.messageprimitives.service
{
    internal class RegisteredMessageServiceClient:MessageServiceClient
    {
		public RegisteredMessageServiceClient(PostOffice po, System.Type interfaceClass, System.String relativeServiceName):base(po, interfaceClass, (Address) null)
		{
			IRegistryService registry = po.getRegistry();
			
			RegistryEntry entry;
			System.String serviceName;
			if (relativeServiceName != null)
			{
				// The relative name is asserted not to start with '/'. Example: a.IFoo with east
				// looks up /service/a.IFoo/east.
				Assertion.melsabexAssert(!(relativeServiceName[0] == '/'));
				serviceName = "/service/" + interfaceClass.FullName + "/" + relativeServiceName;
			}
			else
			{
				serviceName = "/service/" + interfaceClass.FullName;
			}
			
			try
			{
				entry = registry.getEntry(new DirectoryPath(serviceName));
			}
			catch (InvalidPathException e)
			{				
				// An invalid path is reported as EntryNotFoundException for that path.
				throw new EntryNotFoundException(e.getPath());
			}
			
			setServiceAddress(selectAddress(entry));
		}
		
		/// <returns> the <code>Address</code> of choice
		/// </returns>
		protected internal virtual Address selectAddress(RegistryEntry entry)
		{
			SetGlue addresses = entry.getAddresses();
			Address addressOfChoice = null;
			IteratorGlue iter = addresses.iterator();
			// The first address is the default. A later address on this client's own post office
			// wins and ends the scan. An address on the same hub replaces the choice but the scan
			// goes on, so the last same-hub address is kept unless a same-post-office one follows.
			addressOfChoice = (Address) iter.next();
			while (iter.hasNext())
			{
				Address address = (Address) iter.next();
				if (address.getPostOffice().Equals(getAddress().getPostOffice()))
				{
					addressOfChoice = address;
					break;
				}
				if (address.getPostOffice().postOfficeHubEquals(getAddress().getPostOffice().getHubName()))
				{
				    // pick the same hub
				    addressOfChoice = address;
				}
			}
			return addressOfChoice;
		}
    }
}
