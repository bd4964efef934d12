/*
 * Measures the CPU usage of each traced invocation and feeds it into an integer average metric.
 * One CPU usage reporter, held in static fields, is shared by every instance. It is looked up
 * lazily under a lock on the type. A failed lookup, or any later failure while reading usage, sets
 * fHopeless; after that no lookup is retried and CPU measurement is skipped. At start the CPU
 * reading is stored on the InvocationData and this tracer registers as its parameter callback. At
 * end the finish reading is taken and the difference goes to the repository; the callback later
 * adds the same difference as a trace parameter.
 */
using com.melsabex.introscope.agent.trace;
using com.melsabex.introscope.agent.trace.cas;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.properties;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.metric;
using System.Threading;

namespace com.melsabex.introscope.agent.trace
{
    public class MethodCPUTimer : ASingleMetricTracerFactory,
        IInvocationDataParameterCallback
    {
        //Cached
        private static bool fHopeless = false;
        private static ICpuUsageReporter fReporter;      
                
        private static ICpuUsageReporter getCPUUsageReporter(IAgent agent)
        {
            // Unlocked fast path. The lock is taken only when a lookup may still be needed, and
            // lookupCPUUsageReporter repeats this check under the lock so that concurrent first
            // callers perform a single lookup.
            if (!fHopeless && fReporter == null)
            {
                lookupCPUUsageReporter(agent);
            }
            return fReporter;
        }

        private static void lookupCPUUsageReporter(IAgent agent)
        {
            lock (typeof(MethodCPUTimer))
            {
                if (!fHopeless && fReporter == null)
                {
                    try
                    {
                        fReporter = agent.IAgent_getServiceAdministrator().getCpuUsageReporter();
                    }
                    catch (InformationNotAvailableException)
                    {
                        // Unavailable information is treated as permanent for the process; only
                        // the localized message is logged, without exception details.
                        fHopeless = true;
                        fReporter = null;
                        agent.IAgent_getModuleFeedback().error(agent.IAgent_getStringLocalizer().IStringLocalizer_getLocalizedString(
                            "Agent_Tracer_CPU_Timer_Support_Not_Available_Message"));
                    }
                    catch (ThreadInterruptedException throwQuicklyThreadInterrupt)
                    {
                        // Interrupts and aborts are rethrown ahead of the general catch, so they
                        // are neither logged as a lookup failure nor mark the reporter hopeless.
                        throw throwQuicklyThreadInterrupt;
                    }
                    catch (ThreadAbortException throwQuicklyThreadAbort)
                    {
                        throw throwQuicklyThreadAbort;
                    }
                    catch (System.Exception problemDuringLookup)
                    {
                        // Any other lookup failure disables CPU timing for every instance. It logs
                        // a localized error containing the exception text, plus the exception
                        // itself at verbose level.
                        fHopeless = true;
                        fReporter = null;
                        agent.IAgent_getModuleFeedback().error(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString(
                            "Agent_Tracer_CPU_Timer_Support_Error_Message", problemDuringLookup.ToString()));
                        agent.IAgent_getModuleFeedback().verbose(problemDuringLookup);
                    }
                }
            }
        }

        /// <summary>
        /// Called when reading usage fails. Setting fHopeless, not just clearing fReporter, stops
        /// the next trace from running the lookup again.
        /// </summary>
        private static void clearCPUUsageReporter()
        {
            lock (typeof(MethodCPUTimer))
            {
                fHopeless = true;
                fReporter = null;
            }
        }

        /// <summary>
        /// Restores the initial state so that the next getCPUUsageReporter call performs a fresh
        /// lookup.
        /// </summary>
        internal static void debug_resetCPUUsageReporter()
        {
            lock (typeof(MethodCPUTimer))
            {
                fHopeless = false;
                fReporter = null;
            }
        }        
        
        public MethodCPUTimer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject) :
                base(agent, parameters, probe, sampleTracedObject)
        {
            // Runs the shared lookup when the tracer is created, so an unsupported platform is
            // reported then rather than on the first trace; nothing is stored per instance.
            getCPUUsageReporter(agent);
        }

