/*
 * Chooses and fills an aggregate tracer for a set of method tracers. aggregate tries three
 * aggregators in order: a named custom one taken from the first tracer whose parameters name one,
 * then an all-parameter aggregator if any tracer needs parameter access, then a default
 * aggregator. Whichever is chosen receives every tracer in the collection. Named aggregators are
 * looked up in the plugin factory's shared registry, so they have to be registered there before
 * aggregation runs.
 */
namespace com.melsabex.diagnos.cmp.tracer {
    using System;
    using com.melsabex.dotnetglue.java.util;

    /// <summary>
    /// Central class for all stuff that determines necessary aggregation strategies
    /// </summary>
    public class MethodTracerAggregator {
        public static DGAggregateMethodTracer aggregateForIntelligentInstrumentation(MethodTracer intelligentTracer) {
            // The registry is consulted before the null check, so the lookup happens even when
            // null is returned.
            DGAggregateMethodTracer aggregator = MethodTracerAggregatorPluginFactory.getAggregator("intelligentAggregator");
            if (intelligentTracer != null) {
                aggregator.addTracer(intelligentTracer);
                return aggregator;
            } else {
                return null;
            }
        }

        public static DGAggregateMethodTracer aggregate(CollectionGlue tracers) {
            // An empty collection yields null rather than an empty aggregator, so callers must
            // handle null.
            if (tracers.size() == 0) {
                return null;
            }
            // A custom aggregator wins over parameter needs: if one tracer carries
            // customAggregator=foo, all tracers, including those needing parameter access, go to
            // the aggregator registered as foo.
            String customAggregator = containsCustomAggregator(tracers);
            if (customAggregator != null) {
                DGAggregateMethodTracer aggregator = MethodTracerAggregatorPluginFactory.getAggregator(customAggregator);
                IteratorGlue iterator = tracers.iterator();
                while (iterator.hasNext()) {
                    aggregator.addTracer((MethodTracer)iterator.next());
                }
                return aggregator;
            }
            if (needsParameters(tracers)) {
                DGAggregateAllParameterMethodTracer aggregator = new DGAggregateAllParameterMethodTracer();
                IteratorGlue iterator = tracers.iterator();
                while (iterator.hasNext()) {
                    aggregator.addTracer((MethodTracer)iterator.next());
                }
                return aggregator;
            }
            DGAggregateMethodTracer defaultAggregator = new DGAggregateMethodTracer();
            IteratorGlue iterator1 = tracers.iterator();
            while (iterator1.hasNext()) {
                defaultAggregator.addTracer((MethodTracer)iterator1.next());
            }
            return defaultAggregator;
        }

        private static String containsCustomAggregator(CollectionGlue tracers) {
            IteratorGlue iterator = tracers.iterator();
            String aggregatorName = null;
            while (iterator.hasNext()) {
                MethodTracer tracer = (MethodTracer)iterator.next();
                // The first non-null name ends the search, so when tracers name different
                // aggregators only the earliest in iteration order is used.
                if ((aggregatorName = tracer.hasCustomAggregator()) != null) {
                    return aggregatorName;
                }
            }
            return aggregatorName;
        }

        private static bool needsParameters(CollectionGlue tracers) {
            IteratorGlue iterator = tracers.iterator();
            while (iterator.hasNext()) {
                MethodTracer tracer = (MethodTracer)iterator.next();
                if (tracer.needsParameterAccess()) {
                    return true;
                }
            }
            return false;
        }
    }
}
