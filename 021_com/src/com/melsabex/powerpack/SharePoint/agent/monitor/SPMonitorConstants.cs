/*
 * Holds the SharePoint monitor's constants: property keys with their ranges and defaults, metric
 * path fragments, event type names and service display names. The SERVICE_TYPE_* properties pick
 * one of three name sets by switching on BUILD_VERSION. That static field is filled during type
 * initialization from the local farm's major build number, or set to 12 when that read throws.
 * Const members are inlined at compile time and never trigger the farm read; the first use of
 * BUILD_VERSION or one of the static properties does.
 */
using System;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;
using com.melsabex.util.feedback;
using Microsoft.SharePoint.Administration;

namespace com.melsabex.powerpack.SharePoint.agent.monitor
{
    internal class SPMonitorConstants
    {
        /// <summary>
        /// Static initializers run top to bottom, so this field already exists when MajorVersion's
        /// catch block logs with it while BUILD_VERSION is being initialized; declared below
        /// BUILD_VERSION it would still be null at that moment.
        /// </summary>
        private static Module module = new Module("SPMonitorConstants");

        public const string DEFAULT_MACHINE = "localhost";
        /// <summary>
        /// These are the major numbers that SPFarm.Local.BuildVersion.Major returns, and only these
        /// three are matched by the switches below, so any other major, such as 16, gets the
        /// version 12 service names.
        /// </summary>
        public const int SHAREPOINT_MAJOR_VERSION_2007 = 12;
        public const int SHAREPOINT_MAJOR_VERSION_2010 = 14;
        public const int SHAREPOINT_MAJOR_VERSION_2013 = 15;



        /// <summary>
        /// Each key's middle segment is the same text as one VALUE_ATTR_PERFMON_OBJECT_SERVICE_*
        /// value further down, for example "excel" in ...service.excel.level; the web application
        /// key uses "webapplication".
        /// </summary>
        public const string PROPERTY_MONITOR_LEVEL_EXCEL = "sharepoint.farm.monitor.service.excel.level";
        public const string PROPERTY_MONITOR_LEVEL_FORM = "sharepoint.farm.monitor.service.form.level";
        public const string PROPERTY_MONITOR_LEVEL_SINGLESIGNON = "sharepoint.farm.monitor.service.singlesignon.level";
        public const string PROPERTY_MONITOR_LEVEL_CACHE = "sharepoint.farm.monitor.service.cache.level";
        public const string PROPERTY_MONITOR_LEVEL_SEARCHINDEXCRAWLER = "sharepoint.farm.monitor.service.searchindexcrawler.level";
        public const string PROPERTY_MONITOR_LEVEL_WEBSERVICE = "sharepoint.farm.monitor.service.webapplication.level";

        /// <summary>
        /// MONITOR_LEVEL_DEFAULT holds the same text as MONITOR_LEVEL_RECOMMENDED.
        /// </summary>
        public const string MONITOR_LEVEL_NONE = "none";
        public const string MONITOR_LEVEL_MINIMUM = "minimum";
        public const string MONITOR_LEVEL_RECOMMENDED = "recommended";
        public const string MONITOR_LEVEL_FULL = "full";
        public const string MONITOR_LEVEL_DEFAULT = "recommended";


        /// <summary>
        /// The tiers are ordered 0 &lt; 1 &lt; 2, and DEFAULT_LEVEL equals RECOMMENDED_LEVEL, which
        /// matches the string default above; the two defaults name the same tier only while they
        /// are changed together.
        /// </summary>
        public const int MINIMUM_LEVEL = 0;
        public const int RECOMMENDED_LEVEL = 1;
        public const int FULL_LEVEL = 2;
        public const int DEFAULT_LEVEL = 1;

        /// <summary>
        /// The interval is in seconds per the key name, with limits of 15 and 3600 and a default of
        /// 300, which is five minutes.
        /// </summary>
        public const string PROPERTY_PERFMON_POLL_INTERVAL = "sharepoint.perfmon.metric.pollIntervalInSeconds";
        public const int PERFMON_POLL_INTERVAL_MIN = 15;
        public const int PERFMON_POLL_INTERVAL_MAX = 3600;
        public const int PERFMON_POLL_INTERVAL_DEFAULT = 300;

