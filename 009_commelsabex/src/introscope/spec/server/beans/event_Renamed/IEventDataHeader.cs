using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.spec.server.beans.event_Renamed
{
	public interface IEventDataHeader
	{
		AgentName getAgent();
		AgentName getRepresentedAgent();
		string getDescription();
		string getEventID();
		string getEventType();
		long getStartTime();
		long getDuration();

		/// <summary>
		/// Method returns the names of the values of params
		/// associated with the root level node of this event-
		/// it returns a list of parameter names created as
		/// Strings. if there are not parameter entries, or no
		/// root level nodes, then it returns an empty List. </p>
		/// 
		/// @return a list of all param names added to root level node.
		/// </summary>
		SetGlue getParameterNamesForRootNode();

		/// <summary>
		/// Method returns the stored value of the param (name)
		/// associated with the root level node- if there is no
		/// root node, then the method returns null. if there is
		/// no such parameter (name), the method also returns
		/// null.
		/// </summary>
		string getParameterValueFromRootNode(string name);
	}
}
