/*
 * Tree node of event data: timing, parameters by name or as a map, a resource, and sub-nodes
 * reached by index up to getSubNodeCount.
 */
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.spec.server.beans.event_Renamed
{
	public interface IEventDataNode
	{
		long getStartTime();
		long getDuration();
		MapGlue getParameters();
		SetGlue getParameterNames();
		string getParameterValue(string name);
		int getSubNodeCount();
		IEventDataNode getSubNode(int index);
		string getResource();
	}
}
