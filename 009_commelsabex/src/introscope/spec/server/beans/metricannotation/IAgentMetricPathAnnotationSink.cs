/*
 * Declares a message sink that annotates an agent's metric path with a map.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.messageprimitives.sink;

namespace com.melsabex.introscope.spec.server.beans.metricannotation
{
    public interface IAgentMetricPathAnnotationSink : IMessageSink
    {
        void annotateMetricPath(string agentName, string path, MapGlue annotation);
    }
}
