/*
 * Declares named plugins in two forms: one supplies a Type, and one builds a plugin instance from
 * an IAgent.
 */
using System;
using com.melsabex.introscope.agent;

namespace com.melsabex.introscope.agent.activation
{
    public interface IOSGiPlugin
    {
        String getName();
    }

    public interface IOSGiClassPlugin : IOSGiPlugin
    {
        Type getPluginClass();
    }

    public interface IOSGiAgentPlugin : IOSGiPlugin
    {
        IOSGiPlugin getInstance(IAgent agent);
    }
}
