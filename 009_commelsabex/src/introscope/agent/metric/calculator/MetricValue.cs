/*
 * Reads an input metric whose name comes from a pattern filled in with the caller's variables.
 * With removeSourceMetric set, the resolved name is also marked removed, even if no such input
 * exists, so the source is dropped from the output bindings. Returns null when the input is
 * absent.
 */
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.beans.metricdata;

namespace com.melsabex.introscope.agent.metric.calculator
{
	public class MetricValue : Operation
	{
		private string inputMetricPattern;
		private object[] inputTokens;
		private bool removeSourceMetric;

		public MetricValue(string metric) : this(metric, false)
		{
		}

		public MetricValue(string metric, bool removeSourceMetric)
		{
			this.inputMetricPattern = metric;
			this.inputTokens = MetricPatternUtils.parseMetricPattern(inputMetricPattern);
			this.removeSourceMetric = removeSourceMetric;
		}

		public override IMetricDataValue invoke(string[] vars)
		{
			string metric = MetricPatternUtils.resolveMetric(this.inputTokens, vars);
			if (this.removeSourceMetric)
			{
				this.service.addRemovedMetric(metric);
			}
			return this.service.getInputMetric(metric);
		}
	}
}
