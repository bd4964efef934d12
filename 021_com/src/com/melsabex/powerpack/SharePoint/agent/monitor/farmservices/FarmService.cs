/*
 * Runs a background poll that, on each cycle, builds a snapshot of which servers in the local
 * SharePoint farm host the monitored services and what state each is in, then reconciles that
 * snapshot with the SPServer objects it keeps per server. Start queues ThreadFunction once. Each
 * loop adds form and cache entries found through performance counter categories
 * (AddDefaultServices), adds the farm's search, single sign-on, Excel and web application services
 * (GetFarmServicesSnapshot), creates, updates or clears SPServer objects (ProcessOnFarmSnapshot),
 * and calls Update on every tracked server. The snapshot maps a server name to a map from agent
 * service name to ServiceDetails. farmSetup keeps the tracked servers between cycles and is used
 * only by the polling thread, and each category check first clears the framework's category cache
 * by reflection so that it sees the server's current state.
 */
using System;
using System.Collections.Generic;
using com.melsabex.powerpack.SharePoint.agent.monitor.discovery;
using com.melsabex.powerpack.SharePoint.agent.monitor.perfmon;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;
using com.melsabex.util.feedback;
using Module = com.melsabex.util.feedback.Module;
using Microsoft.SharePoint.Administration;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.farmservices
{
    /// <summary>
    /// Thread that runs in back ground and repeatedly polls the status of the farm services
    /// and keeps the per-server metrics up to date.
    /// To use it, call:
    /// 
    /// FarmService.Start(); 
    /// 
    /// </summary>
    internal sealed class FarmService
    {
        #region Members

        /// <summary>
        /// Module tag passed to every log call made by this class.
        /// </summary>
        static Module module = new Module("FarmService");
        /// <summary>
        /// Set under lok by Start once the work item is queued and never reset, so the polling
        /// thread is queued at most once per process.
        /// </summary>
        static bool started = false;
        static object lok = new object();
        static FarmDetails fd = null;
        /// <summary>
        /// Supplies the monitor levels and the poll interval; its values are read again on every
        /// poll.
        /// </summary>
        static SPProperties spProps = SPProperties.GetInstance();
        /// <summary>
        /// Overwritten with the local farm's display name on every poll by GetFarmServicesSnapshot;
        /// it stays empty until the first poll reaches that point.
        /// </summary>
        public static string farmName = string.Empty;
        /// <summary>
        /// Tracked servers, keyed the same way as the snapshot. Entries are added by
        /// ProcessNewServers and removed by ProcessRemovedServers, so after a pass it holds every
        /// snapshot server for which an SPServer could be created.
        /// </summary>
        private Dictionary<string, SPServer> farmSetup = new Dictionary<string, SPServer>();
        /// <summary>
        /// Set by the static constructor from the first single sign-on perfmon object, then
        /// overwritten during polls with each object name that is tried.
        /// </summary>
        private static string ssoPerfmonCategoryName = null;
        /// <summary>
        /// Stays null when there is no form service or it has no perfmon object; HasPerfmonCategory
        /// then returns false, so no form entries are ever added.
        /// </summary>
        private static string formPerfmonCategoryName = null;
        /// <summary>
        /// Same as the form name, for cache entries: null here means AddCacheServices adds nothing.
        /// </summary>
        private static string cachePerfmonCategoryName = null;

        #endregion

        #region Initializer

        /// <summary>
        /// Runs once, before FarmService is first used. It resolves the category names that later
        /// checks need and loads the reflected cache-clearing method.
        /// </summary>
        static FarmService()
        {
            SPMonitorLevelManager monitorLevelMgr = SPMonitorLevelManager.GetInstance();

            SPPerfmonService formSvc = monitorLevelMgr.GetService("form");
            if (formSvc != null)
            {
                List<SPPerfmonObject> perfmonObjs = formSvc.GetAllPerfmonObjects();
                if (perfmonObjs != null && perfmonObjs.Count > 0)
                {
                    // Only the first perfmon object of the form service is used; any others are
                    // ignored.
                    SPPerfmonObject perfmonObj = perfmonObjs[0];
                    formPerfmonCategoryName = perfmonObj.GetPerfmonObjectName();
                }
            }

            SPPerfmonService cacheSvc = monitorLevelMgr.GetService("cache");
            if (cacheSvc != null)
            {
                List<SPPerfmonObject> perfmonObjs = cacheSvc.GetAllPerfmonObjects();
                if (perfmonObjs != null && perfmonObjs.Count > 0)
                {
                    SPPerfmonObject perfmonObj = perfmonObjs[0];
                    cachePerfmonCategoryName = perfmonObj.GetPerfmonObjectName();
                }
            }

            SPPerfmonService ssoSvc = monitorLevelMgr.GetService("singlesignon");
            if (ssoSvc != null)
            {
                List<SPPerfmonObject> perfmonObjs = ssoSvc.GetAllPerfmonObjects();
                if (perfmonObjs != null && perfmonObjs.Count > 0)
                {
                    SPPerfmonObject perfmonObj = perfmonObjs[0];
                    ssoPerfmonCategoryName = perfmonObj.GetPerfmonObjectName();
                }
            }
            // Static field initializers, including method_CloseAllTables = null, run before this
            // constructor body, so the value LoadMethod assigns here is not overwritten.
            LoadMethod();
        }
        #endregion

        #region Methods

        /// <summary>
        /// The non-public static CloseAllTables method of System.Diagnostics.PerformanceCounterLib;
        /// it stays null if the lookup fails.
        /// </summary>
        private static MethodInfo method_CloseAllTables = null;

        private static void LoadMethod()
        {
            try
            {
                // Loads the assembly that defines PerformanceCounterCategory, which is where the
                // internal PerformanceCounterLib type is looked up.
                Assembly thisAsm = Assembly.GetAssembly(typeof(PerformanceCounterCategory));

                // If the type is not found, GetType returns null and the GetMethod call throws.
                // The empty catch swallows that, and the field stays null.
                Type asmType = thisAsm.GetType("System.Diagnostics.PerformanceCounterLib");
                method_CloseAllTables = asmType.GetMethod("CloseAllTables", BindingFlags.Static | BindingFlags.NonPublic);
            }
            catch (Exception ex) { }
        }


        /// <summary>
        /// Starts the farm service thread once; later calls do nothing.
        /// </summary>
        public static bool Start()
        {
            // Double-checked test: the outer check skips the lock once the thread is started, and
            // the inner check under lok keeps two concurrent first callers from both queueing the
            // thread.
            if (!started)
            {
                lock (lok)
                {
                    if (!started)
                    {
                        if (IntroscopeLog.Logger.isDebugEnabled())
                            IntroscopeLog.Logger.debug(module, "Starting the farm service thread");

                        fd = FarmDetails.GetInstance();

                        // Start thread that periodically reports server information
                        ThreadPool.QueueUserWorkItem(new WaitCallback(new FarmService().ThreadFunction));
                        // The flag is set only after QueueUserWorkItem returns, so if queueing
                        // throws it stays false and a later call tries again.
                        started = true;
                    }
                }
            }

            // Returns true on the first successful call and on every call after it.
            return started;
        }

        /// <summary>
        /// This thread gets metric details related to farm services (form, cache, and single sign-on).
        /// </summary>
        /// <param name="obj"></param>
        private void ThreadFunction(Object obj)
        {
            // This loop never exits. Each pass builds a fresh snapshot, so a service that has left
            // the farm simply drops out of the next one.
            while (true)
            {
                // The order of steps matters. AddDefaultServices creates the snapshot and
                // GetFarmServicesSnapshot adds to it. Reconciliation needs the complete snapshot,
                // and Update runs only once farmSetup matches it.
                try
                {
                    // Method to add default services (form and cache) to farm snapshot.
                    Dictionary<string, Dictionary<string, ServiceDetails>> farmSnapShot = this.AddDefaultServices();

                    // Get farm services details
                    farmSnapShot = GetFarmServicesSnapshot(farmSnapShot);
                    // Compare and process on service snapshot
                    ProcessOnFarmSnapshot(farmSnapShot);
                    // Call SPServer Update() method
                    this.Update();
                }
                catch (Exception ex)
                {
                    // A failure anywhere in a pass, such as a duplicate key Add or a failed
                    // SharePoint call, is logged and ends that pass. Changes already made to
                    // farmSetup are kept, and the loop still sleeps and polls again.
                    IntroscopeLog.Logger.error(module, ex.Message, ex);
                }

                // Put this thread to sleep so that we can poll again after the specified interval has elapsed
                try
                {
                    if (IntroscopeLog.Logger.isDebugEnabled())
                        IntroscopeLog.Logger.debug(module, "Going to sleep for " + spProps.FARM_SERVICS_STATUS_POLL_INTERVAL_VALUE + " ms.");

                    // The interval, in milliseconds, is read again on every cycle; any exception
                    // around the sleep is swallowed so the loop keeps running.
                    Thread.Sleep(spProps.FARM_SERVICS_STATUS_POLL_INTERVAL_VALUE);
                    if (IntroscopeLog.Logger.isDebugEnabled())
                        IntroscopeLog.Logger.debug(module, "Came out of sleep.");
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// This method is going to check details regarding all farm services provide by sharepoint 
        /// and update map of each server with respective services and status.
        /// 
        /// Only following services are subjected to change
        /// OfficeSharePointServerSearch, SingleSignOnService, ExcelCalculationServices, WebApplicationService
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, Dictionary<string, ServiceDetails>> GetFarmServicesSnapshot(Dictionary<string, Dictionary<string, ServiceDetails>> farmSnapShot)
        {
            // Returns a new map instead of failing when no snapshot is passed in.
            if (farmSnapShot == null)
            {
                farmSnapShot = new Dictionary<string, Dictionary<string, ServiceDetails>>();
            }

            SPFarm farm = SPFarm.Local;
            farmName = farm.DisplayName;
            SPServiceCollection farmServices = farm.Services;

            // When true, the service matched a monitored type whose level is not "none", and its
            // instances are added to the snapshot.
            bool skipAdd = false;

            foreach (Microsoft.SharePoint.Administration.SPService serviceInstance in farmServices)
            {
                skipAdd = false;

                // Each service type matches at most one branch below. A type that is not listed,
                // or whose level is "none", leaves skipAdd false and agentServiceName null, so
                // that service is ignored.
                string serviceTypeName = serviceInstance.TypeName;
                string agentServiceName = null;

                // Pick only the services whose monitor level is not "none"
                if (SPMonitorConstants.SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH.Equals(serviceTypeName) &&
                    !"none".Equals(spProps.MONITOR_LEVEL_SEARCHINDEXCRAWLER_VALUE))
                {
                    skipAdd = true;
                    // agentServiceName becomes both the key in the server's service map and
                    // ServiceDetails.serviceName.
                    agentServiceName = "searchindexcrawler";
                }
                else if (SPMonitorConstants.SERVICE_TYPE_SINGLE_SIGN_ON_SERVICE.Equals(serviceTypeName) && !"none".Equals(spProps.MONITOR_LEVEL_SINGLESIGNON_VALUE))
                {
                    skipAdd = true;
                    agentServiceName = "singlesignon";
                }
                else if (SPMonitorConstants.SERVICE_TYPE_EXCEL_CALCULATION_SERVICS.Equals(serviceTypeName) && !"none".Equals(spProps.MONITOR_LEVEL_EXCEL_VALUE))
                {
                    skipAdd = true;
                    agentServiceName = "excel";
                }
                else if (SPMonitorConstants.SERVICE_TYPE_WEB_APPLICATION_SERVICE.Equals(serviceTypeName) && !"none".Equals(spProps.MONITOR_LEVEL_WEBSERVICE_VALUE))
                {
                    skipAdd = true;
                    agentServiceName = "webapplication";
                }
                
                if (skipAdd)
                {
                    // One SPServiceInstance for each server that hosts this service.
                    SPServiceInstanceDependencyCollection serviceInstances = serviceInstance.Instances;

                    foreach (SPServiceInstance instance in serviceInstances)
                    {
                        string serverName = instance.Server.Name;

                        // Uses the server's Address when its Name is null.
                        if (serverName == null)
                        {
                            serverName = instance.Server.Address;
                        }

                        Dictionary<string, ServiceDetails> serviceDetailsSnapshot = null;

                        // The server entry is created here, before the search description check
                        // below. A server whose instances are all skipped still appears with an
                        // empty service map, and ProcessOnFarmSnapshot counts it as present.
                        if (!farmSnapShot.ContainsKey(serverName))
                        {
                            serviceDetailsSnapshot = new Dictionary<string, ServiceDetails>();
                            farmSnapShot.Add(serverName, serviceDetailsSnapshot);
                        }

                        // Skip services that have no description and have the type name of
                        // "OfficeSharePointServerSearch" since this indicates that these
                        // services don't exist.
                        if (SPMonitorConstants.SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH.Equals(serviceTypeName))
                        {
                            // Only search instances whose Description equals
                            // SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_DESC are kept; a null
                            // or different description skips the instance.
                            String description = (String)instance.Description;

                            if (description == null || !description.Equals(SPMonitorConstants.SERVICE_TYPE_OFFICE_SHAREPOINT_SERVER_SEARCH_DESC))
                            {
                                continue;
                            }
                        }

                        // Set default status
                        String status = "Disabled";

                        if (agentServiceName == "singlesignon")
                        {
                            // An instance reported as Disabled keeps the status "Disabled".
                            if (instance.Status.ToString().Equals("Disabled"))
                            {
                                status = "Online".Equals(instance.Status.ToString()) ? "Online" : "Disabled";
                            }
                            else
                            {
                                // Use perfmon data to find the status of single sign-on service
                                SPMonitorLevelManager monitorLevelMgr = SPMonitorLevelManager.GetInstance();
                                // Otherwise the instance's own status is not used. Single sign-on
                                // counts as Online only when one of the service's perfmon
                                // categories exists on this server; for example, with objects X
                                // and Y where only Y exists, it becomes Online after Y is checked,
                                // and with neither it stays "Disabled".
                                SPPerfmonService ssoSvc = monitorLevelMgr.GetService("singlesignon");
                                if (ssoSvc != null)
                                {
                                    List<SPPerfmonObject> perfmonObjs = ssoSvc.GetAllPerfmonObjects();
                                    if (perfmonObjs != null && perfmonObjs.Count > 0)
                                    {
                                        // check each perfmon object
                                        foreach (SPPerfmonObject perfmonObj in perfmonObjs)
                                        {
                                            // Overwrites the shared static category name with the
                                            // name of the object being tried.
                                            ssoPerfmonCategoryName = perfmonObj.GetPerfmonObjectName();
                                            if (HasPerfmonCategory(serverName, ssoPerfmonCategoryName))
                                            {
                                                status = "Online";
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // For every other service, the status is "Online" only when the
                            // instance status text is exactly "Online"; any other state, such as
                            // Offline or Provisioning, maps to "Disabled".
                            status = "Online".Equals(instance.Status.ToString()) ? "Online" : "Disabled";
                        }

                        ServiceDetails serviceDetails = new ServiceDetails();
                        serviceDetails.serverName = serverName;
                        serviceDetails.serviceName = agentServiceName;
                        serviceDetails.serviceStatus = status;

                        // This is true here because the entry was ensured above. Add throws
                        // ArgumentException if this server already has an entry for
                        // agentServiceName, which ends the pass through ThreadFunction's catch.
                        if (farmSnapShot.ContainsKey(serverName))
                        {
                            serviceDetailsSnapshot = farmSnapShot[serverName];
                            serviceDetailsSnapshot.Add(agentServiceName, serviceDetails);
                        }
                    }
                }
            }
            // Returning farm snapshot
            return farmSnapShot;
        }

        /// <summary>
        /// Example: with farmSetup {A, B} and snapshot {B, C}, B is retained and updated, C is
        /// created, and A is cleared and removed. Retained servers are found before new ones are
        /// added, so C is not also updated. Each Get method returns null when it finds nothing,
        /// hence the null checks.
        /// </summary>
        private void ProcessOnFarmSnapshot(Dictionary<string, Dictionary<string, ServiceDetails>> farmSnapShot)
        {
            // Get Hashmap old and new server
            Dictionary<string, Dictionary<string, ServiceDetails>> oldSetup = GetRetainedServers(farmSnapShot);

            // Get old servers that are retained or already exist
            if (oldSetup != null)
            {
                ProcessRetainedServers(oldSetup);
            }

            Dictionary<string, Dictionary<string, ServiceDetails>> newServers = GetNewServers(farmSnapShot);

            if (newServers != null)
            {
                ProcessNewServers(newServers);
            }

            List<string> removedServers = GetRemovedServers(farmSnapShot);

            if (removedServers != null)
            {
                ProcessRemovedServers(removedServers);
            }
        }

        /// <summary>
        /// Copies the values into a list first, then calls Update once on each tracked SPServer
        /// after reconciliation.
        /// </summary>
        private void Update()
        {
            List<SPServer> serverList = new List<SPServer>(farmSetup.Values);

            foreach (SPServer server in serverList)
            {
                server.Update();
            }
        }

        /// <summary>
        /// Collects snapshot servers that are not yet in farmSetup, with their service maps;
        /// returns null when there are none.
        /// </summary>
        private Dictionary<string, Dictionary<string, ServiceDetails>> GetNewServers(Dictionary<string, Dictionary<string, ServiceDetails>> farmSnapShot)
        {
            Dictionary<string, Dictionary<string, ServiceDetails>> setup = null;

            List<string> serverList = new List<string>(farmSnapShot.Keys);

            foreach (string serverName in serverList)
            {
                if (!farmSetup.ContainsKey(serverName))
                {
                    IntroscopeLog.Logger.debug(module, "Server added in the farm: " + serverName);
                    if (setup == null)
                        setup = new Dictionary<string, Dictionary<string, ServiceDetails>>();

                    setup.Add(serverName, farmSnapShot[serverName]);

                }
            }

            return setup;
        }

        /// <summary>
        /// Collects names in farmSetup that are missing from this snapshot; returns null when there
        /// are none.
        /// </summary>
        private List<string> GetRemovedServers(Dictionary<string, Dictionary<string, ServiceDetails>> farmSnapShot)
        {
            List<string> setup = null;

            List<string> serverList = new List<string>(farmSetup.Keys);

            foreach (string serverName in serverList)
            {
                if (!farmSnapShot.ContainsKey(serverName))
                {
                    IntroscopeLog.Logger.debug(module, "Server removed from farm: " + serverName);
                    if (setup == null)
                        setup = new List<string>();

                    setup.Add(serverName);

                }
            }

            return setup;
        }

        /// <summary>
        /// Collects servers found in both farmSetup and the snapshot, each paired with its new
        /// service map from the snapshot; returns null when there are none.
        /// </summary>
        private Dictionary<string, Dictionary<string, ServiceDetails>> GetRetainedServers(Dictionary<string, Dictionary<string, ServiceDetails>> farmSnapShot)
        {
            Dictionary<string, Dictionary<string, ServiceDetails>> setup = null;

            List<string> serverList = new List<string>(farmSetup.Keys);

            foreach (string serverName in serverList)
            {
                if (farmSnapShot.ContainsKey(serverName))
                {
                    if (setup == null)
                        setup = new Dictionary<string, Dictionary<string, ServiceDetails>>();

                    setup.Add(serverName, farmSnapShot[serverName]);
                }
            }

            return setup;
        }

        /// <summary>
        /// If CreateSPServer returns null, the server is not tracked. It is then found as new again
        /// on the next poll, and creation is retried.
        /// </summary>
        private void ProcessNewServers(Dictionary<string, Dictionary<string, ServiceDetails>> servers)
        {
            List<string> serverNameList = new List<string>(servers.Keys);

            foreach (string serverName in serverNameList)
            {
                if (IntroscopeLog.Logger.isDebugEnabled())
                    IntroscopeLog.Logger.debug(module, "Metrics for server getting added for: " + serverName);

                Dictionary<string, ServiceDetails> serviceDetailsSnapshot = servers[serverName];

                List<ServiceDetails> serviceDetailsList = new List<ServiceDetails>(serviceDetailsSnapshot.Values);

                SPServer SPServerObj = SPServer.CreateSPServer(serverName, serviceDetailsList);

                if (SPServerObj != null)
                {
                    // The key is absent, because GetNewServers selected only names that farmSetup
                    // did not contain.
                    farmSetup.Add(serverName, SPServerObj);
                }
            }
        }

        private void ProcessRemovedServers(List<string> serverNames)
        {
            foreach (string serverName in serverNames)
            {
                if (IntroscopeLog.Logger.isDebugEnabled())
                    IntroscopeLog.Logger.debug(module, "Metrics for server getting removed for: " + serverName);

                // The lookup cannot miss, since these names were taken from farmSetup's own keys.
                SPServer SPServerObj = farmSetup[serverName];

                // Clear the server to remove the servers metric from the map
                SPServerObj.Clear();

                // Clear runs first, while the SPServer can still be reached through the map.
                farmSetup.Remove(serverName);
            }
        }

        /// <summary>
        /// Hands each retained server the service map from this poll, so services that were added,
        /// dropped or changed state reach its SPServer.
        /// </summary>
        private void ProcessRetainedServers(Dictionary<string, Dictionary<string, ServiceDetails>> servers)
        {
            List<string> serverNameList = new List<string>(servers.Keys);

            foreach (string serverName in serverNameList)
            {
                // Get the SPServer object for the server
                SPServer SPServerObj = farmSetup[serverName];
                // Get the list of service stored in the service snapshot for a server
                Dictionary<string, ServiceDetails> serverServices = servers[serverName];
                // Call update services list
                SPServerObj.UpdateServicesList(serverServices);
            }
        }

        #region Default Services

        /// <summary>
        ///  Method to add default services (form and cache) to farm snapshot.
        /// </summary>
        /// <returns></returns>
        private Dictionary<string, Dictionary<string, ServiceDetails>> AddDefaultServices()
        {
            // Cache entries are added before form entries, and a server can hold both, under the
            // distinct keys "cache" and "form".
            Dictionary<string, Dictionary<string, ServiceDetails>> farmSnapshot = new Dictionary<string, Dictionary<string, ServiceDetails>>();
            // The server list is read once and shared by both additions.
            SPServerCollection spServers = SPFarm.Local.Servers;
            farmSnapshot = this.AddCacheServices(farmSnapshot, spServers);
            farmSnapshot = this.AddFormServices(farmSnapshot, spServers);
            return farmSnapshot;
        }

        /// <summary>
        /// Method adds cache services to the farm snapshot, so the metrics gathering for declare server list dynamically.
        /// </summary>
        /// <param name="farmSnapshot"></param>
        /// <param name="spServers"></param>
        /// <returns></returns>
        private Dictionary<string, Dictionary<string, ServiceDetails>> AddCacheServices(Dictionary<string, Dictionary<string, ServiceDetails>> farmSnapshot, SPServerCollection spServers)
        {
            // Skipped entirely when the cache monitor level is "none".
            if (!"none".Equals(spProps.MONITOR_LEVEL_CACHE_VALUE))
            {
                if (spServers != null && spServers.Count > 0)
                {
                    foreach (Microsoft.SharePoint.Administration.SPServer spServer in spServers)
                    {
                        // Keyed by Address, while GetFarmServicesSnapshot keys by Name and falls
                        // back to Address; the two sources share a server entry only when these
                        // strings are equal.
                        String serverName = spServer.Address;
                        // A server gets a cache entry only when the cache category exists on it; a
                        // null category name gives false.
                        bool hasPerfCounter = this.HasPerfmonCategory(serverName, cachePerfmonCategoryName);
                        if (hasPerfCounter)
                        {
                            ServiceDetails serviceDetails = new ServiceDetails();
                            serviceDetails.serverName = serverName;
                            serviceDetails.serviceName = "cache";
                            // The status is the literal "SKIP", not a status read from the farm.
                            serviceDetails.serviceStatus = "SKIP";
                            Dictionary<string, ServiceDetails> serviceDetailsSnapshot = null;
                            // Reuses the server's map if it exists, otherwise creates it, so the
                            // form pass can add to the same map.
                            if (farmSnapshot.ContainsKey(serverName))
                            {
                                serviceDetailsSnapshot = farmSnapshot[serverName];
                            }
                            else
                            {
                                serviceDetailsSnapshot = new Dictionary<string, ServiceDetails>();
                                farmSnapshot.Add(serverName, serviceDetailsSnapshot);
                            }
                            // Add throws if this server already has a "cache" entry, for example
                            // when two farm servers share one address.
                            serviceDetailsSnapshot.Add(serviceDetails.serviceName, serviceDetails);
                        }
                    }
                }
            }
            return farmSnapshot;
        }

        /// <summary>
        /// Method adds form services to the farm snapshot, so the metrics gathering for declare server list dynamically.
        /// </summary>
        /// <param name="farmSnapshot"></param>
        /// <param name="spServers"></param>
        /// <returns></returns>
        private Dictionary<string, Dictionary<string, ServiceDetails>> AddFormServices(Dictionary<string, Dictionary<string, ServiceDetails>> farmSnapshot, SPServerCollection spServers)
        {
            // Same flow as AddCacheServices, with the form category and the "form" key, skipped
            // when the form level is "none".
            if (!"none".Equals(spProps.MONITOR_LEVEL_FORM_VALUE))
            {
                if (spServers != null && spServers.Count > 0)
                {
                    foreach (Microsoft.SharePoint.Administration.SPServer spServer in spServers)
                    {
                        String serverName = spServer.Address;
                        // A server gets a form entry only when the form category exists on it.
                        bool hasPerfCounter = this.HasPerfmonCategory(serverName, formPerfmonCategoryName);
                        if (hasPerfCounter)
                        {
                            ServiceDetails serviceDetails = new ServiceDetails();
                            serviceDetails.serverName = serverName;
                            serviceDetails.serviceName = "form";
                            serviceDetails.serviceStatus = "SKIP";
                            Dictionary<string, ServiceDetails> serviceDetailsSnapshot = null;
                            if (farmSnapshot.ContainsKey(serverName))
                            {
                                serviceDetailsSnapshot = farmSnapshot[serverName];
                            }
                            else
                            {
                                serviceDetailsSnapshot = new Dictionary<string, ServiceDetails>();
                                farmSnapshot.Add(serverName, serviceDetailsSnapshot);
                            }
                            serviceDetailsSnapshot.Add(serviceDetails.serviceName, serviceDetails);
                        }
                    }
                }
            }
            return farmSnapshot;
        }

        /// <summary>
        /// Returns true only when both arguments are non-null and the category exists on that
        /// machine. Any exception, such as an unreachable machine, returns false, so the server is
        /// treated as lacking the category.
        /// </summary>
        private bool HasPerfmonCategory(string serverName, string perfmonCategory)
        {
            if (perfmonCategory != null && serverName != null)
            {
                try
                {
                    // The return value is ignored, so the check still runs when clearing fails,
                    // possibly against cached results.
                    ClearPerformanceCounterCategoryCache();
                    return PerformanceCounterCategory.Exists(perfmonCategory, serverName);
                }
                catch (Exception ex)
                {
                    return false;
                }
            }
            return false;
        }

        // Remove and clear the cache associated with PerformanceCounterCategory class.
        // Without this the perfCounterCategory.Exists method returns cached value (even if you call perfCounterCategory.Close()) 
        // which can lead to incorrect status.
        private bool ClearPerformanceCounterCategoryCache()
        {
            // Invoked with a null target because the method is static. When method_CloseAllTables
            // is null, Invoke throws, and every call then logs an error and returns false.
            try
            {
                method_CloseAllTables.Invoke(null, null);
                return true;
            }
            catch (Exception ex)
            {
                IntroscopeLog.Logger.error(module, "Exception in clearing [System.Diagnostics.PerformanceCounterLib] performance counter categories hashmap " + ex.Message, ex);
                return false;
            }
        }
        #endregion
        #endregion
    }
}