        //ITracer
        public override void ITracer_startTrace(int tracerIndex, InvocationData data) 
        {            
            ICpuUsageReporter reporter = getCPUUsageReporter(this.getAgent());
            // A negative start time means no CPU reading is stored yet for this invocation. Only
            // the first CPU timer on an invocation records the start and registers the callback.
            if (reporter != null && data.getCPUStartTime() < 0)
            {
                data.setCPUStartTime(this.getCPUUsage(reporter));
                data.setParameterCallback(this);                
            }
            base.ITracer_startTrace(tracerIndex, data);
        }

        //ASingleMetricTracer
        protected internal override IRepository getRepository(InvocationData data, ISharedMetricHolder metricHolder)
        {
            RepositoryFactory factory = new RepositoryFactory(getAgent().IAgent_getDataAccumulatorFactory(),
				fHighConcurrency);
			return factory.safeGetIntegerAverageDataAccumulator(
                getComponentName(data), metricHolder );
        }

        //ASingleMetricTracer
        protected internal override void doOnStartTrace(int tracerIndex, IStackElement data, ISingleMetricHolder mh) 
        {}

        //ASingleMetricTracer
        protected internal override void doOnEndTrace(int tracerIndex, IStackElement data, ISingleMetricHolder mh) 
        {
            // If the reporter has been cleared since the start reading, nothing is recorded for
            // this invocation.
            ICpuUsageReporter reporter = getCPUUsageReporter(getAgent());
            if (reporter != null)
            {
                long start = ((InvocationData)data).getCPUStartTime();
                if (start >= 0)
                {
                    long stop = ((InvocationData)data).getCPUFinishTime();
                    // A finish time already set on the invocation is reused, so tracers sharing
                    // the invocation use one stop reading.
                    if (stop < 0)
                    {
                        stop = getCPUUsage(reporter);
                        ((InvocationData)data).setCPUFinishTime(stop);
                    }

                    int key = data.GetHashCode();
                    long elapsed = elapsedTime(start, stop);

                    IRepository rep = mh.getRepository();
                    // Elapsed and start are both divided by 10000 before recording. For example,
                    // start 50000 and stop 80000 record value 3 at timestamp 5, keyed by the
                    // invocation's hash code.
                    rep.update(kUpdater, (elapsed / 10000), (start / 10000), key);
                }
            }
        }
        
        private static readonly IUpdater kUpdater = UpdaterFactory.getCombiningUpdater();

        private static string PARAMETER_CPU_TIME = "CPU Time (nanoseconds):";
        
        //IInvocationDataParameterCallback
        public virtual void IInvocationDataParameterCallback_addParameters(InvocationData data, MapGlue parameters)
        {
            long start = data.getCPUStartTime();
            long stop = data.getCPUFinishTime();
            if (start >= 0 && stop >= 0)
            {
                // The difference is multiplied by 100 for the parameter: start 50000 and stop
                // 80000 give the text 3000000. Nothing is added if either reading is still
                // negative.
                long totalTime = elapsedTime(start, stop) * 100;
                parameters.put(PARAMETER_CPU_TIME, totalTime.ToString());                
            }
        }

        private long elapsedTime(long start, long finish)
        {
            // Clamps to zero when the reading did not advance or went backwards. One case is the
            // stop of 0 that getCPUUsage returns after a failure.
            if (finish <= start)
            {
                return 0;
            }
            return finish - start;
        }

        private long getCPUUsage(ICpuUsageReporter reporter)
        {
            try
            {
                return reporter.ICpuUsageReporter_getCpuUsage();
            }
            catch (InformationNotAvailableException e)
            {
                // A failure clears the shared reporter for all instances and falls through to
                // return 0. The current trace then records zero elapsed through elapsedTime's
                // clamp.
                clearCPUUsageReporter();
                getAgent().IAgent_getModuleFeedback().debug("Misconfigured platform monitor threw an exception when attempting to access per thread CPU usage");
                getAgent().IAgent_getModuleFeedback().debug(e);
            }
            catch (ThreadInterruptedException throwQuicklyThreadInterrupt)
            {
                throw throwQuicklyThreadInterrupt;
            }
            catch (ThreadAbortException throwQuicklyThreadAbort)
            {
                throw throwQuicklyThreadAbort;
            }
            catch (System.Exception e)
            {
                clearCPUUsageReporter();
                getAgent().IAgent_getModuleFeedback().debug("Platform monitor threw an exception when attempting to access per thread CPU usage");
                getAgent().IAgent_getModuleFeedback().debug(e);
            }
            return 0;
        }            
    }
    
}
