/*
 * Event record giving agent and represented agent names, root data node, description, type,
 * correlation keys, start time and duration.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.spec.server.beans.event_Renamed
{
	public interface IEventData
	{
		AgentName getAgent();
		AgentName getRepresentedAgent();
		IEventDataNode getRootDataNode();
		string getDescription();
		string getEventType();
		SetGlue getCorrelationKeys();
		long getStartTime();
		long getDuration();
	}
}
