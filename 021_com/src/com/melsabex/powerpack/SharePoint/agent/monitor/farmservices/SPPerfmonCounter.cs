/*
 * Wraps one Windows performance counter and publishes its readings as a long fluctuating counter
 * metric through the agent's data accumulator factory. Each constructor builds a metric path from
 * the farm name, the machine, a per-service segment taken from the static map, the category, an
 * optional instance and the counter name. The map must hold the service name, or construction
 * throws. Update is the polling entry point: it recreates a missing PerformanceCounter, reads it,
 * creates the accumulator on first report and sets the value. Remove drops only the accumulator,
 * while Clear also closes the counter, so a later Update rebuilds both.
 */
using com.melsabex.powerpack.SharePoint.agent.monitor.util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.stat;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.feedback;
                        
using com.melsabex.powerpack.SharePoint.agent.monitor.perfmon;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.farmservices
{


    sealed class SPPerfmonCounter
    {
        /// <summary>
        /// Builds a counter bound to a named instance, so the metric path gets an extra "|instance"
        /// segment before the ":" that precedes the counter name. Unlike the other string
        /// constructor, a failure while creating the PerformanceCounter is not caught here and
        /// reaches the caller.
        /// </summary>
        public SPPerfmonCounter(string counterName, string instanceName, string categoryName, string machineName, String serviceName)
        {
            this.counterName = counterName;
            this.instanceName = instanceName;
            this.categoryName = categoryName;
            this.machineName = machineName;
            this.serviceName = serviceName;
            
            // For farm "F", machine "APP1" and service "excel", this starts "SharePoint
            // Monitor|F|APP1|Services|Excel|" and continues with the replaced category, "|", the
            // instance, ":" and the counter. The map values supply the pipes around the service
            // segment. A service name missing from the map throws KeyNotFoundException before the
            // counter is built.
            metric = new StringBuilder("SharePoint Monitor|")
                .Append(FarmService.farmName).Append("|")
                .Append(machineName)
                .Append(serviceType_serviceMetric_Map[serviceName])
                .Append(MetricUtil.Replace(categoryName))
                .Append("|")
                .Append(MetricUtil.Replace(instanceName))
                .Append(":")
                .Append(MetricUtil.Replace(counterName))
                .ToString();

            counter = new PerformanceCounter(categoryName, counterName, instanceName, machineName);
            
        }

        /// <summary>
        /// Builds a counter with no instance, so instanceName keeps its empty default, which both
        /// the shorter metric path and the re-creation in Update rely on. Creation failures are
        /// logged and leave counter null, so each Update retries the creation.
        /// </summary>
        public SPPerfmonCounter(string counterName, string categoryName, string machineName, String serviceName)
        {
            
            this.counterName = counterName;
            this.categoryName = categoryName;
            this.machineName = machineName;
            this.serviceName = serviceName;

            metric = new StringBuilder("SharePoint Monitor|")
                .Append(FarmService.farmName).Append("|")
                .Append(machineName)
                .Append(serviceType_serviceMetric_Map[serviceName])
                .Append(MetricUtil.Replace(categoryName))
                .Append(":")
                .Append(MetricUtil.Replace(counterName))
                .ToString();
            
            try 
            {

                if (IntroscopeLog.Logger.isDebugEnabled())
                {
                    IntroscopeLog.Logger.debug(module, "Creating perfmon counter for server " + machineName + ", category " + categoryName + ", counter: " + counterName + ". ");
                }
                
                counter = new PerformanceCounter(categoryName, counterName, string.Empty, machineName);
                
                
            }
            catch (System.InvalidOperationException se)
            {
                // A missing category is matched by exact message text and only warned about; other
                // InvalidOperationException messages produce no log. invocationCount is still 1
                // during construction, so the throttle lets this warning through.
                if ("Category does not exist.".Equals(se.Message))
                {
                    // some services are not installed, so these messages are throttled
                    if (invocationCount % logAtInterval == 1 || invocationCount < 10)
                        IntroscopeLog.Logger.warn(module, "For perfmon counter for server " + machineName + ", category " + categoryName + " " + se.Message);


                }
                
            }
            catch (Exception e)
            {
                IntroscopeLog.Logger.error(module, "Exception in creating perfmon counter for server " + machineName + ", category " + categoryName + ", counter: " + counterName + ". " + e.Message, e);
            }


        }


        /// <summary>
        /// Wraps an already open PerformanceCounter and takes the machine, category, instance and
        /// counter names from it. Update recreates the counter only after Clear has set it to null.
        /// </summary>
        public SPPerfmonCounter(PerformanceCounter counter, String serviceName)
        {
            this.counter = counter;
            machineName = counter.MachineName;
            categoryName = counter.CategoryName;
            // An empty instance name leaves instanceName at its empty default, which selects the
            // metric path without an instance segment below.
            if (counter.InstanceName != null && counter.InstanceName.Length > 0)
            {
                instanceName = counter.InstanceName;
            }

            counterName = counter.CounterName;

            if (instanceName == null || instanceName.Length == 0)
            {
                metric = new StringBuilder("SharePoint Monitor|")
                    .Append(FarmService.farmName).Append("|")
                    .Append(machineName)
                    .Append(serviceType_serviceMetric_Map[serviceName])
                    .Append(MetricUtil.Replace(categoryName))
                    .Append(":")
                    .Append(MetricUtil.Replace(counter.CounterName))
                    .ToString();
            }
            else
            {
                metric = new StringBuilder("SharePoint Monitor|")
                    .Append(FarmService.farmName).Append("|")
                    .Append(machineName)
                    .Append(serviceType_serviceMetric_Map[serviceName])
                    .Append(MetricUtil.Replace(categoryName))
                    .Append("|")
                    .Append(MetricUtil.Replace(instanceName))
                    .Append(":")
                    .Append(MetricUtil.Replace(counter.CounterName))
                    .ToString();
            }
            
            
        }

        #region Interface

        public string GetMetricName()
        {
            return metric;
        }

        
        /// <summary>
        /// Reads the counter and reports its value, returning true only when reading and reporting
        /// both succeed. Every call, successful or not, advances invocationCount in the finally
        /// block.
        /// </summary>
        public bool Update()
        {
            try
            {
                if (counter == null)
                {
                    if (IntroscopeLog.Logger.isDebugEnabled())
                    {
                        IntroscopeLog.Logger.debug(module, "Perfmon counter for server " + machineName + ", category " + categoryName + ", counter: " + counterName + " is null. ");
                    }

                    // Re-creation uses the stored instance name, which is empty for a counter
                    // without an instance.
                    counter = new PerformanceCounter(categoryName, counterName, instanceName, machineName);


                    if (IntroscopeLog.Logger.isDebugEnabled())
                    {
                        IntroscopeLog.Logger.debug(module, "Created successfully Perfmon counter for server " + machineName + ", category " + categoryName + ", counter: " + counterName + ". ");
                    }

                }
                // NextValue returns a float and the cast truncates toward zero, so 3.7 is reported
                // as 3 and -3.7 as -3.
                long value = (long)counter.NextValue();

                // This throttle is shared by the logs in this class. With invocationCount starting
                // at 1 and logAtInterval at 30, calls 1 to 9 log, calls 10 to 30 are silent, and
                // then 31, 61, 91 and so on log.
                if (invocationCount % logAtInterval == 1 || invocationCount < 10)
                {
                    IntroscopeLog.Logger.debug(module, "Reporting " + metric + ": " + value);
                }


                try
                {
                    // The accumulator is created on the first report and again after Remove or
                    // Clear has set it to null.
                    if (fAccumulator == null)
                    {
                        CreateLongFluctuatingCounterMetric(metric);
                    }
                    ReportValue(value);
                }
                catch (System.Exception ex)
                {
                    if (invocationCount % logAtInterval == 1 || invocationCount < 10)
                        IntroscopeLog.Logger.error(module, "Exception in sending metric: " + metric, ex);
                    return false;
                }


            }
            catch (Exception e)
            {
                // Failures while creating or reading the counter end here, and each branch returns
                // false. If creation threw, counter stays null, so the next Update tries again.
                if (e is System.InvalidOperationException)
                {
                    System.InvalidOperationException se = e as System.InvalidOperationException;
                    // Only a missing category gets a warning; other InvalidOperationExceptions
                    // return false without a log.
                    if ("Category does not exist.".Equals(se.Message))
                    {
                        // some services are not installed, so these messages are throttled
                        if (invocationCount % logAtInterval == 1 || invocationCount < 10)
                        IntroscopeLog.Logger.warn(module, "For perfmon counter for server " + machineName + ", category " + categoryName + " " + se.Message);

                    }
                    return false;
                }
                else if (e is System.ComponentModel.Win32Exception)
                {
                    if (invocationCount % logAtInterval == 1 || invocationCount < 10)
                        IntroscopeLog.Logger.error(module, "Exception in creating perfmon counter for server " + machineName + ", category " + categoryName + ", counter: " + counterName + ". " + e.Message, e as System.ComponentModel.Win32Exception);
                    return false;
                }
                else
                {
                    if (invocationCount % logAtInterval == 1 || invocationCount < 10)
                        IntroscopeLog.Logger.error(module, "Exception in creating perfmon counter for server " + machineName + ", category " + categoryName + ", counter: " + counterName + ". " + e.Message, e);
                    return false;
                }
            
            } finally
            {
                invocationCount ++;
            }

            return true;
        }

        /// <summary>
        /// Removes the accumulator first, then closes and releases the counter, and the next Update
        /// rebuilds both. The result is always true.
        /// </summary>
        public bool Clear()
        {
            if (IntroscopeLog.Logger.isDebugEnabled())
            {
                IntroscopeLog.Logger.debug(module, "Clearing performance counter for " + machineName + " for " + categoryName + "(" + instanceName + ")" + counterName);
            }

            Remove();
            if (counter != null)
            {
                counter.Close();
                counter = null;
            }

            return true;

        }


        /// <summary>
        /// Asks the agent's factory for an accumulator keyed by the metric path. Any exception is
        /// swallowed and leaves fAccumulator null, so the call to ReportValue throws inside
        /// Update's inner try, that Update returns false, and the next Update retries creation.
        /// </summary>
        private void CreateLongFluctuatingCounterMetric(String key)
        {
            try
            {

                fAccumulator = AgentShim.getAgent().IAgent_getDataAccumulatorFactory().createLongFluctuatingCounterDataAccumulator(key);
            }
            catch (Exception)
            {
            }


        }

        /// <summary>
        /// The value is set only when the agent does not report the accumulator's metric as shut
        /// off. Otherwise the value is dropped and only a debug line is written.
        /// </summary>
        private void ReportValue(long value)
        {
            if (!AgentShim.getAgent().IAgent_isMetricShutOff(((IDataAccumulator)fAccumulator).IDataAccumulator_getMetric()))
            {
                ((ILongCounterDataAccumulator)fAccumulator).ILongCounterDataAccumulator_setValue(value);
            }
            else
            {
                if (IntroscopeLog.Logger.isDebugEnabled())
                    IntroscopeLog.Logger.debug(module, "Shutoff done for metric - " + metric);
            }
        }

        /// <summary>
        /// Unregisters the accumulator from the factory but keeps the PerformanceCounter open. With
        /// a null accumulator it does nothing, and the result is always true.
        /// </summary>
        public bool Remove()
        {
           
                if (fAccumulator != null)
                {
                    if (IntroscopeLog.Logger.isDebugEnabled())
                    {
                        IntroscopeLog.Logger.debug(module, "Removing performance counter for " + machineName + " for " + categoryName + "(" + instanceName + ") " + counterName);
                    }
                    AgentShim.getAgent().IAgent_getDataAccumulatorFactory().removeDataAccumulator((IDataAccumulator)fAccumulator);
                    fAccumulator = null;
                }

                return true;
        }


        #endregion

        #region Implementation private data



        /// <summary>
        /// Starts at 1 so the throttle condition passes on the first call.
        /// </summary>
        int invocationCount = 1;

        private string metric = string.Empty;

        static Module module = new Module("SPPerfmonCounter");


        private ILongFluctuatingCounterDataAccumulator fAccumulator = null;

        private PerformanceCounter counter = null;


        private string machineName = string.Empty;
        private string categoryName = string.Empty;
        private string instanceName = string.Empty;
        private string counterName = string.Empty;

        /// <summary>
        /// This is the throttle period, shared by all instances, while invocationCount belongs to
        /// each instance.
        /// </summary>
        static int logAtInterval = 30;

        private string serviceName = string.Empty; 
       /// <summary>
       /// List to map SharePoint services to service metrics 
       /// </summary>
        static Dictionary<String, String> serviceType_serviceMetric_Map = null;
        /// <summary>
        /// Fills the service map once, before any instance builds its metric path.
        /// </summary>
        static SPPerfmonCounter()
        {
            PrepareMap();
        }

        /// <summary>
        /// Keys are the service names the constructors accept, matched case-sensitively by the
        /// default string comparer. Each value is the path segment placed between machine name and
        /// category. The null check means the map is filled only once.
        /// </summary>
        static void PrepareMap()
        {
            if (serviceType_serviceMetric_Map == null)
            {
                serviceType_serviceMetric_Map = new Dictionary<string, string>();
                serviceType_serviceMetric_Map.Add("cache","|Services|Cache|");
                serviceType_serviceMetric_Map.Add("excel", "|Services|Excel|"); 
                serviceType_serviceMetric_Map.Add("form","|Services|Form|"); 
                serviceType_serviceMetric_Map.Add("searchindexcrawler","|Services|Search|");
                serviceType_serviceMetric_Map.Add("singlesignon","|Services|Single Sign-on|");
                serviceType_serviceMetric_Map.Add("webapplication","|Services|Web Application|");
            }
            
        }
       
        #endregion
    }
}
