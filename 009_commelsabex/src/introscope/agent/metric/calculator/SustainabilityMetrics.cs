/*
 * Publishes statistics about calculator runs as agent metrics through the agent's data accumulator
 * factory. Totals go to four accumulators fetched once in the constructor, while per-set metrics
 * build their names from the set name and fetch accumulators on every call. Counts are set as
 * current values, and times are recorded as data points in average accumulators.
 */
using com.melsabex.introscope.agent.stat;
using System;

namespace com.melsabex.introscope.agent.metric.calculator
{
    public class SustainabilityMetrics
    {
        public static readonly String prefix = "Agent Stats|Sustainability|Calculator Service";
        public static readonly String calculatorSetsMetricName = prefix + ":Calculator Set Count";
        public static readonly String calculatorsMetricName = prefix + ":Total Calculator Count";
        public static readonly String resultsMetricName = prefix + ":Total Result Metrics";
        public static readonly String totalTimeMetricName = prefix + ":Total Time (ms)";
        /// <summary>
        /// Metric names join a path and a metric with a colon; a calculator set named Cpu yields
        /// "Agent Stats|Sustainability|Calculator Service|Calculator Sets|Cpu:Time (ms)".
        /// </summary>
        public static readonly String calculatorsPrefix = prefix + "|Calculator Sets|";
        public static readonly String calculatorsSuffix = ":Calculator Count";
        public static readonly String resultsSuffix = ":Result Metrics";
        public static readonly String timeSuffix = ":Time (ms)";

        private Boolean enabled;
        private IAgent agent;

        private IIntegerFluctuatingCounterDataAccumulator calculatorSetsAccumulator;
        private IIntegerFluctuatingCounterDataAccumulator calculatorsAccumulator;
        private IIntegerFluctuatingCounterDataAccumulator resultsAccumulator;
        private IIntegerAverageDataAccumulator totalTimeAccumulator;

        public SustainabilityMetrics(IAgent agent)
        {
            this.agent = agent;
            calculatorSetsAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(calculatorSetsMetricName);
            calculatorsAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(calculatorsMetricName);
            resultsAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(resultsMetricName);
            totalTimeAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerAverageDataAccumulator(totalTimeMetricName);
        }

        /// <summary>
        /// Each call replaces the three count values, while totalTime is recorded as a data point
        /// rather than set.
        /// </summary>
        public void reportTotalMetrics(int totalTime, int sets, int calcs, int res)
        {
            calculatorSetsAccumulator.IIntegerCounterDataAccumulator_setValue(sets);
            calculatorsAccumulator.IIntegerCounterDataAccumulator_setValue(calcs);
            resultsAccumulator.IIntegerCounterDataAccumulator_setValue(res);
            totalTimeAccumulator.IIntegerAggregatingDataAccumulator_recordDataPoint(totalTime);
        }

        /// <summary>
        /// Nothing is cached per set: the factory is asked for all three accumulators by their
        /// built names on every call.
        /// </summary>
        public void reportCalculatorSetMetrics(String name, int time, int calculators, int results)
        {
            IIntegerFluctuatingCounterDataAccumulator calcAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(calculatorsPrefix + name + calculatorsSuffix);
            calcAccumulator.IIntegerCounterDataAccumulator_setValue(calculators);

            IIntegerFluctuatingCounterDataAccumulator resAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(calculatorsPrefix + name + resultsSuffix);
            resAccumulator.IIntegerCounterDataAccumulator_setValue(results);

            IIntegerAverageDataAccumulator timeAccumulator = agent.IAgent_getDataAccumulatorFactory().safeGetIntegerAverageDataAccumulator(calculatorsPrefix + name + timeSuffix);
            timeAccumulator.IIntegerAggregatingDataAccumulator_recordDataPoint(time);
        }
    }
}
