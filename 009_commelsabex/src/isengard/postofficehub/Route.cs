/*
 * Fixed record of how one post office is reached: its specifier, the transport leading to it and a
 * hop count, none of which change after construction. sendMessage passes straight to that
 * transport, and ToString gives text such as "Post Office: X, 2 hops via Y" for routing-table
 * traces.
 */
using System.Text;
using com.melsabex.isengard.message;
using com.melsabex.isengard.postoffice;

namespace com.melsabex.isengard.postofficehub
{
	public class Route
	{
		virtual public PostOfficeSpecifier getPostOffice()
		{
			return fPostOffice;
		}
		virtual public int getHops()
		{
			return fHops;
		}
		virtual public IRouteTransport getRouteTransport()
		{
			return fTransport;
		}
		
		public Route(PostOfficeSpecifier postOffice, IRouteTransport transport, int hops)
		{
			fPostOffice = postOffice;
			fTransport = transport;
			fHops = hops;
		}
		
		
		virtual public void  sendMessage(AMessage message, Address address)
		{
			fTransport.sendMessage(message, address);
		}

	    public override string ToString()
	    {
	        StringBuilder sb = new StringBuilder();

	        sb
	            .Append("Post Office: ").Append(fPostOffice).Append(", ")
	            .Append(fHops).Append(" hops via ").Append(fTransport);

	        return sb.ToString();
	    }
		
		private PostOfficeSpecifier fPostOffice;
		private IRouteTransport fTransport;
		private int fHops;
	}
}