        /// <summary>
        /// Also in seconds: the limits are 300 and 86400 (one day), and the default 600 is ten
        /// minutes.
        /// </summary>
        public const string PROPERTY_PERFMON_INSTANCE_REFRESH_POLL_INTERVAL = "sharepoint.perfmon.instances.pollIntervalInSeconds";
        public const int PERFMON_INTANCE_REFRESH_POLL_INTERVAL_MIN = 300;
        public const int PERFMON_INTANCE_REFRESH_POLL_INTERVAL_MAX = 86400;
        public const int PERFMON_INTANCE_REFRESH_POLL_INTERVAL_DEFAULT = 600;

        /// <summary>
        /// Unlike the second-based intervals above, these two values are in milliseconds; (1000 *
        /// 60) * 5 evaluates to 300000.
        /// </summary>
        public const int FARM_DISCOVERY_POLL_INTERVAL_IN_EXCEPTION = 60000; // 60 seconds
        public const int EVENTS_REGISTER_POLL_INTERVAL_IN_EXCEPTION = ((1000 * 60) * 5);   // 5 Minutes

        /// <summary>
        /// Each key switches collection of one event type on or off with the strings "true" or
        /// "false"; by the defaults below, error and warning are on and information is off.
        /// </summary>
        public const string PROPERTY_MONITOR_EVENT_ERROR = "sharepoint.farm.monitor.event.error.enabled";
        public const string PROPERTY_MONITOR_EVENT_WARNING = "sharepoint.farm.monitor.event.warning.enabled";
        public const string PROPERTY_MONITOR_EVENT_INFO = "sharepoint.farm.monitor.event.information.enabled";

        public const string MONITOR_EVENT_TRUE = "true";
        public const string MONITOR_EVENT_FALSE = "false";
        public const string MONITOR_EVENT_ERROR_DEFAULT = "true";
        public const string MONITOR_EVENT_WARNING_DEFAULT = "true";
        public const string MONITOR_EVENT_INFO_DEFAULT = "false";

        /// <summary>
        /// The service attribute takes one of the VALUE_ATTR_PERFMON_OBJECT_SERVICE_* strings
        /// below, and hasInstances takes one of the two VALUE_ATTR_PERFMON_OBJECT_HASINSTANCES_*
        /// strings.
        /// </summary>
        public const string TAG_PERFMON_VERSION_NAME = "SPVersion";
        public const string TAG_PERFMON_OBJECT_NAME = "SPPerfMonObject";

        public const string ATTR_PERFMON_OBJECT_NAME = "name";
        public const string ATTR_PERFMON_OBJECT_SERVICE = "service";
        public const string ATTR_PERFMON_OBJECT_HASINSTANCES = "hasInstances";
        public const string ATTR_PERFMON_VERSION_MAJOR_VALUE = "major";

        public const string TAG_PERFMON_COUNTER_NAME = "SPPerfMonCounter";
        public const string ATTR_PERFMON_COUNTER_LEVEL = "level";

        /// <summary>
        /// These values share their text with the middle segment of the matching
        /// PROPERTY_MONITOR_LEVEL_* key, so the two sets have to be changed together.
        /// </summary>
        public const string VALUE_ATTR_PERFMON_OBJECT_SERVICE_EXCEL = "excel";
        public const string VALUE_ATTR_PERFMON_OBJECT_SERVICE_FORM = "form";
        public const string VALUE_ATTR_PERFMON_OBJECT_SERVICE_SINGLESIGNON = "singlesignon";
        public const string VALUE_ATTR_PERFMON_OBJECT_SERVICE_CACHE = "cache";
        public const string VALUE_ATTR_PERFMON_OBJECT_SERVICE_SEARCHINDEXCRAWLER = "searchindexcrawler";
        public const string VALUE_ATTR_PERFMON_OBJECT_SERVICE_WEBSERVICE = "webapplication";

        public const string VALUE_ATTR_PERFMON_OBJECT_HASINSTANCES_TRUE = "true";
        public const string VALUE_ATTR_PERFMON_OBJECT_HASINSTANCES_FALSE = "false";

        public const string CATEGORY_NOT_EXIST_MSG = "Category does not exist.";

