using System;
using System.Reflection;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;
using com.melsabex.util.feedback;
using Module = com.melsabex.util.feedback.Module;
using System.IO;
using com.melsabex.powerpack.SharePoint.agent.monitor.discovery;

namespace com.melsabex.powerpack.SharePoint.agent.monitor
{
    internal sealed class SPProperties
    {
        //location of the root folder where this agent is installed. 
        public static string LOCATION_ROOT = null;

        private static Module module = new Module("SPProperties");
        
        //relative path of the properties file name
        public const string FILENAME_PROPERTIES = "properties/SPMonitor.properties";
        
        //relative path of performance counter list file
        public const string FILENAME_PERFMON_COUNTER_LIST = "SPPerfCounters.list.xml";

        //relative path of event sourses list file
        public const string FILENAME_EVENT_SOURCES_LIST = "SPEvents.list";

        //relative path of profile file being set to environment property of Introscope.
        public const string FILENAME_INTROSCOPEAGENT_PROFILE = "IntroscopeAgent.profile";

        //variable containing the value of monitoring level for Excel Services.
        public string MONITOR_LEVEL_EXCEL_VALUE = "recommended";

        //variable containing the value of monitoring level for Form Flow Services.
        public string MONITOR_LEVEL_FORM_VALUE = "recommended";

        //variable containing the value of monitoring level for SSO Services.
        public string MONITOR_LEVEL_SINGLESIGNON_VALUE = "recommended";

        //variable containing the value of monitoring level for Cache Services.
        public string MONITOR_LEVEL_CACHE_VALUE = "recommended";

        //variable containing the value of monitoring level for search index crawler service
        public string MONITOR_LEVEL_SEARCHINDEXCRAWLER_VALUE = "recommended";

        //variable containing the value of monitoring level for Web application services.
        public string MONITOR_LEVEL_WEBSERVICE_VALUE = "recommended";

        //variable containing the interval after which the metrics SharePoint Perfmon metrics needs to be sampled.
        public int PERFMON_POLL_INTERVAL_VALUE = 300;
                 
        //variable containing the interval after which the metrics SharePoint Perfmon instances needs to refreshed.
        public int PERFMON_INSTANCE_REFRESH_POLL_INTERVAL_VALUE = 600;         

        //variable containing the interval after which the farm service status metrics needs to sampled.
        public int FARM_SERVICS_STATUS_POLL_INTERVAL_VALUE = 300;

        //variable containing the interval after which the farm discovery status is accomplished.
        public int FARM_DISCOVERY_POLL_INTERVAL_VALUE = 300;

        //variable containing value to denote, whether to monitor Error Events
        public string MONITOR_EVENT_ERROR_VALUE = "true";

        //variable containing value to denote, whether to monitor Warning Events
        public string MONITOR_EVENT_WARNING_VALUE = "true";

        //variable containing value to denote, whether to monitor Information Events
        public string MONITOR_EVENT_INFO_VALUE = "false";

        //location of the introscope profile file
        public string LOCATION_INTROSCOPEAGENT_PROFILE = null;

        //location of the monitor properties file
        public string LOCATION_PROPERTIES = null;

        //location of the performance metrics list file
        public string LOCATION_PERMON_COUNTER_LIST_XML = null;

        //location of the event monitroing list file
        public string LOCATION_EVENT_SOURCES_LIST = null;

        //singleton object for moniotor properties.
        private static volatile SPProperties spProperties = null;

        //var for synchronizing to give same instance of properties for multiple thread
        private static object lok = new object();

        //This constructor initializes the SPProperties.
        private SPProperties()
        {
        }

        //This function returns the singleton instance of this SPProperties class.
        public static SPProperties GetInstance()
        {
            // Double-checked lock: the outer null test skips locking once an instance exists, and
            // the inner test stops two threads that both passed the outer test from building it
            // twice.
            if (null == spProperties)
            {
                lock (lok)
                {
                    if (null == spProperties)
                    {
                        // The instance is built in a local and published to the static field
                        // only once it is prepared, so a thread reading the field outside the
                        // lock never sees the defaults.
                        SPProperties instance = new SPProperties();
                        // PrepareFileLocations must run first, because it fills
                        // LOCATION_PROPERTIES, which Prepare reads, and
                        // LOCATION_INTROSCOPEAGENT_PROFILE, which the next line publishes.
                        bool isFileLocationSetCorrectly = instance.PrepareFileLocations();
                        Environment.SetEnvironmentVariable("com.melsabex.introscope.agentProfile", instance.LOCATION_INTROSCOPEAGENT_PROFILE);
                        if (isFileLocationSetCorrectly)
                        {
                            bool isSuccess = instance.Prepare();
                            if (!isSuccess)
                            {//Prepare() fails
                                // A failed load leaves no instance, so callers get null and the
                                // next call retries the whole setup.
                                spProperties = null;
                            }
                            else
                            {
                                spProperties = instance;
                            }
                        }
                        else
                        { //PrepareFileLocations fails
                            spProperties = null;
                        }
                    }
                }//end of lock
            }
            return spProperties;
        }

