/*
 * Narrow entry point that exposes the agent, its feedback channel and metric shut-off checks, plus
 * a debug switch that forces the agent to appear unavailable.
 */
using com.melsabex.util.feedback;
using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.agent
{
    public interface IAgentShim
    {
        IAgent IAgentShim_getAgent();

        IModuleFeedbackChannel IAgentShim_getModuleFeedback();

        bool IAgentShim_isMetricShutOff(AgentMetric metric);

        void debug_forceAgentNotAvailable(bool forceAgentNotAvailable);
    }
}
