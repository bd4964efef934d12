using System;
using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.agent.connection
{
    /// <summary>
    /// Pushes metric data to the collecting server; both overloads block until every metric has
    /// been written.
    /// </summary>
    public interface IMetricDumper
	{
		/// <summary> Dump all metrics.
		/// <p/>
		/// This is a blocking method. It will return when all metrics are sent.
		/// <p/>
		/// </summary>
		void DumpMetrics(System.IO.Stream stream, AgentMetricData[] metrics);

		/// <summary> Dump metrics to the default client's stream.
		/// <p/>
		/// This is a blocking method. It will return when all metrics are sent.
		/// <p/>
		/// </summary>
		/// <param name="metrics"> Array of all metrics- additions, deletions, and non-numeric data
		/// The agent should dump all metrics including non-numeric data even if the speedrun flag is set.
		/// (Speedrun only consolidates numeric data, so we should dump what we can as cheaply as we can.)
		/// </param>
		void DumpMetrics(AgentMetricData[] metrics);

		/// <summary> Check if resource for metric dumper is expired.</summary>
		/// <returns> true if resource for metric dumper is expired.</returns>
		bool IsExpired();
	}
}
