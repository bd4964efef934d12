/*
 * Keeps a process-wide map from aggregator names to aggregator instances. addAggregator writes to
 * it under a lock on the type, while getAggregator reads it without taking that lock.
 */
namespace com.melsabex.diagnos.cmp.tracer {
    using System;
    using com.melsabex.dotnetglue.java.util;

    public class MethodTracerAggregatorPluginFactory {
        public static void addAggregator(String aggregatorName, DGAggregateMethodTracer aggregator) {
            lock (typeof(MethodTracerAggregatorPluginFactory)) {
                aggregators.put(aggregatorName, aggregator);
                return;
            }
        }

        public static DGAggregateMethodTracer getAggregator(String aggregatorName) {
            return (DGAggregateMethodTracer)aggregators.getValue(aggregatorName);
        }

        internal static readonly MapGlue aggregators = new HashMapGlue();
    }
}
