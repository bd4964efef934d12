/*
 * Chooses which kind of connection a hub gets. newSocketBasedConnection builds an
 * OutgoingConnection over a plain socket, and newHttpBasedConnection builds an
 * HttpOutgoingConnection that uses HTTP tunneling, both from the same configuration, locator and
 * hub. Neither method connects; the caller then calls connect on the returned object.
 */
using com.melsabex.isengard.api;
using com.melsabex.isengard.postofficehub;
using com.melsabex.isengard.postoffice;
namespace com.melsabex.isengard.postofficehub.link
{
	public sealed class OutgoingConnectionFactory
	{
		public OutgoingConnectionFactory()
		{
		}
		
		/// <param name="transportConfig">
		/// </param>
		/// <param name="serverLocator">
		/// </param>
		/// <param name="hub">
		/// 
		/// </param>
		public IOutgoingConnection newSocketBasedConnection(TransportConfiguration transportConfig, ServerInstanceLocator serverLocator, PostOfficeHub hub)
		{
			return new OutgoingConnection(transportConfig, serverLocator, hub);
		}
		
		/// <param name="transportConfig">
		/// </param>
		/// <param name="serverLocator">
		/// </param>
		/// <param name="hub">
		/// 
		/// </param>
		public IOutgoingConnection newHttpBasedConnection(TransportConfiguration transportConfig, ServerInstanceLocator serverLocator, PostOfficeHub hub)
		{
			return new HttpOutgoingConnection(transportConfig, serverLocator, hub);
		}
	}
}
