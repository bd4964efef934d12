/*
 * Polls Windows performance counters on one remote server and sends each relevant counter value as
 * a numeric metric. The static constructor builds the perfmon object list, drawn from all
 * configured services, and the map from service type to metric path segment; every reader shares
 * both. Start runs the polling loop on the calling thread until Stop sets the flag, calling Poll
 * once per configured interval and waiting a minute after an error. Poll reads single-instance
 * categories counter by counter and multi-instance categories per instance, keeping only counters
 * in each object's relevant list. NextValue keeps one counter per metric path so that rate
 * counters can compare successive samples.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Diagnostics;

using com.melsabex.util.feedback;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;
using com.melsabex.powerpack.SharePoint.agent.monitor.discovery;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.perfmon
{
    sealed class PerfmonReader
    {
        private static Module module = new Module("PerfmonReader");
        /// <summary>
        /// Maps a service type to the path segment placed between the server name and the perfmon
        /// object name.
        /// </summary>
        private static Dictionary<String, String> serviceType_serviceMetric_Map = null;

        private static SPProperties spProps = SPProperties.GetInstance();
        private static FarmDetails fd = FarmDetails.GetInstance ();

        /// <summary>
        /// Shared by all readers; each Poll walks the whole list for its own server.
        /// </summary>
        static List<SPPerfmonObject> perfmonObjectList = null;


        private String serverName = null;
        private Object lok = new Object();
        /// <summary>
        /// Checked only at the top of the loop, so Stop takes effect after the current poll and
        /// sleep finish.
        /// </summary>
        private Boolean stopFlag = false;

        private Boolean alreadyStarted =  false;

        /// <summary>
        /// The counter first read for each metric, kept across polls: NextValue computes a rate or
        /// an average from the sample the same counter took on the previous poll.
        /// </summary>
        private Dictionary<String, PerformanceCounter> sampledCounters = new Dictionary<String, PerformanceCounter>();

        static PerfmonReader()
        {
            PrepareMap();
            PreparePerfmonObjectList();
        }


        public PerfmonReader(String serverName)
        {
            this.serverName  = serverName;
        }



        /// <summary>
        /// Only sets the flag; the polling thread notices it on its next loop check. Always returns
        /// true.
        /// </summary>
        public Boolean Stop()
        {
            IntroscopeLog.Logger.debug(module, "Setting stop flag to true for performance counter reader for server: " + serverName);
            this.stopFlag = true;
            return true;
        }

        /// <summary>
        /// Start polling for Perfmon for the given server and services
        /// </summary>
        public void Start(Object obj )
        {
            if ( !alreadyStarted)
            {
                lock (lok)
                {
                    if (!alreadyStarted)
                    {
                        // The polling loop runs inside the lock, so this call returns only after
                        // Stop ends the loop. A second Start on the same instance waits on the
                        // lock until then, and then finds alreadyStarted set.
                        StartPerfmonPolling();
                        alreadyStarted = true;
                    }
                }
            }
        }



        private void StartPerfmonPolling()
        {
            while (!stopFlag)
            {
                try
                {
                    // An exception from Poll skips the normal sleep and goes to the one-minute
                    // wait below, after which the loop polls again.
                    Poll();

                    IntroscopeLog.Logger.debug(module, "Perfmon reader thread for server: " + serverName + " going to sleep for " + spProps.PERFMON_POLL_INTERVAL_VALUE + " ms.");
                    System.Threading.Thread.Sleep(spProps.PERFMON_POLL_INTERVAL_VALUE);
                    IntroscopeLog.Logger.debug(module, "Perfmon reader thread for server: " + serverName + " came out of sleep. ");
                }
                catch (System.Threading.ThreadAbortException)
                {
                    IntroscopeLog.Logger.debug(module, "Stopped (abort) Performance counter reader thead for server: " + serverName);
                }
                catch (Exception ex)
                {
                    IntroscopeLog.Logger.error(module, "Error in polling for performance counter at server: " + serverName + ". Going to try again after " + 60000 + " ms.", ex);
                    System.Threading.Thread.Sleep(60000); // sleep for a minute
                    IntroscopeLog.Logger.debug(module, "Came out of sleep for performance counter thread for for server: " + serverName);
                }
            }
        }

        private void Poll()
        {
            foreach (SPPerfmonObject perfmonObject in perfmonObjectList)
            {
                String perfmonObjectName = perfmonObject.GetPerfmonObjectName();
                IntroscopeLog.Logger.debug(module, "Querying server " + serverName + " for perfmonObject " + perfmonObjectName);
                // The category is checked when CategoryType is read inside the try. A missing
                // object then surfaces as InvalidOperationException and is logged at debug level
                // below.
                PerformanceCounterCategory category = new PerformanceCounterCategory(perfmonObjectName, serverName);

                try
                {
                    // Single-instance categories have no instance names, so their counters are
                    // read directly. Every other category type goes through GetInstanceNames.
                    if (category.CategoryType == PerformanceCounterCategoryType.SingleInstance)
                    {
                        IntroscopeLog.Logger.debug(module, "Received perfmon query response from server " + serverName + " for perfmonObject " + perfmonObjectName);
                        PerformanceCounter[] counters = category.GetCounters();

                        List<String> relevantList = perfmonObject.GetRelevantList();

                        foreach (PerformanceCounter counter in counters)
                        {
                            if (relevantList.Contains(counter.CounterName))
                            {
                                String serviceName = perfmonObject.GetServiceName();
                                // For farm "F", server "S", service "cache", object "O" and
                                // counter "C", with names that Replace leaves as they are, this
                                // gives "SharePoint Monitor|F|S|Services|Cache|O:C". A service
                                // type missing from the map throws KeyNotFoundException. None of
                                // the catches in Poll handle it, so it reaches the loop's
                                // one-minute wait.
                                String metric = new StringBuilder("SharePoint Monitor|").Append(fd.GetFarmName() ).Append("|").Append (serverName).Append(serviceType_serviceMetric_Map [serviceName]).Append (MetricUtil.Replace( perfmonObjectName)).Append (":" ).Append(MetricUtil.Replace( counter.CounterName)).ToString();
                                // NextValue returns a float, and the cast truncates its fractional
                                // part. A rate counter gives 0 on its first poll only; later polls
                                // read the counter kept for the metric.
                                Int64 counterValue = (Int64)NextValue(metric, counter);
                                IntroscopeLog.Logger.debug(module, metric + ": " + counterValue);

                                // A failed send is logged and skipped, so the remaining counters
                                // of this poll are still sent.
                                try
                                {
                                    MetricUtil.sendNumericMetric(metric, counterValue);
                                }
                                catch (Exception ex)
                                {
                                    IntroscopeLog.Logger.error(module, "Exception in sending permfmon metric: " + metric, ex );
                                }

                            }
                            else
                            {
                                IntroscopeLog.Logger.debug(module, "Filtered out Perfmon Object: " + perfmonObjectName + " - Counter: " + counter.CounterName);
                            }

                        }
                    }
                    else
                    {
                        IntroscopeLog.Logger.debug(module, "Received perfmon query response from server " + serverName + " for perfmonObject " + perfmonObjectName);
                        List<String> relevantList = perfmonObject.GetRelevantList();

                        String[] instanceNames = category.GetInstanceNames();

                        foreach (String instanceName in instanceNames)
                        {
                            // A fresh counter array is read for each instance, but NextValue
                            // samples through the counter stored for the metric path.
                            PerformanceCounter[] counters = category.GetCounters(instanceName);

                            foreach (PerformanceCounter counter in counters)
                            {
                                if (relevantList.Contains(counter.CounterName))
                                {
                                    String serviceName = perfmonObject.GetServiceName();
                                    // Same path as the single-instance case, with "|" and the
                                    // instance name added before the counter, e.g.
                                    // "...|Cache|O|I:C" for instance "I".
                                    String metric = new StringBuilder("SharePoint Monitor|").Append(fd.GetFarmName() ).Append("|").Append (serverName).Append(serviceType_serviceMetric_Map [serviceName]).Append (MetricUtil.Replace( perfmonObjectName)).Append ("|").Append( MetricUtil.Replace( instanceName)).Append(":" ).Append(MetricUtil.Replace( counter.CounterName)).ToString();
                                    Int64 counterValue = (Int64)NextValue(metric, counter);
                                    IntroscopeLog.Logger.debug(module, metric + "   " + counterValue);

                                    try
                                    {
                                        MetricUtil.sendNumericMetric(metric, counterValue);
                                    }
                                    catch (Exception ex)
                                    {
                                        IntroscopeLog.Logger.error(module, "Exception in sending permfmon metric: " + metric, ex );
                                    }

                                }
                                else
                                {
                                    IntroscopeLog.Logger.debug(module, "Filtered out Perfmon Object: " + perfmonObjectName + " - Counter: " + counter.CounterName);
                                }

                            }
                        }
                    }
                }
                catch (Win32Exception w32ex)
                {
                    IntroscopeLog.Logger.error(module, w32ex.Message, w32ex);
                }
                catch (InvalidOperationException)
                {
                    // Just log that it was not there.
                    IntroscopeLog.Logger.debug(module, "Perfmon Object: " + perfmonObjectName + " not found on server:  " + serverName);
                }

            }
        }

        /// <summary>
        /// On the first call for a metric path, the given counter is stored under that path. Every
        /// later call ignores the given counter and samples the stored one, so the path, not the
        /// counter object, decides whose history is used. For example, counter A is stored for path
        /// M on the first poll; on the next poll a new counter B arrives for M, but A.NextValue()
        /// is returned.
        /// </summary>
        private float NextValue(String metric, PerformanceCounter counter)
        {
            PerformanceCounter sampled;
            if (!sampledCounters.TryGetValue(metric, out sampled))
            {
                sampled = counter;
                sampledCounters[metric] = sampled;
            }
            return sampled.NextValue();
        }

        /// <summary>
        /// Flattens the perfmon objects of every configured service into one list, keeping
        /// duplicates across services. A service whose object list is null makes AddRange throw
        /// ArgumentNullException, which fails the static constructor.
        /// </summary>
        private static void PreparePerfmonObjectList()
        {
            if (perfmonObjectList == null)
            {

                List<SPPerfmonObject> localList = null;

                if (perfmonObjectList == null)
                {
                    SPMonitorLevelManager mlm = SPMonitorLevelManager.GetInstance();

                    Dictionary<String, SPPerfmonService> servicesDetails = mlm.GetServicesDetails();

                    perfmonObjectList = new List<SPPerfmonObject>();

                    List<SPPerfmonService> services = new List<SPPerfmonService>(servicesDetails.Values);

                    localList = new List<SPPerfmonObject>();

                    foreach (SPPerfmonService service in services)
                    {
                        List<SPPerfmonObject> perfmonObjects = service.GetAllPerfmonObjects();
                        localList.AddRange(perfmonObjects);
                    }

                    localList.TrimExcess();

                    // The shared field gets the list only once it is complete; the empty list
                    // assigned above stands in until then.
                    perfmonObjectList = localList;
                }
            }
        }

        /// <summary>
        /// Each segment ends in "|", so the perfmon object name can be appended directly after it.
        /// </summary>
        private static void PrepareMap()
        {
            if (serviceType_serviceMetric_Map == null)
            {
                serviceType_serviceMetric_Map = new Dictionary<String, String>();

                serviceType_serviceMetric_Map.Add("cache", "|Services|Cache|");
                serviceType_serviceMetric_Map.Add("excel", "|Services|Excel|");
                serviceType_serviceMetric_Map.Add("form", "|Services|Form|");
                serviceType_serviceMetric_Map.Add("searchindexcrawler", "|Services|Search|");
                serviceType_serviceMetric_Map.Add("singlesignon", "|Services|Single Sign-on|");
                serviceType_serviceMetric_Map.Add("webapplication", "|Services|Web Application|");
            }
        }
    }
}
