/*
 * Tracks one farm service on one server: its reported status, the two status metrics sent for it,
 * and the perfmon categories whose metrics belong to it. CreateSPService builds an instance from
 * the monitor-level configuration, adding one category per configured perfmon object that yields
 * one. A caller sets the status with SetServiceStatus and then calls Update. Update sends the
 * status metrics, refreshes categories only while the status is "Online", removes category metrics
 * once after a switch to "Disabled", and then resets the status to RESET. An Update with no new
 * SetServiceStatus in between therefore clears all reporting for the service.
 */
using System;
using System.Collections.Generic;
using System.Text;

using com.melsabex.util.feedback;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;
using com.melsabex.powerpack.SharePoint.agent.monitor.perfmon;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.farmservices
{
    sealed class SPService
    {
        private static Module module = new Module("SPService");
        /// <summary>
        /// Marker meaning no status has been set since the last conditional Update; it is also
        /// stored as the last status once such an Update runs.
        /// </summary>
        private static String STATUS_RESET = "RESET";
        /// <summary>
        /// Both maps are keyed by service type and give the suffix appended to the status metric
        /// paths. The constructor indexes both with serviceName, so an unknown name throws
        /// KeyNotFoundException there.
        /// </summary>
        private static Dictionary<String, String> serviceType_serviceStatusMetric_Map = null;
        private static Dictionary<String, String> serviceType_serviceStatusValueMetric_Map = null;

        private Dictionary<String, SPPerfmonCategory> categories = null;
        private String serviceName = null;
        private String serviceStatus = "Online";
        /// <summary>
        /// Replaced by "1" or "0" on the first SetServiceStatus.
        /// </summary>
        private String serviceStatusValue = STATUS_RESET;
        private String lastServiceStatus = "Online";
        /// <summary>
        /// Set by SetServiceStatus when the status changes. switchedOff is used once by
        /// UpdateConditionally and then cleared; switchedOn is only cleared.
        /// </summary>
        private Boolean switchedOn = false;
        private Boolean switchedOff = false;
        private String metricStatus = String.Empty;
        private String metricStatusValue = String.Empty;
        private String serverName = String.Empty;

        static SPService()
        {
            PrepareMap();
        }

        public SPService(String serverName, String serviceName)
        {
            this.serviceName = serviceName;
            this.serverName = serverName;
            categories = new Dictionary<String, SPPerfmonCategory>();
            // With farm "F", server "S" and service "cache" this gives "SharePoint
            // Monitor|F|S|Services|Cache:Status". The farm name is read once, here.
            metricStatus = new StringBuilder("SharePoint Monitor|").Append(FarmService.farmName).Append("|").Append(serverName).Append(serviceType_serviceStatusMetric_Map[serviceName]).ToString();
            metricStatusValue = new StringBuilder("SharePoint Monitor|").Append(FarmService.farmName).Append("|").Append(serverName).Append(serviceType_serviceStatusValueMetric_Map[serviceName]).ToString();
        }

        public void SetServiceStatus(String status)
        {
            // A change is flagged only if the previous status differs and was not RESET. For
            // example, "Online" then "Disabled" sets switchedOff, and any other change sets
            // switchedOn. After an Update that found no status, lastServiceStatus is RESET, so the
            // next change is not flagged.
            if (!lastServiceStatus.Equals(status) && lastServiceStatus != STATUS_RESET)
            {
                if (status == "Disabled")
                {
                    switchedOff = true;
                }
                else
                {
                    switchedOn = true;
                }
            }
            serviceStatus = status;
            // Only an exact "Online" gives "1"; every other status, "SKIP" included, gives "0".
            serviceStatusValue = "Online".Equals(serviceStatus) ? "1" : "0";
        }

        public String GetServiceName()
        {
            return serviceName;
        }

        public void AddPerfmonCategory(SPPerfmonCategory category)
        {
            // Keyed by category name; Dictionary.Add throws ArgumentException on a duplicate name.
            categories.Add(category.GetCategoryName(), category);
        }

        public SPPerfmonCategory GetPerfmonCategory(String category)
        {
            // Throws KeyNotFoundException if no category has that name.
            return categories[category];
        }

        public List<SPPerfmonCategory> GetPerfmonCategories()
        {
            // Returns a copy, so callers can iterate while the dictionary itself is changed.
            return new List<SPPerfmonCategory>(categories.Values);
        }

        /// <summary>
        /// Removes both status metrics, clears every category and empties the dictionary. Later
        /// Updates then have no categories to refresh. Always returns true.
        /// </summary>
        public Boolean Clear()
        {
            if (IntroscopeLog.Logger.isDebugEnabled())
                IntroscopeLog.Logger.debug(module, "Clearing service metric reporting for server: " + serverName + ", service: " + serviceName);

            MetricUtil.RemoveMetric(metricStatus);
            MetricUtil.RemoveMetric(metricStatusValue);

            List<SPPerfmonCategory> categoryList = GetPerfmonCategories();
            foreach (SPPerfmonCategory category in categoryList)
            {
                category.Clear();
            }
            categories.Clear();
            return true;
        }

        /// <summary>
        /// Unlike Clear, leaves the status metrics and keeps the categories registered, so a later
        /// "Online" Update reports them again. Returns true even if some removals failed.
        /// </summary>
        public Boolean Remove()
        {
            if (IntroscopeLog.Logger.isDebugEnabled())
                IntroscopeLog.Logger.debug(module, "Removing all perfmon category metric for service reporting for server: " + serverName + ", service: " + serviceName);

            List<SPPerfmonCategory> categoryList = GetPerfmonCategories();
            foreach (SPPerfmonCategory category in categoryList)
            {
                try
                {
                    category.Remove();
                }
                catch (Exception)
                {
                    // removal failures of a single category are ignored
                }
            }
            return true;
        }

        public void Update()
        {
            // "SKIP" refreshes the categories without sending status metrics and without resetting
            // the status, so the next Update sees "SKIP" again.
            if (serviceStatus == "SKIP")
            {
                UpdateUnconditionally();
            }
            else
            {
                UpdateConditionally();
            }
        }

        private void UpdateUnconditionally()
        {
            List<SPPerfmonCategory> categoryList = new List<SPPerfmonCategory>(categories.Values);
            foreach (SPPerfmonCategory category in categoryList)
            {
                category.Update();
            }
        }

        private void UpdateConditionally()
        {
            // No SetServiceStatus call since the previous Update.
            if (serviceStatus == STATUS_RESET)
            {
                Clear();
            }
            else
            {
                if (IntroscopeLog.Logger.isDebugEnabled())
                {
                    IntroscopeLog.Logger.debug(module, "Sending service status metric: " + metricStatus + ", value: " + serviceStatus);
                    IntroscopeLog.Logger.debug(module, "Sending service status value metric: " + metricStatusValue + ", value: " + serviceStatusValue);
                }
                MetricUtil.sendStringMetric(metricStatus, serviceStatus);
                MetricUtil.sendNumericMetric(metricStatusValue, serviceStatusValue);

                // Categories are refreshed only while Online. Any other status stops their
                // updates, and the metrics are removed only on the first Update after a switch to
                // "Disabled".
                if (serviceStatus == "Online")
                {
                    List<SPPerfmonCategory> categoryList = new List<SPPerfmonCategory>(categories.Values);
                    foreach (SPPerfmonCategory category in categoryList)
                    {
                        category.Update();
                    }
                    switchedOn = false;
                }
                else if (switchedOff)
                {
                    Remove();
                    switchedOff = false;
                }
            }
            lastServiceStatus = serviceStatus;
            // Forces the caller to set the status again before the next Update; otherwise that
            // Update takes the Clear branch.
            serviceStatus = STATUS_RESET;
        }

        /// <summary>
        /// Returns null when the service has no monitor-level configuration. Perfmon objects for
        /// which no category is created are skipped.
        /// </summary>
        public static SPService CreateSPService(String serverName, String serviceName)
        {
            SPService spService = null;
            SPPerfmonService perfmonService = SPMonitorLevelManager.GetInstance().GetService(serviceName);

            if (perfmonService != null)
            {
                spService = new SPService(serverName, serviceName);
                List<SPPerfmonObject> perfmonObjects = perfmonService.GetAllPerfmonObjects();
                if (perfmonObjects != null)
                {
                    foreach (SPPerfmonObject perfmonObject in perfmonObjects)
                    {
                        SPPerfmonCategory category = SPPerfmonCategory.CreateSPPerfmonCategory(serverName, perfmonObject);
                        if (category != null)
                        {
                            spService.AddPerfmonCategory(category);
                        }
                    }
                }
            }
            return spService;
        }

        /// <summary>
        /// The two maps must hold the same keys, because the constructor looks a service up in
        /// both.
        /// </summary>
        private static void PrepareMap()
        {
            serviceType_serviceStatusMetric_Map = new Dictionary<String, String>();
            serviceType_serviceStatusValueMetric_Map = new Dictionary<String, String>();

            serviceType_serviceStatusMetric_Map.Add("cache", "|Services|Cache:Status");
            serviceType_serviceStatusMetric_Map.Add("searchindexcrawler", "|Services|Search:Status");
            serviceType_serviceStatusMetric_Map.Add("singlesignon", "|Services|Single Sign-on:Status");
            serviceType_serviceStatusMetric_Map.Add("form", "|Services|Form:Status");
            serviceType_serviceStatusMetric_Map.Add("excel", "|Services|Excel:Status");
            serviceType_serviceStatusMetric_Map.Add("webapplication", "|Services|Web Application:Status");

            serviceType_serviceStatusValueMetric_Map.Add("cache", "|Services|Cache:Status Value");
            serviceType_serviceStatusValueMetric_Map.Add("searchindexcrawler", "|Services|Search:Status Value");
            serviceType_serviceStatusValueMetric_Map.Add("singlesignon", "|Services|Single Sign-on:Status Value");
            serviceType_serviceStatusValueMetric_Map.Add("form", "|Services|Form:Status Value");
            serviceType_serviceStatusValueMetric_Map.Add("excel", "|Services|Excel:Status Value");
            serviceType_serviceStatusValueMetric_Map.Add("webapplication", "|Services|Web Application:Status Value");
        }
    }
}
