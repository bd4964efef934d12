/*
 * Adds the event type under the "Trace Type" key to the given event data, wraps it with the
 * resource name and event time as transaction component data, and queues it on the current agent.
 */
using System;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.event_Renamed
{
    public sealed class AgentEventFactory
    {
        public static void insertEvent(string resource, string eventType, long eventTime, MapGlue eventData)
        {
            HashMapGlue theData = new HashMapGlue(eventData);
            theData.put("Trace Type", eventType);

            TransactionComponentData transactionComponentData = new TransactionComponentData(resource, eventTime, 0, theData);

            AgentShim.getAgent().IAgent_queueEvent(transactionComponentData);
        }

    }
}