        //This function prepares and initializes the SPProperties with the values.
        private bool Prepare()
        {
            // A missing or unreadable file gives null here, and then GetInstance returns null.
            PropertiesGlue properties = LoadProperties(LOCATION_PROPERTIES);
            if (null != properties)
            {
                return PrepareSPProperties(properties);
            }
            else
                return false;
        }


        //This function loads the properties file and returns the properties instance.
        private PropertiesGlue LoadProperties(string propertyFilename)
        {
            PropertiesGlue properties = null;
            FileStream propInStream = null;
            try
            {
                // FileNotFoundException is caught before Exception, so a missing file logs the
                // shorter message and gives null.
                propInStream = new FileStream(propertyFilename, FileMode.Open, FileAccess.Read);
                properties = new PropertiesGlue();
                properties.load(propInStream);
            }
            catch (FileNotFoundException e)
            {
                IntroscopeLog.Logger.error(module, "Property file not found - " + propertyFilename);
            }
            catch (Exception e)
            {
                IntroscopeLog.Logger.error(module, "Exception in loading propertyfile: " + propertyFilename, e);
            }
            finally
            {
                try
                {
                    // When the open fails, propInStream is still null, so Close throws; the empty
                    // catch absorbs that.
                    propInStream.Close();
                }
                catch (Exception e)
                {
                }
            }
            return properties;
        }

        //This function prepares the files that need to be parsed.
        private bool PrepareFileLocations()
        {
            try
            {
                //LOCATION_ROOT is already set by setters
                if(null == LOCATION_ROOT)
                {
                    // Dropping the last two backslash segments goes from the DLL file to its
                    // folder's parent. For example, C:\agent\ext\SPMonitor.dll becomes C:\agent.
                    string path = Assembly.GetExecutingAssembly().Location;
                    //assuming that SPMonitor DLLs are in a sub folder of agent installation folder.
                    for (int i = 0; i < 2; i++)
                        path = path.Substring(0, path.LastIndexOf(Path.DirectorySeparatorChar));

                    LOCATION_ROOT = path;
                }

                // Every file location is built from LOCATION_ROOT, so SetSPMonitorHomeFolder has
                // to be called before the first GetInstance to take effect.
                LOCATION_PROPERTIES = LOCATION_ROOT + Path.DirectorySeparatorChar + FILENAME_PROPERTIES;
                LOCATION_PERMON_COUNTER_LIST_XML = LOCATION_ROOT + Path.DirectorySeparatorChar + FILENAME_PERFMON_COUNTER_LIST;
                LOCATION_INTROSCOPEAGENT_PROFILE = LOCATION_ROOT + Path.DirectorySeparatorChar + FILENAME_INTROSCOPEAGENT_PROFILE;
                LOCATION_EVENT_SOURCES_LIST = LOCATION_ROOT + Path.DirectorySeparatorChar + FILENAME_EVENT_SOURCES_LIST;
            }
            catch (Exception e)
            {
                IntroscopeLog.Logger.error(module, "Problem in finding the installation path. " + e.Message, e);
                return false;
            }
            return true;
        }


