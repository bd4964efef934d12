using System.Collections.Generic;

using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server;
using com.melsabex.introscope.stat.timeslice;
using com.melsabex.util.feedback;

namespace com.melsabex.introscope.stat.blame
{
	/// <summary>
	/// Turns the values that a metric recorded under blame into the values of the matching
	/// "Called" metrics of the blamed components (see MetricNameUtils.composeCalledMetricName).
	/// Used by the harvest thread alone, so its cache of metric names is not synchronized.
	/// </summary>
	public sealed class BlameStackToCalledMetricConverter
	{
		private static readonly BlameStackToCalledMetricConverter sInstance = new BlameStackToCalledMetricConverter();

		/// <summary>The called metric of each metric, by blamed component.</summary>
		private readonly Dictionary<AgentMetric, Dictionary<string, AgentMetric>> fCalledMetrics = new Dictionary<AgentMetric, Dictionary<string, AgentMetric>>();

		private BlameStackToCalledMetricConverter()
		{
		}

		public static BlameStackToCalledMetricConverter getInstance()
		{
			return sInstance;
		}

		/// <summary>
		/// One binding of the called metric for each binding whose value carries a blame; the
		/// value is the same. A name that cannot be built is reported and skipped.
		/// </summary>
		public AgentMetricData[] generateBlamedMetricBindingsNonSync(IModuleFeedbackChannel feedback, AgentMetricData[] bindings)
		{
			List<AgentMetricData> calledBindings = new List<AgentMetricData>();
			for (int i = 0; i < bindings.Length; i++)
			{
				ATimeslicedValue value = bindings[i].getTimeslicedValue();
				BlameStackSnapshot blameStack = value == null ? null : value.getBlameStackSnapshot();
				if (blameStack == null || blameStack.Equals(BlameStackSnapshot.kEmptyBlameStackSnapshot))
				{
					continue;
				}
				try
				{
					AgentMetric calledMetric = getCalledMetric(bindings[i].getAgentMetric(), blameStack.getComponent(0));
					calledBindings.Add(new AgentMetricData(calledMetric, bindings[i].getFrequency(), value));
				}
				catch (BadlyFormedNameException e)
				{
					feedback.warn("No called metric for " + bindings[i].getBindingURL() + " blamed on " + blameStack.getComponent(0));
					feedback.verbose(e);
				}
			}
			return calledBindings.Count == 0 ? AgentMetricData.kZeroLengthESETimeslicedBindingArray : calledBindings.ToArray();
		}

		private AgentMetric getCalledMetric(AgentMetric metric, string blamedComponent)
		{
			Dictionary<string, AgentMetric> byComponent;
			if (!fCalledMetrics.TryGetValue(metric, out byComponent))
			{
				byComponent = new Dictionary<string, AgentMetric>();
				fCalledMetrics[metric] = byComponent;
			}
			AgentMetric calledMetric;
			if (!byComponent.TryGetValue(blamedComponent, out calledMetric))
			{
				calledMetric = AgentMetric.getAgentMetric(MetricNameUtils.composeCalledMetricName(blamedComponent, metric), metric.getAttributeType());
				byComponent[blamedComponent] = calledMetric;
			}
			return calledMetric;
		}
	}
}