        /// <summary>
        /// Display names per major version. The 14 and 15 sets hold identical text. Version 12
        /// differs in the search, search description, sign-on, web application and database names,
        /// while the forms and Excel names are the same in all three.
        /// </summary>
        public const string SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_12 = "Office SharePoint Server Search";
        public const string SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_DESC_12 = "Index content and/or serve search queries";
        public const string SERVICE_TYPE_SINGLE_SIGN_ON_SERVICE_12 = "Single Sign-on Service";
        public const string SERVICE_TYPE_FORMS_SERVICE_12 = "Forms Service";
        public const string SERVICE_TYPE_EXCEL_CALCULATION_SERVICS_12 = "Excel Calculation Services";
        public const string SERVICE_TYPE_WEB_APPLICATION_SERVICE_12 = "Windows SharePoint Services Web Application";
        public const string SERVICE_TYPE_DATABASE_SERVICE_12 = "Windows SharePoint Services Database"; 

        public const string SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_14 = "SharePoint Server Search";
        public const string SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_DESC_14 = "Index content and serve search queries";
        public const string SERVICE_TYPE_SINGLE_SIGN_ON_SERVICE_14 = "Secure Store Service";
        public const string SERVICE_TYPE_FORMS_SERVICE_14 = "Forms Service";
        public const string SERVICE_TYPE_EXCEL_CALCULATION_SERVICS_14 = "Excel Calculation Services";
        public const string SERVICE_TYPE_WEB_APPLICATION_SERVICE_14 = "Microsoft SharePoint Foundation Web Application";
        public const string SERVICE_TYPE_DATABASE_SERVICE_14 = "Microsoft SharePoint Foundation Database"; 

        public const string SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_15 = "SharePoint Server Search";
        public const string SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_DESC_15 = "Index content and serve search queries";
        public const string SERVICE_TYPE_SINGLE_SIGN_ON_SERVICE_15 = "Secure Store Service";
        public const string SERVICE_TYPE_FORMS_SERVICE_15 = "Forms Service";
        public const string SERVICE_TYPE_EXCEL_CALCULATION_SERVICS_15 = "Excel Calculation Services";
        public const string SERVICE_TYPE_WEB_APPLICATION_SERVICE_15 = "Microsoft SharePoint Foundation Web Application";
        public const string SERVICE_TYPE_DATABASE_SERVICE_15 = "Microsoft SharePoint Foundation Database"; 


        /// <summary>
        /// Switches on the stored BUILD_VERSION, not on MajorVersion, so the result reflects the
        /// last farm read. Example: BUILD_VERSION 14 gives "SharePoint Server Search", while 16
        /// logs an error and gives "Office SharePoint Server Search".
        /// </summary>
        public static string SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH
        {
            get
            {

                switch (BUILD_VERSION)
                {
                    case SHAREPOINT_MAJOR_VERSION_2007: return SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_12;
                    case SHAREPOINT_MAJOR_VERSION_2010: return SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_14;
                    case SHAREPOINT_MAJOR_VERSION_2013: return SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_15;
                    default: IntroscopeLog.Logger.error(module, "Sharepoint Version Not Found Default 12");
                             return SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_12; // DEFAULT 2007
                }
            }
        }


        /// <summary>
        /// Version 12 gives "Index content and/or serve search queries"; 14 and 15 both give "Index
        /// content and serve search queries".
        /// </summary>
        public static string SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_DESC
        {
            get
            {

                switch (BUILD_VERSION)
                {
                    case SHAREPOINT_MAJOR_VERSION_2007: return SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_DESC_12;
                    case SHAREPOINT_MAJOR_VERSION_2010: return SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_DESC_14;
                    case SHAREPOINT_MAJOR_VERSION_2013: return SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_DESC_15;

                    default: IntroscopeLog.Logger.error("SPMonitorConstants: Sharepoint Version Not Found Default 12");
                             return SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_DESC_12; // DEFAULT 2007
                }
            }
        }

        /// <summary>
        /// Version 12 gives "Single Sign-on Service"; 14 and 15 both give "Secure Store Service".
        /// </summary>
        public static string SERVICE_TYPE_SINGLE_SIGN_ON_SERVICE
        {
            get
            {

                switch (BUILD_VERSION)
                {
                    case SHAREPOINT_MAJOR_VERSION_2007: return SERVICE_TYPE_SINGLE_SIGN_ON_SERVICE_12;
                    case SHAREPOINT_MAJOR_VERSION_2010: return SERVICE_TYPE_SINGLE_SIGN_ON_SERVICE_14;
                    case SHAREPOINT_MAJOR_VERSION_2013: return SERVICE_TYPE_SINGLE_SIGN_ON_SERVICE_15;

                    default: IntroscopeLog.Logger.error("SPMonitorConstants: Sharepoint Version Not Found Default 12");
                             return SERVICE_TYPE_SINGLE_SIGN_ON_SERVICE_12; // DEFAULT 2007
                }
            }
        }