        //This function prepares the SPProperties object.
        private bool PrepareSPProperties(PropertiesGlue props)
        {
            //property to get the monitoring level for Excel Services.
            MONITOR_LEVEL_EXCEL_VALUE = props.getProperty("sharepoint.farm.monitor.service.excel.level");
            // A missing key gives null and an unknown word fails the check; both fall back to
            // "recommended". A valid value keeps its original case, because the check lowers only
            // its own copy.
            if (false == IsValidMonitorLevel(MONITOR_LEVEL_EXCEL_VALUE))
            {
                MONITOR_LEVEL_EXCEL_VALUE = "recommended";
            }

            //property to get the monitoring level for Form Services.
            MONITOR_LEVEL_FORM_VALUE = props.getProperty("sharepoint.farm.monitor.service.form.level");
            if (false == IsValidMonitorLevel(MONITOR_LEVEL_FORM_VALUE))
            {
                MONITOR_LEVEL_FORM_VALUE = "recommended";
            }

            //property to get the monitoring level for SSO Services.
            MONITOR_LEVEL_SINGLESIGNON_VALUE = props.getProperty("sharepoint.farm.monitor.service.singlesignon.level");
            if (false == IsValidMonitorLevel(MONITOR_LEVEL_SINGLESIGNON_VALUE))
            {
                MONITOR_LEVEL_SINGLESIGNON_VALUE = "recommended";
            }

            //property to get the monitoring level for Cache Services.
            MONITOR_LEVEL_CACHE_VALUE = props.getProperty("sharepoint.farm.monitor.service.cache.level");
            if (false == IsValidMonitorLevel(MONITOR_LEVEL_CACHE_VALUE))
            {
                MONITOR_LEVEL_CACHE_VALUE = "recommended";
            }

            //property to get the monitoring level for search indexing crawler services.
            MONITOR_LEVEL_SEARCHINDEXCRAWLER_VALUE = props.getProperty("sharepoint.farm.monitor.service.searchindexcrawler.level");
            if (false == IsValidMonitorLevel(MONITOR_LEVEL_SEARCHINDEXCRAWLER_VALUE))
            {
                MONITOR_LEVEL_SEARCHINDEXCRAWLER_VALUE = "recommended";
            } 

            //property to get the monitoring level for Web application Services.
            MONITOR_LEVEL_WEBSERVICE_VALUE = props.getProperty("sharepoint.farm.monitor.service.webapplication.level");
            if (false == IsValidMonitorLevel(MONITOR_LEVEL_WEBSERVICE_VALUE))
            {
                MONITOR_LEVEL_WEBSERVICE_VALUE = "recommended";
            }

            //property to get the interval to poll the perfmon metrics.
            string pollValue = props.getProperty("sharepoint.perfmon.metric.pollIntervalInSeconds");
            // This is stored in milliseconds, not seconds. For example, 60 in the file becomes
            // 60000.
            PERFMON_POLL_INTERVAL_VALUE = PollValue(pollValue); 
            // Farm discovery and service status have no keys of their own; they always follow the
            // metric interval.
            FARM_DISCOVERY_POLL_INTERVAL_VALUE = PERFMON_POLL_INTERVAL_VALUE;
            FARM_SERVICS_STATUS_POLL_INTERVAL_VALUE = PERFMON_POLL_INTERVAL_VALUE;     

             //property to get the interval to poll the perfmon instances.
            string pollValue_instances = props.getProperty("sharepoint.perfmon.instances.pollIntervalInSeconds");
            PERFMON_INSTANCE_REFRESH_POLL_INTERVAL_VALUE = PerfmonInstanceRefreshPollValue(pollValue_instances);
                        
            //property to get the enable/disable for error events.
            MONITOR_EVENT_ERROR_VALUE = props.getProperty("sharepoint.farm.monitor.event.error.enabled");
            // The flags stay strings. Any case of true or false, such as "TRUE", is kept as
            // written, and anything else falls back to the default.
            if (false == IsValidEventEnabler(MONITOR_EVENT_ERROR_VALUE))
            {
                MONITOR_EVENT_ERROR_VALUE = "true";
            }

            //property to get the enable/disable for warning events.
            MONITOR_EVENT_WARNING_VALUE = props.getProperty("sharepoint.farm.monitor.event.warning.enabled");
            if (false == IsValidEventEnabler(MONITOR_EVENT_WARNING_VALUE))
            {
                MONITOR_EVENT_WARNING_VALUE = "true";
            }

            //property to get the enable/disable for information events.
            MONITOR_EVENT_INFO_VALUE = props.getProperty("sharepoint.farm.monitor.event.information.enabled");
            if (false == IsValidEventEnabler(MONITOR_EVENT_INFO_VALUE))
            {
                MONITOR_EVENT_INFO_VALUE = "false";
            }
            // This always returns true, because every bad or missing value is replaced rather than
            // reported.
            return true;
        }

        //This function validates whether the monitoring level is valid.
        private bool IsValidMonitorLevel(string level)
        {
            if (null == level)
            {
                return false;
            }
            // ToLower uses the current culture, so the comparison relies on that culture lowering
            // these ASCII words as expected.
            level = level.ToLower();
            if (level.Equals("full") ||
                level.Equals("recommended") ||
                level.Equals("minimum") ||
                level.Equals("none"))
            {
                return true;
            }
            return false;
        }

        //This function validates whether the enable flag for event monitoring is valid.
        private bool IsValidEventEnabler(string enablevalue)
        {
            if (null == enablevalue)
            {
                return false;
            }
            enablevalue = enablevalue.ToLower();
            if (enablevalue.Equals("true") ||
                enablevalue.Equals("false"))
            {
                return true;
            }
            return false;
        }

