/*
 * Message service that publishes one event, given as its IEventDataNode context.
 */
using com.melsabex.isengard.messageprimitives.service;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.beans.event_Renamed;

namespace com.melsabex.introscope.spec.server.beans.clamp
{
	public interface IAgentEventService : IMessageService
	{
		void publishEvent(IEventDataNode eventContext);
	}
}