        /// <summary>
        /// All three versions carry "Forms Service", so an unknown version still returns the right
        /// text here and differs only by the logged error.
        /// </summary>
        public static string SERVICE_TYPE_FORMS_SERVICE
        {
            get
            {

                switch (BUILD_VERSION)
                {
                    case SHAREPOINT_MAJOR_VERSION_2007: return SERVICE_TYPE_FORMS_SERVICE_12;
                    case SHAREPOINT_MAJOR_VERSION_2010: return SERVICE_TYPE_FORMS_SERVICE_14;
                    case SHAREPOINT_MAJOR_VERSION_2013: return SERVICE_TYPE_FORMS_SERVICE_15;

                    default: IntroscopeLog.Logger.error("SPMonitorConstants: Sharepoint Version Not Found Default 12");
                        return SERVICE_TYPE_FORMS_SERVICE_12; // DEFAULT 2007
                }

            }
        }

        public static string SERVICE_TYPE_EXCEL_CALCULATION_SERVICS
        {
            get
            {

                switch (BUILD_VERSION)
                {
                    case SHAREPOINT_MAJOR_VERSION_2007: return SERVICE_TYPE_EXCEL_CALCULATION_SERVICS_12;
                    case SHAREPOINT_MAJOR_VERSION_2010: return SERVICE_TYPE_EXCEL_CALCULATION_SERVICS_14;
                    case SHAREPOINT_MAJOR_VERSION_2013: return SERVICE_TYPE_EXCEL_CALCULATION_SERVICS_15;

                    default: IntroscopeLog.Logger.error("SPMonitorConstants: Sharepoint Version Not Found Default 12");
                        return SERVICE_TYPE_EXCEL_CALCULATION_SERVICS_12; // DEFAULT 2007
                }
            }
        }

        /// <summary>
        /// Version 12 gives "Windows SharePoint Services Database"; 14 and 15 give "Microsoft
        /// SharePoint Foundation Database".
        /// </summary>
        public static string SERVICE_TYPE_DATABASE_SERVICE
        {
            get
            {

                switch (BUILD_VERSION)
                {
                    case SHAREPOINT_MAJOR_VERSION_2007: return SERVICE_TYPE_DATABASE_SERVICE_12;
                    case SHAREPOINT_MAJOR_VERSION_2010: return SERVICE_TYPE_DATABASE_SERVICE_14;
                    case SHAREPOINT_MAJOR_VERSION_2013: return SERVICE_TYPE_DATABASE_SERVICE_15;

                    default: IntroscopeLog.Logger.error("SPMonitorConstants: Sharepoint Version Not Found Default 12");
                        return SERVICE_TYPE_DATABASE_SERVICE_12; // DEFAULT 2007
                }
            }
        }

        /// <summary>
        /// Version 12 gives "Windows SharePoint Services Web Application"; 14 and 15 give
        /// "Microsoft SharePoint Foundation Web Application".
        /// </summary>
        public static string SERVICE_TYPE_WEB_APPLICATION_SERVICE
        {
            get
            {

                switch (BUILD_VERSION)
                {
                    case SHAREPOINT_MAJOR_VERSION_2007: return SERVICE_TYPE_WEB_APPLICATION_SERVICE_12;
                    case SHAREPOINT_MAJOR_VERSION_2010: return SERVICE_TYPE_WEB_APPLICATION_SERVICE_14;
                    case SHAREPOINT_MAJOR_VERSION_2013: return SERVICE_TYPE_WEB_APPLICATION_SERVICE_15;

                    default: IntroscopeLog.Logger.error("SPMonitorConstants: Sharepoint Version Not Found Default 12");
                             return SERVICE_TYPE_WEB_APPLICATION_SERVICE_12; // DEFAULT 2007
                }
            }
        }

        /// <summary>
        /// Reads the farm's major build number and, as a side effect, writes it into BUILD_VERSION,
        /// so every read of this property refreshes the value the SERVICE_TYPE_* properties switch
        /// on. Any exception from the farm lookup is caught, sets 12 and logs. Because the
        /// exception is not propagated, type initialization cannot fail with a
        /// TypeInitializationException here.
        /// </summary>
        public static int MajorVersion
        {
            get
            {
                try
                {
                    BUILD_VERSION = SPFarm.Local.BuildVersion.Major;
                }
                    catch(Exception e) {
                        BUILD_VERSION = SHAREPOINT_MAJOR_VERSION_2007;
                        IntroscopeLog.Logger.error(module, "Exception while reading the farm version. Considering version 12 as default");
                    }

                return BUILD_VERSION;
            }
        }

