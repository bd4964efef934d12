/*
 * Counts invocations of a traced method at three levels at once: a category total, a total for the
 * probe's class, and a total for the probe's method. Each level is a separate fluctuating integer
 * counter. An InvocationMetricHolder builds the three metric names from the formatted
 * parameterized name and looks up their accumulators. The factory caches one holder when
 * canUseCaching allows it and otherwise builds a new holder for every call. All counting happens
 * in the start hook, and the finish hook does nothing.
 */
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.introscope.spec.server;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.properties;
using com.melsabex.util.text;
using com.melsabex.util.thread;

namespace com.melsabex.introscope.agent.trace
{
    public class MethodInvocationCounter : ASingleInstanceTracerFactory
    {
        /// <summary>
        /// Cached holder, filled lazily on the first call when caching is allowed and reused for
        /// every later call.
        /// </summary>
        private InvocationMetricHolder fHolder;

        public MethodInvocationCounter(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {

        }

        /// <summary>
        /// Reentrancy is tracked at the method-name level, not the instance level.
        /// </summary>
        public override ReentrancyLevel ITracerFactory_getReentrancyLevel()
        {
            return ReentrancyLevel.kMethodName;
        }

        /// <summary>
        /// Always reports active, so invocation counting is never shut off through this query.
        /// </summary>
        public override bool ITracerFactory_isShutoff()
        {
            return false;
        }

        /// <summary>
        /// One start adds one to all three counters with the same blame snapshot. For example,
        /// three calls leave the category, class and method totals each at 3.
        /// </summary>
        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            InvocationMetricHolder holder = getInvocationMetricHolder(data);
            BlameStackSnapshot blameStackSnapshot = getBlameStackSnapshot(data, holder);
            holder.getCategoryCount().IIntegerFluctuatingCounterDataAccumulator_increment(blameStackSnapshot);
            holder.getInstanceCount().IIntegerFluctuatingCounterDataAccumulator_increment(blameStackSnapshot);
            holder.getMethodCount().IIntegerFluctuatingCounterDataAccumulator_increment(blameStackSnapshot);
        }

        /// <summary>
        /// Overridable hook: this base version attaches the shared empty snapshot, so the counts
        /// carry no blame context unless a subclass returns one.
        /// </summary>
        protected internal virtual BlameStackSnapshot getBlameStackSnapshot(InvocationData data, InvocationMetricHolder holder)
        {
            return BlameStackSnapshot.kEmptyBlameStackSnapshot;
        }

        /// <summary>
        /// Intentionally empty: each call has already been counted at start, so calls that throw
        /// are counted too.
        /// </summary>
        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
        }

        protected internal InvocationMetricHolder getInvocationMetricHolder(InvocationData data)
        {
            // When caching is allowed, the names formatted from the first call's data are reused
            // for every later call.
            if (canUseCaching())
            {
                if (fHolder == null)
                {
                    fHolder = new InvocationMetricHolder(this, data);
                }
                return fHolder;
            }
            else
            {
                // Without caching, the metric names are formatted again from each call's own data,
                // and the three accumulators are looked up again each time.
                return new InvocationMetricHolder(this, data);
            }
        }

        /// <summary>
        /// Holds the three counters for one parameterized name, plus the component path that ends
        /// in the method name.
        /// </summary>
        protected internal sealed class InvocationMetricHolder
        {
            private void InitBlock(MethodInvocationCounter enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
            }
            public MethodInvocationCounter Enclosing_Instance
            {
                get
                {
                    return enclosingInstance;
                }

            }
            private MethodInvocationCounter enclosingInstance;

            private string fComponent;
            private IIntegerFluctuatingCounterDataAccumulator fCategoryCount;
            private IIntegerFluctuatingCounterDataAccumulator fInstanceCount;
            private IIntegerFluctuatingCounterDataAccumulator fMethodCount;
            /// <summary>
            /// Each of the three paths extends the previous one: category, then the category plus
            /// the probe class name, then that plus the probe method name. Each path ends with the
            /// metric separator and "Total Method Invocations".
            /// </summary>
            public InvocationMetricHolder(MethodInvocationCounter enclosingInstance, InvocationData data)
            {
                InitBlock(enclosingInstance);

                string parameterizedName = Enclosing_Instance.formatParameterizedName(data);

                string categoryPath = parameterizedName + KESESpecifierConstants.kMetricSeparatorString + "Total Method Invocations";
                fCategoryCount = Enclosing_Instance.getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(categoryPath);

                string classPath = parameterizedName + KESESpecifierConstants.kResourceSeparatorString + Enclosing_Instance.getProbeIdentification().getProbeClassName();
                string classMetric = classPath + KESESpecifierConstants.kMetricSeparatorString + "Total Method Invocations";
                fInstanceCount = Enclosing_Instance.getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(classMetric);

                // Kept as the component path, which getComponent returns; it is the class path
                // followed by the resource separator and the probe method name.
                fComponent = classPath + KESESpecifierConstants.kResourceSeparatorString + Enclosing_Instance.getProbeIdentification().getProbeMethodName();
                string methodMetric = fComponent + KESESpecifierConstants.kMetricSeparatorString + "Total Method Invocations";
                fMethodCount = Enclosing_Instance.getDataAccumulatorFactory().safeGetIntegerFluctuatingCounterDataAccumulator(methodMetric);
            }

            public string getComponent()
            {
                return fComponent;
            }

            public IIntegerFluctuatingCounterDataAccumulator getCategoryCount()
            {
                return fCategoryCount;
            }

            public IIntegerFluctuatingCounterDataAccumulator getInstanceCount()
            {
                return fInstanceCount;
            }

            public IIntegerFluctuatingCounterDataAccumulator getMethodCount()
            {
                return fMethodCount;
            }
        }
    }
}
