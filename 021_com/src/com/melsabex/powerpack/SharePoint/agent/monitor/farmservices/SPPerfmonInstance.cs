/*
 * Groups the SPPerfmonCounter wrappers that belong to one performance counter instance and passes
 * Update, Remove and Clear on to each of them. The static factory takes counters already opened
 * for the instance. It keeps those whose names appear on the perfmon object's relevant list and
 * closes the rest.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using com.melsabex.util.feedback;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.farmservices
{
    sealed class SPPerfmonInstance
    {
        public SPPerfmonInstance(String instanceName)
        {
            this.instanceName = instanceName;
            counters = new List<SPPerfmonCounter>();
        }

        public string GetInstanceName()
        {
            return instanceName;
        }

        public void AddPerfmonCounter(SPPerfmonCounter counter)
        {
            counters.Add(counter);
        }

        /// <summary>
        /// Returns the stored list itself, not a copy, for any serviceName, so changes a caller
        /// makes show up in this instance.
        /// </summary>
        public List<SPPerfmonCounter> GetCounters(string serviceName)
        {
            return counters;
        }

        /// <summary>
        /// Clears each counter, which drops its accumulator and closes its PerformanceCounter, then
        /// empties the list so later Update calls do nothing.
        /// </summary>
        public bool Clear()
        {
            foreach (SPPerfmonCounter counter in counters)
            {
                counter.Clear();
            }

            counters.Clear();

            return true;

        }


        /// <summary>
        /// Drops only the accumulators and keeps the counters, so a later Update re-creates the
        /// accumulators and resumes reporting.
        /// </summary>
        public bool Remove()
        {
            foreach (SPPerfmonCounter counter in counters)
            {
                counter.Remove();
            }

            return true;
        }


        /// <summary>
        /// Per-counter results are ignored; each counter logs and throttles its own failures.
        /// </summary>
        public void Update()
        {
            foreach (SPPerfmonCounter counter in counters)
            {
                counter.Update();
            }

        }

        public static SPPerfmonInstance CreateSPPerfmonInstance(String instanceName, PerformanceCounter[] counters, com.melsabex.powerpack.SharePoint.agent.monitor.perfmon.SPPerfmonObject perfmonObject)
        {
            
            SPPerfmonInstance instance = new SPPerfmonInstance(instanceName);
            string perfmonObjectName = perfmonObject.GetPerfmonObjectName();
            string serviceName = perfmonObject.GetServiceName();
            List<string> relevantList = perfmonObject.GetRelevantList();

            foreach (PerformanceCounter counter in counters)
            {
                // The match is an exact, case-sensitive comparison of counter names. Kept counters
                // are wrapped without being reopened; filtered ones are closed here and not kept.
                if(relevantList.Contains(counter.CounterName))
                {
                    SPPerfmonCounter counterHolder = new SPPerfmonCounter(counter, serviceName);
                    instance.AddPerfmonCounter(counterHolder);


                }
                else
                {
                    if(IntroscopeLog.Logger.isDebugEnabled())
                        IntroscopeLog.Logger.debug(module, "Filtered out Perfmon Object: " + perfmonObjectName + " - Counter: " + counter.CounterName);
                    counter.Close();
                }

            }

            return instance;
        }

        static private Module module = new Module("SPPerfmonInstance");
        private List<SPPerfmonCounter> counters = null;
       
        private string instanceName = null;
        
    }
}
