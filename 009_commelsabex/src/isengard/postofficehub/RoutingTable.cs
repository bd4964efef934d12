/*
 * Keeps at most one route per post office in a hash map keyed by the route's post office
 * specifier. After every add or remove it writes the whole table to the hub's feedback channel,
 * but only when tracing is enabled for its module. Callers can look up a route by specifier or
 * list all routes.
 */
using com.melsabex.isengard.postoffice;
using com.melsabex.isengard.postofficehub;
using com.melsabex.isengard.util.parameter;
using com.melsabex.util.feedback;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.isengard.postofficehub
{
	public class RoutingTable
	{
		private static readonly Module sModule = new Module("RoutingTable");

		public RoutingTable(PostOfficeHub hub)
		{
			CheckParameter.notNull("Post Office Hub", hub);
			
			fHub = hub;
			fTable = new HashMapGlue();
			fFeedback = hub.getFeedbackChannel();
		}
		
		virtual public void  add(Route route)
		{
			// A put with the same post office replaces the stored route, so add overwrites an
			// entry while addIfNotExists keeps the first one.
			fTable.put(route.getPostOffice(), route);
			printTable();
		}
		virtual public Route[] getRoutes()
		{
			return (Route[]) fTable.values().toArray(kNoRoutes);
		}
		virtual public bool addIfNotExists(Route route)
		{
			bool added = false;

            // Only the post office key is checked; a route with the same post office but another
            // transport or hop count is not added, and the call returns false.
            if (!fTable.containsKey(route.getPostOffice()))
            {
                add(route);
                added = true;
            }
			return added;
		}
		virtual public Route getRoute(PostOfficeSpecifier postOffice)
		{
		    Route result = (Route) fTable.getValue(postOffice);
            return result;
		}
		virtual public void  remove(Route route)
		{
			fTable.remove(route.getPostOffice());
			printTable();
		}
		
		private void  printTable()
		{
			if (getFeedbackChannel().isTraceEnabled(sModule))
			{
				getFeedbackChannel().trace(sModule, "Routing Table for: " + fHub.getHubName());
				Route[] routes = getRoutes();
				// j stays one ahead of i so the traced routes are numbered from 1, for example "
				// [1] " for routes[0].
				for (int i = 0, j = 1, e = routes.Length; i < e; i++, j++)
				{
					getFeedbackChannel().trace(sModule, " [" + j + "] " + routes[i]);
				}
			}
		}
		
		private IModuleFeedbackChannel getFeedbackChannel()
		{
			return fFeedback;
		}
		
		// Fields ...............................................................
		
		private MapGlue fTable;
		
		private PostOfficeHub fHub;
		
		private IModuleFeedbackChannel fFeedback;
		
		private static readonly Route[] kNoRoutes = new Route[0];
	}
}
