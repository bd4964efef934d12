/*
 * Picks the all-parameter kind of aggregate tracer mutation for a method. It reuses the tracer
 * list, blame flags and loading class kept by the base aggregate tracer.
 */
using com.melsabex.util;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.classfile;
using com.melsabex.diagnos.cmp.mutate;
using com.melsabex.diagnos.cmp.log;
using com.melsabex.wilyassert;
using com.melsabex.diagnos.cmp.directives;

namespace com.melsabex.diagnos.cmp.tracer {
    public class DGAggregateAllParameterMethodTracer : DGAggregateMethodTracer {
        public DGAggregateAllParameterMethodTracer() {
        }

        /// <summary>
        /// Create a new mutation based on this tracer.
        /// </summary>
        public override IMutation newMutation(IMethodMutator mutator, IModeledMethod method) {
            // Instance constructors get their own mutation kind, and every other method takes the
            // general path below. Both receive the loading class stored by the most recent
            // addTracer call.
            if (method.isInstanceConstructor()) {
                return mutator.newAggregateAllParameterConstructorMethodTracerMutation(method, this, getTracerLoadingClass());
            }
            return mutator.newAggregateAllParameterMethodTracerMutation(method, this, getTracerLoadingClass());
        }
    }
}
