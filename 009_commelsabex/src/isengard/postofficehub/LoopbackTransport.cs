/*
 * Route transport that hands everything to one local post office instead of a remote link.
 * Messages go to its deliverFromHub, route up and down events become postOfficeAdded and
 * postOfficeRemoved calls, and close, closed state and address canonicalisation are passed on to
 * it as well.
 */
using System;
using com.melsabex.isengard.message;
using com.melsabex.isengard.postoffice;
namespace com.melsabex.isengard.postofficehub
{
	
	public class LoopbackTransport : IRouteTransport
	{
		
		
		virtual public void  sendMessage(com.melsabex.isengard.message.AMessage message, Address address)
		{
			// Routing messages stop here and are not delivered; only other messages reach the post
			// office.
			if (!(message is ARoutingMessage))
			{
				// ok it's a normal message, otherwise we got a connection message
				// we ignore for the moment
				fPostOffice.deliverFromHub(message, address);
			}
		}
		
		
		virtual public void  routeUp(Route route)
		{
			fPostOffice.postOfficeAdded(route.getPostOffice());
		}
		
		
		virtual public void  routeDown(Route route)
		{
			fPostOffice.postOfficeRemoved(route.getPostOffice());
		}
		
		virtual public bool isClosed()
		{
			return fPostOffice.isClosed();
		}
		
		virtual public void  close()
		{
			fPostOffice.close();
		}
		
		virtual public String getRouteConnectionInfo()
		{
			return "Loopback connection";
		}
		
		virtual public Address getCanonicalAddress(Address destination)
		{
			return fPostOffice.getCanonicalAddress(destination);
		}
		
		virtual public String getType()
		{
			return "loopback";
		}
		private PostOffice fPostOffice;
		
		public LoopbackTransport(PostOffice postOffice)
		{
			fPostOffice = postOffice;
		}

	    public override string ToString()
	    {
	        return "Loopback PO: " + fPostOffice;
	    }
	}
}
