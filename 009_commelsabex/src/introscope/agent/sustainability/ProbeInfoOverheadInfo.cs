/*
 * Holds per-probe overhead state for one instrumented method: its probe information, the
 * sustainability service that built it, and two atomic counters for global time and time spent in
 * tracers, both starting at zero. When the service reports sustainability metrics as enabled, the
 * constructor also obtains three accumulators for global time, tracer time and percentage, named
 * under a path built from the probe's class and method name. When metrics are disabled those three
 * stay null, so any code that uses them must allow for null. A trace object can be attached later
 * and read back.
 */
using System;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.agent.trace;
using com.melsabex.util.adt;

namespace com.melsabex.introscope.agent.sustainability
{
    /** Collects data related to a single method (with probes) */
    public class ProbeInfoOverheadInfo
    {
        public ProbeInfoOverheadInfo(ISustainabilityService service,  ProbeInformation info)
        {
            this.service = service;
            this.info = info;
            IAtomicNumberFactory factory = service.getFactory();
            // Both counters come from the service's factory with an initial value of 0, whether or
            // not metrics are enabled.
            this.fGlobalTimeInMethod = factory.getInstance(0);
            this.fTraceTimeInMethod = factory.getInstance(0);

            if (service.isSustainabilityMetricsEnabled())
            {
                // The three metric names differ only in their suffix, e.g. "Agent
                // Stats|Sustainability|Tracer Overhead|<class>|<method>:Global Time".
                String path = "Agent Stats|Sustainability|Tracer Overhead|" + info.getProbeIdentification().getProbeClassName()
                                + "|" + info.getProbeIdentification().getProbeMethodName() + ":Global Time";
                fGlobal = service.getAgent().IAgent_getDataAccumulatorFactory().
                        safeGetLongIntervalCounterDataAccumulator(path);
                
                path = "Agent Stats|Sustainability|Tracer Overhead|" + info.getProbeIdentification().getProbeClassName()
                                + "|" + info.getProbeIdentification().getProbeMethodName() + ":Tracers time";
                fTracers = service.getAgent().IAgent_getDataAccumulatorFactory().
                        safeGetLongIntervalCounterDataAccumulator(path);
                
                
                path = "Agent Stats|Sustainability|Tracer Overhead|" + info.getProbeIdentification().getProbeClassName()
                                + "|" + info.getProbeIdentification().getProbeMethodName() + ":Percentage";
                // The field that receives this is typed IIntegerAverageDataAccumulator, although
                // the factory call asks for a percentage accumulator.
                fPercentage = service.getAgent().IAgent_getDataAccumulatorFactory().
                        safeGetIntegerPercentageDataAccumulator(path);
                
            }
            else
            {
                // With metrics disabled no accumulators are registered.
                fGlobal = null;
                fTracers = null;
                fPercentage = null;
            }
        }
        internal ProbeInformation info;
        internal ILongIntervalCounterDataAccumulator fGlobal;
        internal ILongIntervalCounterDataAccumulator fTracers;
        internal IIntegerAverageDataAccumulator fPercentage;
        internal ISustainabilityService service;
        internal IAtomicNumber fGlobalTimeInMethod;
        internal IAtomicNumber fTraceTimeInMethod;
        
        /// <summary>
        /// Stays null until setTrace is called.
        /// </summary>
        private ISustainabilityServiceTrace trace = null;

        public virtual void setTrace(ISustainabilityServiceTrace trace)
        {
            this.trace = trace;
        }

        public virtual ISustainabilityServiceTrace getTrace()
        {
            return this.trace;
        }

        public virtual ProbeInformation getProbeInfo()
        {
            return info;
        }
    }
}
