/*
 * Builds an integer-duration average metric repository for a named component, records start and
 * end timings into it, and reads one value out of a connection string. createTimerRespository
 * wraps the single metric from createTimerMetric and registers it with the global gatherer,
 * keeping any repository already registered there.
 */
using System;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
	internal class SQLTracerUtil
	{
		public static IRepository createTimerRespository(string componentName, DataAccumulatorFactory dataAccumulatorFactory)
		{
			AgentMetric[] mArr = createTimerMetric(componentName, dataAccumulatorFactory);
			AAgentMetricArray aAgentMetricArray = new AAgentMetricArray(mArr);
			// Create a TimerRepository.
			IRepository repos = BlamePointTracer.getAverageMetricRepository();
			// When the gatherer already holds a repository for this metric, that one replaces the
			// fresh one.
			IRepository actualRepos = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(aAgentMetricArray, repos);
			if (actualRepos != null)
				repos = actualRepos;
			return repos;
		}
		public static AgentMetric[] createTimerMetric(string formattedMetricName, DataAccumulatorFactory dataAccumulatorFactory)
		{
			int avgType = MetricTypes.kIntegerDuration;
			AgentMetric metric = dataAccumulatorFactory.safeGetMetricOfType(formattedMetricName, avgType, KMetricNameConstants.kPlaceHolderIntegerAverageName);
            return new AgentMetric[] { metric };
        }
		public static void updateTimerRepository(IRepository timerRepository, long startTime, long endTime)
		{
			long duration = endTime - startTime;
			timerRepository.update(BlamePointTracer.getUpdater(), duration, startTime, endTime);
		}
		public static string getConnectionStringProperty(string connectionString, string key)
		{
			string returnValue = null;
			// Matches the key as a case-insensitive substring anywhere in the string; returns null
			// when it is absent.
			int keyIndex = connectionString.IndexOf(key, StringComparison.OrdinalIgnoreCase);
			if (keyIndex >= 0)
			{
				// The +1 skips the separator after the key: for "Server=db;" and key "Server", the
				// value starts at 7.
				int valueStartIndex = keyIndex + key.Length + 1;
				int valueEndIndex = connectionString.IndexOf(";", keyIndex);
				if (valueEndIndex >= 0)
				{
					// Continuing that example, ';' is at 9, so the length is 2 and the result is
					// "db"; without a ';' the rest of the string is taken.
					returnValue = connectionString.Substring(valueStartIndex, (valueEndIndex - valueStartIndex));
				}
				else
				{
					returnValue = connectionString.Substring(valueStartIndex);
				}
			}
			return returnValue;
		}
	}
}