        /// <summary>
        /// The getter assigns this same field before returning, and the returned value is then
        /// stored again, so both writes agree. As a public mutable static, any assignment to it
        /// changes what every SERVICE_TYPE_* property returns.
        /// </summary>
        public static int BUILD_VERSION = MajorVersion;

        /// <summary>
        /// Path segments are separated by "|" and a metric name follows ":", as in the composed
        /// values below.
        /// </summary>
        public const string METRIC_PATH_DELIMETER = "|";

        public const string METRIC_NAME_DELIMETER = ":";

        /// <summary>
        /// Evaluates to "SharePoint Monitor|", ending in the delimiter.
        /// </summary>
        public const string METRIC_PATH_ROOT = "SharePoint Monitor" + METRIC_PATH_DELIMETER;

        public const string EVENT_TYPE_ERROR = "Error";
        public const string EVENT_TYPE_WARNING = "Warning";
        public const string EVENT_TYPE_INFORMATION = "Information";

        private const string METRIC_PATH_APPLICATION_EVENTS = METRIC_PATH_DELIMETER + "Application Events";

        /// <summary>
        /// Evaluates to "|Application Events:Error Count"; the warning and information counts
        /// differ only in the final word.
        /// </summary>
        public const string METRIC_NAME_APPLICATION_EVENTS_ERROR_COUNT = METRIC_PATH_APPLICATION_EVENTS + METRIC_NAME_DELIMETER
                                                                        + "Error Count";

        public const string METRIC_NAME_APPLICATION_EVENTS_WARNING_COUNT = METRIC_PATH_APPLICATION_EVENTS + METRIC_NAME_DELIMETER
                                                                        + "Warning Count";

        public const string METRIC_NAME_APPLICATION_EVENTS_INFORMATION_COUNT = METRIC_PATH_APPLICATION_EVENTS + METRIC_NAME_DELIMETER
                                                                        + "Information Count";

        #region Service Status Constants

        /// <summary>
        /// Each service path begins with the delimiter; for example METRIC_PATH_SERVICE_EXCEL is
        /// "|Services|Excel".
        /// </summary>
        private const string METRIC_PATH_SERVICE = METRIC_PATH_DELIMETER + "Services";
        private const string METRIC_PATH_SERVICE_EXCEL = METRIC_PATH_DELIMETER + "Services" + METRIC_PATH_DELIMETER + "Excel";
        private const string METRIC_PATH_SERVICE_FORM = METRIC_PATH_DELIMETER + "Services" + METRIC_PATH_DELIMETER + "Form";
        private const string METRIC_PATH_SERVICE_SSO = METRIC_PATH_DELIMETER + "Services" + METRIC_PATH_DELIMETER + "Single Sign-on";
        private const string METRIC_PATH_SERVICE_CACHE = METRIC_PATH_DELIMETER + "Services" + METRIC_PATH_DELIMETER + "Cache";
        private const string METRIC_PATH_SERVICE_SEARCH = METRIC_PATH_DELIMETER + "Services" + METRIC_PATH_DELIMETER + "Search";
        private const string METRIC_PATH_SERVICE_WEBSERVICE = METRIC_PATH_DELIMETER + "Services" + METRIC_PATH_DELIMETER + "Web Application";

        /// <summary>
        /// Appended to a service path to complete a metric name: "|Services|Excel" plus ":Status"
        /// gives "|Services|Excel:Status", and plus ":Status Value" gives "|Services|Excel:Status
        /// Value".
        /// </summary>
        private const string METRIC_NAME_SERVICE_STATUS = METRIC_NAME_DELIMETER + "Status";
        private const string METRIC_NAME_SERVICE_STATUS_VALUE = METRIC_NAME_DELIMETER + "Status Value";

