/*
 * Starts the SharePoint monitor process. AnotherMain first confirms that three singletons load,
 * then starts farm monitoring and blocks its thread indefinitely so the process stays up. Each
 * failure path shown here ends with Environment.Exit(0), most of them after writing an entry to
 * the Windows Application event log under the source below. Every event-log write sits in an empty
 * catch block, so a failing write never changes the control flow.
 */
using System;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Management.Instrumentation;
using System.Threading;
using com.melsabex.powerpack.SharePoint.agent.monitor.discovery;
using com.melsabex.powerpack.SharePoint.agent.monitor.farmservices;
using com.melsabex.powerpack.SharePoint.agent.monitor.perfmon;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;
using com.melsabex.powerpack.SharePoint.agent.monitor.windowsevent;
using com.melsabex.util.feedback;
using System.Diagnostics;
using Microsoft.SharePoint.Administration;

namespace com.melsabex.powerpack.SharePoint.agent.monitor {
    public sealed class SPMonitorManager {

        private static Module module = new Module("SPMonitorManager");

        /// <summary>
        /// WriteEntry needs a Source to be set; the constructor assigns this name and the
        /// Application log to the shared static EventLog.
        /// </summary>
        static string source = "Northwind Introscope SPMonitor";
        static string logFile = "Application";
        static private EventLog eventLog = new EventLog();

        /// <summary>
        /// Sets the SPProperties home folder before AnotherMain, whose first step calls
        /// SPProperties.GetInstance.
        /// </summary>
        public static void Main(string[] args)
        {
            SPMonitorManager manager = new SPMonitorManager();
            SPProperties.SetSPMonitorHomeFolder("e:\\SPAgentSource\\SPMonitorAgent\\SPMonitorAgent");
            manager.AnotherMain(null);
        }

        public SPMonitorManager()
        {
            eventLog.Source = source;
            eventLog.Log = logFile;
        }

        /// <summary>
        /// Runs PrerequisiteCheck and then Start. On success it never returns. On a false result or
        /// any exception from those steps, it ends the whole process, so no code after a failing
        /// call runs.
        /// </summary>
        public void AnotherMain(object o)
        {
            try
            {
                SPProperties properties = SPProperties.GetInstance();
                if (properties == null)
                {
                    try
                    {
                        eventLog.WriteEntry("Exiting because " + properties.LOCATION_INTROSCOPEAGENT_PROFILE + " not found.", EventLogEntryType.Error);
                    }
                    catch (Exception ee)
                    {
                    }
                    Environment.Exit(0);
                }
                try
                {
                    eventLog.WriteEntry("IntroscopeAgent.profile location: " + properties.LOCATION_INTROSCOPEAGENT_PROFILE, EventLogEntryType.Information);
                }
                catch (Exception ee)
                {
                }

                IntroscopeLog.Logger.info(module, "SPMonitor process starting... ");

                bool isPrereqeChecked = PrerequisiteCheck();

                if (isPrereqeChecked)
                {
                    bool isStarted = Start();
                    if (isStarted)
                    {
                        try
                        {
                            eventLog.WriteEntry("Service started successfully", EventLogEntryType.Information);
                        }
                        catch (Exception ee)
                        {
                        }
                        // Blocks this thread indefinitely, so neither this method nor Main returns
                        // while the monitoring started by FarmService.Start runs.
                        System.Threading.Thread.Sleep(Timeout.Infinite);
                    }
                    else
                    {
                        try
                        {
                            eventLog.WriteEntry("Exiting because unexpected process failure.", EventLogEntryType.Error);
                        }
                        catch (Exception ee)
                        {
                        }
                        IntroscopeLog.Logger.error(module, "Exiting SPMonitorAgent due to failure in starting thread or resource unavailability...");
                        Environment.Exit(0);
                    }
                }
                else
                {
                    IntroscopeLog.Logger.error(module, "Exiting SPMonitorAgent because pre-requisite check failed...");
                    Environment.Exit(0);
                }
            }
            catch (Exception e)
            {
                try
                {
                    eventLog.WriteEntry("Exiting because unexpected process failure.", EventLogEntryType.Error);
                }
                catch (Exception ee)
                {
                }
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Loads the properties, the monitor-level manager and the event list in that order and
        /// stops at the first null. A missing counter-list file is therefore reported before the
        /// event-source list is ever loaded. The second and third failures also write an event-log
        /// entry naming the expected file.
        /// </summary>
        private bool PrerequisiteCheck()
        {

            IntroscopeLog.Logger.info(module, SPMonitorVersion.Version + SPMonitorVersion.Build);

            IntroscopeLog.Logger.debug(module, "Perfmoring pre-requisite check");

            SPProperties featureProperties = SPProperties.GetInstance();
            if (featureProperties == null)
            {
                IntroscopeLog.Logger.error(module, "Pre-requisite check fail. Check " + featureProperties.LOCATION_INTROSCOPEAGENT_PROFILE + " file.");
                return false;
            }

            SPMonitorLevelManager spMonitorLevel = SPMonitorLevelManager.GetInstance();
            if (spMonitorLevel == null)
            {
                try
                {
                    eventLog.WriteEntry("Exiting because " + featureProperties.LOCATION_PERMON_COUNTER_LIST_XML + " not found.", EventLogEntryType.Error);
                }
                catch (Exception ee)
                {
                }
                IntroscopeLog.Logger.error(module, "Pre-requisite check fail. Check " + featureProperties.LOCATION_PERMON_COUNTER_LIST_XML + "  file.");
                return false;
            }

            SPEventsList spEventsList = SPEventsList.GetInstance();
            if (spEventsList == null)
            {
                try
                {
                    eventLog.WriteEntry("Exiting because " + featureProperties.LOCATION_EVENT_SOURCES_LIST + " not found.", EventLogEntryType.Error);
                }
                catch (Exception ee)
                {
                }
                IntroscopeLog.Logger.error(module, "Pre-requisite check fail. Check " + featureProperties.LOCATION_EVENT_SOURCES_LIST + " file.");
                return false;
            }

            IntroscopeLog.Logger.debug(module, "Pre-requisite check successful");
            return true;
        }

        /// <summary>
        /// Creates the FarmDetails singleton before FarmService.Start and discards the returned
        /// instance. Exceptions from either call travel up to AnotherMain's catch block.
        /// </summary>
        private bool Start()
        {

            IntroscopeLog.Logger.debug(module, "Starting Farm Monitoring");

            FarmDetails.GetInstance();

            FarmService.Start();

            return true;
        }

    }

}
