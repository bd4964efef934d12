using com.melsabex.dotnetglue.java.io;

namespace com.melsabex.introscope.spec.agent.beans.autotracing
{
	/// <summary>
	/// A condition, sent by the server, under which the agent starts tracing transactions by
	/// itself (such as AgentMetricThresholdTriggerExt: a metric exceeding a threshold).
	/// </summary>
	public interface IAutoTracingTriggerExt : SerializableGlue
	{
	}
}