        /// <summary>
        /// Status text and numeric value come in pairs, "Online" with "1" and "Disabled" with "0";
        /// "SKIP" has no numeric partner.
        /// </summary>
        public const string METRIC_VALUE_SERVICE_STATUS_ONLINE = "Online";
        public const string METRIC_VALUE_SERVICE_STATUS_VALUE_ONLINE = "1";
        public const string METRIC_VALUE_SERVICE_STATUS_DISABLED = "Disabled";
        public const string METRIC_VALUE_SERVICE_STATUS_VALUE_DISABLED = "0";
        public const string METRIC_VALUE_SERVICE_STATUS_SKIP = "SKIP";

        public const string METRIC_PATH_SERVICE_EXCEL_STATUS = METRIC_PATH_SERVICE_EXCEL + METRIC_NAME_SERVICE_STATUS;
        public const string METRIC_PATH_SERVICE_FORM_STATUS = METRIC_PATH_SERVICE_FORM + METRIC_NAME_SERVICE_STATUS;
        public const string METRIC_PATH_SERVICE_SSO_STATUS = METRIC_PATH_SERVICE_SSO + METRIC_NAME_SERVICE_STATUS;
        public const string METRIC_PATH_SERVICE_CACHE_STATUS = METRIC_PATH_SERVICE_CACHE + METRIC_NAME_SERVICE_STATUS;
        public const string METRIC_PATH_SERVICE_SEARCH_STATUS = METRIC_PATH_SERVICE_SEARCH + METRIC_NAME_SERVICE_STATUS;
        public const string METRIC_PATH_SERVICE_WEBSERVICE_STATUS = METRIC_PATH_SERVICE_WEBSERVICE + METRIC_NAME_SERVICE_STATUS;

        public const string METRIC_PATH_SERVICE_EXCEL_STATUS_VALUE = METRIC_PATH_SERVICE_EXCEL + METRIC_NAME_SERVICE_STATUS_VALUE;
        public const string METRIC_PATH_SERVICE_FORM_STATUS_VALUE = METRIC_PATH_SERVICE_FORM + METRIC_NAME_SERVICE_STATUS_VALUE;
        public const string METRIC_PATH_SERVICE_SSO_STATUS_VALUE = METRIC_PATH_SERVICE_SSO + METRIC_NAME_SERVICE_STATUS_VALUE;
        public const string METRIC_PATH_SERVICE_CACHE_STATUS_VALUE = METRIC_PATH_SERVICE_CACHE + METRIC_NAME_SERVICE_STATUS_VALUE;
        public const string METRIC_PATH_SERVICE_SEARCH_STATUS_VALUE = METRIC_PATH_SERVICE_SEARCH + METRIC_NAME_SERVICE_STATUS_VALUE;
        public const string METRIC_PATH_SERVICE_WEBSERVICE_STATUS_VALUE = METRIC_PATH_SERVICE_WEBSERVICE + METRIC_NAME_SERVICE_STATUS_VALUE;

        #endregion

        #region Perfmon Counter Paths

        private const string METRIC_PATH_PERFMON = "";

        /// <summary>
        /// Each perfmon prefix ends with the delimiter so a counter name can follow directly, as in
        /// "|Services|Excel|" plus a counter. The segments repeat the status path text, so perfmon
        /// and status metrics for one service sit under the same "|Services|Excel" node.
        /// </summary>
        public const string METRIC_PATH_PERFMON_SSO = METRIC_PATH_DELIMETER + "Services" + METRIC_PATH_DELIMETER + "Single Sign-on" + METRIC_PATH_DELIMETER;
        public const string METRIC_PATH_PERFMON_EXCEL = METRIC_PATH_DELIMETER + "Services" + METRIC_PATH_DELIMETER + "Excel" + METRIC_PATH_DELIMETER;
        public const string METRIC_PATH_PERFMON_CACHE = METRIC_PATH_DELIMETER + "Services" + METRIC_PATH_DELIMETER + "Cache" + METRIC_PATH_DELIMETER;
        public const string METRIC_PATH_PERFMON_SEARCH = METRIC_PATH_DELIMETER + "Services" + METRIC_PATH_DELIMETER + "Search" + METRIC_PATH_DELIMETER;
        public const string METRIC_PATH_PERFMON_FORMS = METRIC_PATH_DELIMETER + "Services" + METRIC_PATH_DELIMETER + "Form" + METRIC_PATH_DELIMETER;
        public const string METRIC_PATH_PERFMON_WEB_SERVICE = METRIC_PATH_DELIMETER + "Services" + METRIC_PATH_DELIMETER + "Web Application" + METRIC_PATH_DELIMETER;

        #endregion Perfmon Counter Paths
    }

}
