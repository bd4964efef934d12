using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.stat.blame;
using com.melsabex.util.feedback;
using com.melsabex.util.properties;

namespace com.melsabex.introscope.agent.trace
{
    /// <summary>
    /// Records per-invocation CPU time into a long average metric. The CPU usage reporter is shared
    /// by all instances through static fields, so one failed lookup turns CPU timing off for every
    /// instance until debug_resetCPUUsageReporter runs.
    /// </summary>
    public sealed class MethodCPUTimer : ASingleMetricTracerFactory
    {
        // set true to never try to lookup reporter again because it could not be found or reporter has thrown
        private static bool fHopeless = false;
        /// <summary>
        /// Null either before the first lookup or after fHopeless has been set; callers must treat
        /// null as "no CPU timing".
        /// </summary>
        private static ICpuUsageReporter fReporter = null;

        /// <summary>
        /// Fetches and returns the CPU usage reporter, looking it up via <code>lookupCPUUsageReporter</code> on first use.
        /// Once the lookup has failed, or the reporter has thrown any exception,
        /// no reporter is returned any more.
        /// </summary>
        private static ICpuUsageReporter getCPUUsageReporter(IAgent agent)
        {
            // Unsynchronized fast path; the lock in lookupCPUUsageReporter re-checks both fields,
            // so racing callers do at most one lookup.
            if (!fHopeless && fReporter == null)
            {
                lookupCPUUsageReporter(agent);
            }
            return fReporter;
        }

        /// <summary>
        /// Sets the static reporter to one acquired by the service administrator,
        /// and complains about errors when it fails.  We use a static variable to do this instead of
        /// a instance of tracer factory object because there large performance hit when creating instances of the cpu reporter  
        /// each time a agent config file is loaded
        /// </summary>
        private static void lookupCPUUsageReporter(IAgent agent)
        {
            lock (typeof(MethodCPUTimer))
            {
                // Re-checked under the lock because another thread may have finished or failed the
                // lookup while this one waited.
                if (!fHopeless && fReporter == null)
                {
                    try
                    {
                        fReporter = agent.IAgent_getServiceAdministrator().getCpuUsageReporter();
                        return;
                    }
                    catch (InformationNotAvailableException iae)
                    {
                        // fail safe
                        fHopeless = true;
                        fReporter = null;
                        agent.IAgent_getModuleFeedback().error(agent.IAgent_getStringLocalizer().IStringLocalizer_getLocalizedString("Agent_Tracer_CPU_Timer_Support_Not_Available_Message"));
                        return;
                    }
                    catch (System.Threading.ThreadInterruptedException ie)
                    {
                        // Interrupts and aborts are rethrown so they are not mistaken for a
                        // missing reporter, which would set fHopeless permanently.
                        throw ie;
                    }
                    catch (System.Threading.ThreadAbortException te)
                    {
                        throw te;
                    }
                    catch (System.Exception x)
                    {
                        // Any other failure also disables CPU timing for good, so the error is
                        // logged once rather than on every trace.
                        fHopeless = true;
                        fReporter = null;
                        agent.IAgent_getModuleFeedback().error(agent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Tracer_CPU_Timer_Support_Error_Message", x.ToString()));
                        agent.IAgent_getModuleFeedback().verbose(x);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// If we get an iae, clear out the reporter because it is now "stale"
        /// </summary>
        private static void clearCPUUsageReporter()
        {
            lock (typeof(MethodCPUTimer))
            {
                // Setting fHopeless stops getCPUUsageReporter from ever looking the reporter up
                // again after it has thrown once.
                fHopeless = true;
                fReporter = null;
            }
        }

        /// <summary>
        /// Resets the system to the state it was right after class load
        /// </summary>
        internal static void debug_resetCPUUsageReporter()
        {
            lock (typeof(MethodCPUTimer))
            {
                fHopeless = false;
                fReporter = null;
            }
        }

        public MethodCPUTimer(IAgent agent, AttributeListing parameters, ProbeIdentification probe, object sampleTracedObject)
            : base(agent, parameters, probe, sampleTracedObject)
        {
            // let lookup happen early instead of synchronized at first call of start
            getCPUUsageReporter(agent);
        }

        public override void ITracer_startTrace(int tracerIndex, InvocationData data)
        {
            ICpuUsageReporter reporter = getCPUUsageReporter(getAgent());
            // A negative start time means no earlier tracer on this invocation has stored one, so
            // a start already recorded is kept.
            if ((reporter != null) && (data.getCPUStartTime() < 0))
            {
                data.setCPUStartTime(getCPUUsage(reporter));
            }
            addToBlameStackIfEnabled(data);
        }

        protected internal override IDataAccumulator createDataAccumulator(string formattedMetricName)
        {
            IDataAccumulator accumulator = getDataAccumulatorFactory().safeGetLongAverageDataAccumulator(formattedMetricName);
            return accumulator;
        }

        public override void ITracer_finishTrace(int tracerIndex, InvocationData data)
        {
            BlameStackSnapshot blameStackSnapshot = removeFromBlameStackIfEnabledAndReturnSnapshot(data);
            ICpuUsageReporter reporter = getCPUUsageReporter(getAgent());
            if (reporter != null)
            {
                long start = data.getCPUStartTime();
                // A negative start means no reporter was available at start time, so no data point
                // is recorded for this invocation.
                if (start >= 0)
                {
                    long finish = data.getCPUFinishTime();
                    // Reuses a finish time stored by another tracer so that all CPU metrics on one
                    // invocation see the same value.
                    if (finish < 0)
                    {
                        finish = getCPUUsage(reporter);
                        data.setCPUFinishTime(finish);
                    }
                    ILongAverageDataAccumulator accumulator = (ILongAverageDataAccumulator)
                        getDataAccumulator(data);
                    if (!accumulator.IDataAccumulator_isShutOff())
                    {
                        accumulator.ILongAggregatingDataAccumulator_recordDataPoint(elapsedTime(start, finish),
                            blameStackSnapshot);
                    }
                }
            }
        }

        private long elapsedTime(long start, long finish)
        {
            // Clamps to zero, for example when getCPUUsage returned 0 after a failure, so negative
            // durations are never recorded.
            if (finish <= start)
                return 0;
            return finish - start;
        }

        private long getCPUUsage(ICpuUsageReporter reporter)
        {
            try
            {
                return (reporter.ICpuUsageReporter_getCpuUsage());
            }
            catch (InformationNotAvailableException iae)
            {
                // After this the static reporter is null for all instances, and the 0 returned
                // here yields an elapsed time of 0.
                clearCPUUsageReporter();
                getAgent().IAgent_getModuleFeedback().debug(
                        "Misconfigured platform monitor threw an exception when attempting to access per thread CPU usage");
                getAgent().IAgent_getModuleFeedback().debug(iae);
            }
            catch (System.Threading.ThreadInterruptedException ie)
            {
                throw ie;
            }
            catch (System.Threading.ThreadAbortException te)
            {
                throw te;
            }
            catch (System.Exception x)
            {
                // Any other failure of the reporter turns CPU timing off the same way, so it is
                // not raised again on every traced call.
                clearCPUUsageReporter();
                getAgent().IAgent_getModuleFeedback().debug(
                        "Platform monitor threw an exception when attempting to access per thread CPU usage");
                getAgent().IAgent_getModuleFeedback().debug(x);
            }
            return 0;
        }
    }
}
