/*
 * Runs as a timestamped task that, on each execution, increments a token held statically by
 * DiscoveryTraceService and logs a debug message through the agent's feedback for the stored
 * module.
 */
using EventArgs = System.EventArgs;
using System;
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;

namespace com.melsabex.introscope.agent.trace.cas
{
    /// <summary>
    /// Functions for DiscoveryTracePeriodicRefresh
    /// </summary>
    public class DiscoveryTracePeriodicRefresh : ITimestampedRunnable
    {
        private DiscoveryTraceService svc;
        private IAgent fAgent;
        private Module fModule;
        public DiscoveryTracePeriodicRefresh(IAgent agent, Module kmodule, DiscoveryTraceService s)
        {
            fAgent = agent;
            fModule = kmodule;
            svc = s;
        }
        public void ITimestampedRunnable_execute(long nowInMillis)
        {
            // nowInMillis is not consulted, so every execution increments the token exactly once,
            // however much time has passed.
            DiscoveryTraceService.incrementToken();
            fAgent.IAgent_getModuleFeedback().debug(fModule, ("Increasing token"));
        }
    }
}