        //This function returns the interval in milliseconds; the value in seconds needs to be a valid integer in range and is set to default otherwise
         private int PollValue(string pollval)
        {
            //300 seconds is the default time for polling perfmon metrics.
            int pollvalue = SPMonitorConstants.PERFMON_POLL_INTERVAL_DEFAULT;
            if (null != pollval)
            {
                try
                {
                    pollvalue = Convert.ToInt32(pollval);
                    // An in-range number from 15 to 3600 seconds is accepted. Anything outside it
                    // goes silently to 300, and only the else branch logs.
                    if (pollvalue < SPMonitorConstants.PERFMON_POLL_INTERVAL_MIN || pollvalue > SPMonitorConstants.PERFMON_POLL_INTERVAL_MAX)
                    {
                        pollvalue = SPMonitorConstants.PERFMON_POLL_INTERVAL_DEFAULT;
                    }
                    else
                    {
                        IntroscopeLog.Logger.info(module, "sharepoint.perfmon.metric.pollIntervalInSeconds property value: " + pollvalue);
                    }
                }
                catch (FormatException e)                
                {
                    IntroscopeLog.Logger.warn(module, "sharepoint.perfmon.metric.pollIntervalInSeconds property value: " + pollval + " is not valid. Taking default value "
                        + SPMonitorConstants.PERFMON_POLL_INTERVAL_DEFAULT);
                    pollvalue = SPMonitorConstants.PERFMON_POLL_INTERVAL_DEFAULT;                     
                }
                catch (OverflowException e)
                {
                    // Convert.ToInt32 throws OverflowException only for values beyond Int32. A
                    // plain out-of-range number is handled above without this warning.
                    IntroscopeLog.Logger.warn(module, "sharepoint.perfmon.metric.pollIntervalInSeconds property value: " + pollval + " is not in valid range >= " + 
                        SPMonitorConstants.PERFMON_POLL_INTERVAL_MIN + " and <= " + SPMonitorConstants.PERFMON_POLL_INTERVAL_MAX + ". Taking default value " + 
                        SPMonitorConstants.PERFMON_POLL_INTERVAL_DEFAULT);
                    pollvalue = SPMonitorConstants.PERFMON_POLL_INTERVAL_DEFAULT;
                }
            }
            // The range caps the result well below Int32. For example, 3600 gives 3600000, so the
            // multiplication cannot overflow.
            return (pollvalue * 1000);
        }

         //This function returns the interval in milliseconds; the value in seconds needs to be a valid integer in range and is set to default otherwise
         private int PerfmonInstanceRefreshPollValue(string pollval)
         {
             //600 seconds is the default time for refreshing perfmon instances.
             int pollvalue = SPMonitorConstants.PERFMON_INTANCE_REFRESH_POLL_INTERVAL_DEFAULT;
             if (null != pollval)
             {
                 try
                 {
                     pollvalue = Convert.ToInt32(pollval);
                     // Instance refresh accepts 300 to 86400 seconds; anything else becomes 600.
                     // Even 86400 times 1000 is 86400000, which fits in an int.
                     if (pollvalue < SPMonitorConstants.PERFMON_INTANCE_REFRESH_POLL_INTERVAL_MIN || pollvalue > SPMonitorConstants.PERFMON_INTANCE_REFRESH_POLL_INTERVAL_MAX)
                     {
                        pollvalue = SPMonitorConstants.PERFMON_INTANCE_REFRESH_POLL_INTERVAL_DEFAULT;
                     }
                     else
                     {
                         // These log lines name the metric poll key although the value comes from
                         // sharepoint.perfmon.instances.pollIntervalInSeconds.
                         IntroscopeLog.Logger.info(module, "sharepoint.perfmon.metric.pollIntervalInSeconds property value: " + pollvalue);
                     }
                 }
                 catch (FormatException e)
                 {
                     IntroscopeLog.Logger.warn(module, "sharepoint.perfmon.metric.pollIntervalInSeconds property value: " + pollval + " is not valid. Taking default value "
                         + SPMonitorConstants.PERFMON_INTANCE_REFRESH_POLL_INTERVAL_DEFAULT);
                     pollvalue = SPMonitorConstants.PERFMON_INTANCE_REFRESH_POLL_INTERVAL_DEFAULT;
                 }
                 catch (OverflowException e)
                 {
                     IntroscopeLog.Logger.warn(module, "sharepoint.perfmon.metric.pollIntervalInSeconds property value: " + pollval + " is not in valid range >= " +
                         SPMonitorConstants.PERFMON_INTANCE_REFRESH_POLL_INTERVAL_MIN + " and <= " + SPMonitorConstants.PERFMON_INTANCE_REFRESH_POLL_INTERVAL_MAX + ". Taking default value " +
                         SPMonitorConstants.PERFMON_INTANCE_REFRESH_POLL_INTERVAL_DEFAULT);
                     pollvalue = SPMonitorConstants.PERFMON_INTANCE_REFRESH_POLL_INTERVAL_DEFAULT;
                 }
             }
             return (pollvalue * 1000);
         }
                
        //This function is to set the root folder path from where the agent is getting executed
        public static void SetSPMonitorHomeFolder(string path)
        {
            LOCATION_ROOT = path;
        }

    }
}
