using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.stat.gatherer;

namespace com.melsabex.introscope.spec.server
{
	/// <summary>Helpers for building metric names.</summary>
	public sealed class MetricNameUtils
	{
		/// <summary>The node under a blamed component that holds the metrics it called.</summary>
		public const string kCalledPrefix = "Called ";

		private MetricNameUtils()
		{
		}

		/// <summary>
		/// Replaces the characters that separate the parts of a metric name ('|' between path
		/// segments, ':' before the metric) by '_', so the text can stand as one segment.
		/// </summary>
		public static string substituteMetricSeparatorChars(string name)
		{
			if (name == null)
			{
				return null;
			}
			return name.Replace('|', '_').Replace(':', '_');
		}

		/// <summary>
		/// The name of a metric as called by a blamed component: "Frontends|Apps|A" calling
		/// "Backends|DB:Average Response Time (ms)" gives
		/// "Frontends|Apps|A|Called Backends|DB:Average Response Time (ms)".
		/// </summary>
		public static string composeCalledMetricName(string blamedComponent, AgentMetric metric)
		{
			return blamedComponent + '|' + kCalledPrefix + metric.getAttributeURL(null);
		}

		/// <summary>
		/// A metric object (not registered in the metric pool) for the metric of the gatherer as
		/// called by the component, to look its records up with.
		/// </summary>
		public static AgentMetric createTemporaryCalledBackendMetric(BlameHandlingGatherer gatherer, string blamedComponent)
		{
			AgentMetric metric = gatherer.getMetric();
			return new AgentMetric(composeCalledMetricName(blamedComponent, metric), metric.getAttributeType());
		}
	}
}
