/*
 * Helper routines for SQL tracing: registering and updating an average-time metric that shares
 * BlamePointTracer's average repository, and pulling one property value out of an ADO.NET
 * connection string.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.introscope.agent.trace.hc2;
using com.melsabex.introscope.spec.metric;

namespace com.melsabex.introscope.agent.sqlagent.hc2
{
    class SQLTracerUtil
    {
        /// <summary>
        /// This shares the average Metric gatherer with the BlamePoint tracer
        /// (for number of stripes and the easy upgrade to ventiles, but this can be toggled)
        /// Note that this cannot be shared with the average executable element creator.
        /// </summary>
        public static IRepository createTimerRespository(string componentName, DataAccumulatorFactory dataAccumulatorFactory)
        {
            AgentMetric[] metric = createTimerMetric(componentName, dataAccumulatorFactory);
            AAgentMetricArray metricArray = new AAgentMetricArray(metric);

            IRepository timerRepository = BlamePointTracer.getAverageMetricRepository();
            IRepository returnRepository = null;
            try
            {
                // When the metric is already registered, the exception is swallowed and
                // returnRepository stays null, so the shared average repository is returned
                // instead.
                returnRepository = MelsabexTransactionStructure.putIntoGlobalGathererIfAbsent(metricArray, timerRepository);
            }
            catch (AssertionFailureException)
            {
                // already in the repository.
            }

            if (null != returnRepository)
            {
                timerRepository = returnRepository;
            }

            return timerRepository;
        }

        public static AgentMetric[] createTimerMetric(string formattedMetricName, DataAccumulatorFactory dataAccumulatorFactory)
        {
            // An integer duration metric, created through the factory with the placeholder average
            // name.
            int metricType = MetricTypes.kIntegerDuration;
            AgentMetric metric = dataAccumulatorFactory.safeGetMetricOfType(formattedMetricName, metricType, KMetricNameConstants.kPlaceHolderIntegerAverageName);
            return new AgentMetric[] { metric };
        }

        public static void updateTimerRepository(IRepository timerRepository, long startTime, long endTime)
        {
            // Example: start 1200 and end 1500 record a duration of 300, in the same units as the
            // inputs.
            long duration = endTime - startTime;
            timerRepository.update(BlamePointTracer.getUpdater(), duration, startTime, endTime);
        }

        public static string getConnectionStringProperty(string connectionString, string key)
        {
            string value = null;

            // Case-insensitive substring search; the value starts one character past the key,
            // where the '=' is assumed to be. Example: key "Data Source" in "Data
            // Source=srv\inst;Initial Catalog=x" yields "srv\inst". Without a following ';' the
            // value runs to the end. An absent key yields null, which lets ExecuteCommandTracer
            // try Server, Data Source and Address in turn.
            int keyIndex = connectionString.IndexOf(key, System.StringComparison.OrdinalIgnoreCase);
            if (keyIndex >= 0)
            {
                int valueIndex = keyIndex + key.Length + 1; // +1 is for the '='
                int valueTerminatorIndex = connectionString.IndexOf(";", keyIndex);
                if (valueTerminatorIndex >= 0)
                {
                    value = connectionString.Substring(valueIndex, valueTerminatorIndex - valueIndex);
                }
                else
                {
                    value = connectionString.Substring(valueIndex);
                }
            }

            return value;
        }
    }
}
