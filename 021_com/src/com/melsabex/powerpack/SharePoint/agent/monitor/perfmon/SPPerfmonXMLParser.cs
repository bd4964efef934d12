/*
 * Loads the table of performance counters to watch, once per process, from the XML file that
 * SPProperties names. It exposes the table as services that hold perfmon objects, and each object
 * holds three counter lists. GetInstance builds SPMonitorLevelManager under a lock. Initialize
 * reads only the SPVersion block whose major attribute matches SPMonitorConstants.BUILD_VERSION,
 * gathers each SPPerfMonObject's counters into minimum, recommended and full lists, and groups the
 * objects by their service attribute into SPPerfmonService entries. Each service's level comes
 * from SPProperties through GetMonitroingLevel, and services at "none" are left out. Each object
 * copies its service's level when it is added, so GetRelevantList later picks the matching list.
 */
using System;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;
using System.Xml;
using System.Collections.Generic;
using com.melsabex.util.feedback;
using com.melsabex.powerpack.SharePoint.agent.monitor;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.perfmon
{
    /// <summary>
    /// This class is responsible for providing the monitored services count and list of counters for each service.
    /// This object should be a singleton object.
    /// </summary>
    internal sealed class SPMonitorLevelManager
    {
        /// <summary>
        /// Keyed by the trimmed service attribute and filled only by Initialize; a service whose
        /// level is "none" never gets an entry.
        /// </summary>
        private Dictionary<string, SPPerfmonService> services = null;

        /// <summary>
        /// Private, so GetInstance is the only way to get an instance.
        /// </summary>
        private SPMonitorLevelManager()
        {
            services = new Dictionary<string, SPPerfmonService>();
        }

        /// <summary>
        /// GetInstance() will return a singleton object for SPMonitorLevelManager.
        /// This object will have all the details about all the services and list
        /// of monitored counters.
        /// If there is some error in Initialization of SPMonitorLevelManager object
        /// then Null is returned.
        /// </summary>
        /// <returns>
        /// A singleton instance of SPMonitorLevelManager.
        /// If tere is some error in Initialization of SPMonitorLevelManager object
        /// then Null is returned.
        /// </returns>
        public static SPMonitorLevelManager GetInstance()
        {
            // The first check skips the lock once an instance is published. The second check,
            // inside the lock, keeps two racing threads from both parsing the file.
            if (monitorLevelManager == null)
            {
                lock (lok)
                {
                    if (monitorLevelManager == null)
                    {
                        SPMonitorLevelManager manager = new SPMonitorLevelManager();
                        // A failed load leaves the instance unset so the next call tries the file again
                        // instead of keeping a half-filled map; callers must handle null.
                        bool isInitalized = manager.Initialize();
                        if (isInitalized)
                        {
                            // The dump runs before the instance is published, so it happens once
                            // per successful load.
                            if (IntroscopeLog.Logger.isDebugEnabled())
                                manager.DumpSPMonitorLevelDetails();
                            monitorLevelManager = manager;
                        }
                    }
                }
            }
            return monitorLevelManager;
        }

        /// <summary>
        /// This method reads the xml file containing Counter information.
        /// This will create the structure of services which are implemented
        /// as perfmon counter objects. Each object will contain list of full level
        /// counters, list of recommended level coutners and list of minimum level 
        /// counters.
        /// </summary>
        /// <returns>
        /// True if xml file is succesfully parsed and objects are created
        /// or False if there is an exception reading xml file.
        /// </returns>
        private bool Initialize()
        {
            List<string> minimumList = null;
            List<string> recommendedList = null;
            List<string> fullList = null;

            // These keep their values across loop iterations and are overwritten by each
            // SPPerfMonObject's attributes.
            string serviceName = null, objectName = null;
            bool hasInstances = false;
            SPPerfmonObject perfmonObject = null;
            SPPerfmonService perfmonService = null;
            XmlTextReader reader = new XmlTextReader(SPProperties.GetInstance().LOCATION_PERMON_COUNTER_LIST_XML);
            // With no resolver, the reader fetches no external resources such as DTDs or external
            // entities.
            reader.XmlResolver = null;
            try
            {
                // The first node is read and passed over before the loop. XmlTextReader opens the
                // file on its first Read, which is inside the try, so a missing file reaches the
                // FileNotFoundException handler.
                reader.Read();
                while (reader.Read())
                {
                    if (reader.NodeType == XmlNodeType.Whitespace)
                        continue;
                    if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("SPVersion"))
                    {
                        if (reader.HasAttributes)
                        {
                            // If the major attribute is missing, Trim is called on null and the
                            // throw ends in the general catch, which fails the whole load.
                            string majorVersion = reader.GetAttribute("major").Trim();
                            // The match is an exact string comparison after trimming, so " 14 "
                            // matches a BUILD_VERSION of 14 but "14.0" does not.
                            if (!majorVersion.Equals(SPMonitorConstants.BUILD_VERSION.ToString()))
                            {
                                IntroscopeLog.Logger.debug(module, "Farm Version Mismatch. Skipping version tag: " + SPMonitorConstants.BUILD_VERSION);
                                // Control returns to the outer loop, which then walks through the
                                // skipped block's children. None of them is an SPVersion element,
                                // so they are ignored until the next SPVersion.
                                continue;
                            }
                            IntroscopeLog.Logger.debug(module, "Reading Counters for Version: " + majorVersion);
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.Whitespace)
                                    continue;
                                // start a new monitored set of counters when SPPerfMonObject is found.
                                minimumList = new List<string>();
                                // The object loop below runs to the object's end tag, so each
                                // SPPerfMonObject starts with its own three empty lists and no
                                // counters carry over from the previous object.
                                recommendedList = new List<string>();
                                fullList = new List<string>();
                                // Nodes other than an SPPerfMonObject element are passed over. An
                                // SPPerfMonObject without attributes is passed over too, and its
                                // child counters are then ignored by this loop.
                                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("SPPerfMonObject"))
                                {
                                    if (reader.HasAttributes)
                                    {
                                        // A missing name or service attribute throws and fails the
                                        // load; a blank value is handled at the end tag instead.
                                        objectName = reader.GetAttribute("name").Trim();
                                        serviceName = reader.GetAttribute("service").Trim();
                                        string hasInstancesString = reader.GetAttribute("hasInstances");
                                        // Only a trimmed, lowercase "true" counts, so "True" or a
                                        // missing attribute gives false.
                                        if (hasInstancesString != null && "true".Equals(hasInstancesString.Trim()))
                                        {
                                            hasInstances = true;
                                        }
                                        else
                                        {
                                            hasInstances = false;
                                        }
                                        while (reader.Read())
                                        {
                                            if (reader.NodeType == XmlNodeType.Whitespace)
                                                continue;
                                            // Any other node inside the object, apart from its end
                                            // tag, is ignored.
                                            if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals("SPPerfMonCounter"))
                                            {
                                                if (reader.HasAttributes)
                                                {
                                                    // A counter element that has attributes but no level
                                                    // attribute throws here and fails the load.
                                                    string level = reader.GetAttribute("level").Trim();
                                                    // Lists nest by level. Counters A (minimum), B
                                                    // (recommended) and C (full) give minimum [A],
                                                    // recommended [A, B] and full [A, B, C], each kept
                                                    // in file order.
                                                    if (level.Equals("minimum"))
                                                    {
                                                        // Reads forward to the next text node; that node's
                                                        // trimmed value is the counter name.
                                                        while (reader.Read() && reader.NodeType != XmlNodeType.Text) { }
                                                        string counter = reader.Value.ToString().Trim();
                                                        fullList.Add(counter);
                                                        recommendedList.Add(counter);
                                                        minimumList.Add(counter);
                                                    }
                                                    else if (level.Equals("recommended"))
                                                    {
                                                        while (reader.Read() && reader.NodeType != XmlNodeType.Text) { }
                                                        string counter = reader.Value.ToString().Trim();
                                                        recommendedList.Add(counter);
                                                        fullList.Add(counter);
                                                    }
                                                    else
                                                    {
                                                        // Any level other than "minimum" or "recommended",
                                                        // including "full" or an unknown word, adds the
                                                        // counter to the full list only.
                                                        while (reader.Read() && reader.NodeType != XmlNodeType.Text) { }
                                                        string counter = reader.Value.ToString().Trim();
                                                        fullList.Add(counter);
                                                    }
                                                }
                                                else
                                                {
                                                    // A counter with no attributes at all is treated as
                                                    // full level.
                                                    while (reader.Read() && reader.NodeType != XmlNodeType.Text) { }
                                                    string counter = reader.Value.ToString().Trim();
                                                    fullList.Add(counter);
                                                }
                                            }
                                            else if (reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("SPPerfMonObject"))
                                            {
                                                // The object is built only at its end tag, and only
                                                // if both its name and its service are non-blank.
                                                if (serviceName != null && serviceName.Trim().Length > 0 && objectName != null && objectName.Trim().Length > 0)
                                                {
                                                    serviceName = serviceName.Trim();
                                                    objectName = objectName.Trim();
                                                    perfmonObject = new SPPerfmonObject(objectName, hasInstances);
                                                    perfmonObject.setMinimumList(minimumList);
                                                    perfmonObject.setRecommendedList(recommendedList);
                                                    perfmonObject.setFullList(fullList);
                                                    // An object added to an existing service takes that
                                                    // service's level. A second object with the same
                                                    // name in one service makes Dictionary.Add throw,
                                                    // and the load fails.
                                                    if (services.ContainsKey(serviceName))
                                                    {
                                                        perfmonService = services[serviceName];
                                                        perfmonService.addPerfmonObject(objectName, perfmonObject);
                                                    }
                                                    else
                                                    {
                                                        // The level is looked up only while the service has
                                                        // no entry. At "none" the object is dropped and the
                                                        // service stays absent, so every later object of
                                                        // that service repeats this lookup and is dropped as
                                                        // well.
                                                        string monitroingLevel = GetMonitroingLevel(serviceName);
                                                        if (!monitroingLevel.Equals("none"))
                                                        {
                                                            perfmonService = new SPPerfmonService(serviceName);
                                                            // The level must be set before addPerfmonObject,
                                                            // because adding copies the service level into the
                                                            // object; in the other order the first object would
                                                            // keep "recommended".
                                                            perfmonService.setMonitoringLevel(monitroingLevel);
                                                            perfmonService.addPerfmonObject(objectName, perfmonObject);
                                                            services.Add(serviceName, perfmonService);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    if (serviceName == null || serviceName.Length == 0)
                                                    {
                                                        IntroscopeLog.Logger.warn(module, "Atleast one service name is empty. "
                                                            + "Service should have valid name to get performance monitored");
                                                    }
                                                    if (objectName == null || objectName.Length == 0)
                                                    {
                                                        IntroscopeLog.Logger.warn(module, "Atleast one perfmonObject name is empty. "
                                                            + "PerfmonObject should have valid name to get performance monitored");
                                                    }
                                                }
                                                // Ends the object loop whether or not the object was
                                                // kept, and returns to the SPVersion loop.
                                                break;
                                            }
                                        }
                                    }
                                }
                                else if(reader.NodeType == XmlNodeType.EndElement && reader.Name.Equals("SPVersion"))
                                {
                                    // Only this block ends. The outer loop reads the rest of the
                                    // file, so a later SPVersion with the same major would be read
                                    // as well and add to the same services.
                                    break;
                                }
                            }
                        }
                    }
                }

                try
                {
                    // Reached only when parsing finishes without an exception.
                    reader.Close();
                }
                catch (Exception e)
                {
                    // Ignoring it. Because there is no reason to do failing.
                }
            }
            catch (System.IO.FileNotFoundException e)
            {
                // Returning false leaves the singleton unset in GetInstance, so the next call
                // tries the file again.
                IntroscopeLog.Logger.error(module, SPProperties.GetInstance().LOCATION_PERMON_COUNTER_LIST_XML + " file is not found.");
                return false;
            }
            catch (Exception e)
            {
                // Malformed XML, missing attributes and duplicate object names all end here.
                // Services already added stay in this manager, but GetInstance discards it.
                IntroscopeLog.Logger.error(module, "Exception in reading xml file. "+e.Message, e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// This method retruns the collection of services for which we
        /// can get performance data.
        /// </summary>
        /// <returns>
        /// Collection of services for which we can get performance data.
        /// </returns>
        public Dictionary<string, SPPerfmonService> GetServicesDetails()
        {
            // Returns the map itself, not a copy, so changes by a caller are seen by every user of
            // the singleton.
            return services;
        }

        public SPPerfmonService GetService(string serviceName)
        {
            // Gives null for names absent from the file and for services dropped at level "none".
            if (services.ContainsKey(serviceName))
            {
                return services[serviceName];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// This method extracts the monitoring level of a service from configuration file.
        /// </summary>
        /// <param name="serviceName">
        /// name of the service for which the monitoring level has to be retrieved.
        /// </param>
        /// <returns>one of the three monitoring levels</returns>
        private string GetMonitroingLevel(string serviceName)
        {
            
            // "none" stays the result for a null or unrecognized name, and Initialize then leaves
            // that service out.
            string value = "none";
            if (serviceName != null)
            {
                // Six names are recognized, each matched exactly and case-sensitively.
                if ("cache".Equals(serviceName))
                {
                    value = SPProperties.GetInstance().MONITOR_LEVEL_CACHE_VALUE;
                }
                else if ("excel".Equals(serviceName))
                {
                    value = SPProperties.GetInstance().MONITOR_LEVEL_EXCEL_VALUE;
                }
                else if ("form".Equals(serviceName))
                {
                    value = SPProperties.GetInstance().MONITOR_LEVEL_FORM_VALUE;
                }
                else if ("searchindexcrawler".Equals(serviceName))
                {
                    value = SPProperties.GetInstance().MONITOR_LEVEL_SEARCHINDEXCRAWLER_VALUE;
                }
                else if ("singlesignon".Equals(serviceName))
                {
                    value = SPProperties.GetInstance().MONITOR_LEVEL_SINGLESIGNON_VALUE;
                }
                else if ("webapplication".Equals(serviceName))
                {
                    // The "webapplication" service reads its level from the WEBSERVICE property.
                    value = SPProperties.GetInstance().MONITOR_LEVEL_WEBSERVICE_VALUE;
                }
                else
                {
                    IntroscopeLog.Logger.warn(module, "In correct service name " + serviceName + "in xml file");
                }
            }
            return value;
        }

        private void DumpSPMonitorLevelDetails()
        {
            // Copies the values so the dump walks a fixed list of services.
            List<SPPerfmonService> services = new List<SPPerfmonService>(this.services.Values);
            IntroscopeLog.Logger.debug(module, "Services information in xml");
            foreach (SPPerfmonService service in services)
            {
                IntroscopeLog.Logger.debug(module, "   Service: " + service.GetServiceName());
                List<SPPerfmonObject> perfmonObjects = service.GetAllPerfmonObjects();
                foreach (SPPerfmonObject perfmonObject in perfmonObjects)
                {
                    IntroscopeLog.Logger.debug(module, "       Perfmon name: " + perfmonObject.GetPerfmonObjectName());
                    List<string> counters = perfmonObject.getMinimumList();
                    IntroscopeLog.Logger.debug(module, "          Min Level ");
                    foreach (string counter in counters)
                    {
                        IntroscopeLog.Logger.debug(module, "              counter: " + counter);
                    }
                    counters = perfmonObject.getRecommendedList();
                    IntroscopeLog.Logger.debug(module, "          Recommended Level ");
                    foreach (string counter in counters)
                {
                        IntroscopeLog.Logger.debug(module, "              counter: " + counter);
                    }
                    counters = perfmonObject.getFullList();
                    IntroscopeLog.Logger.debug(module, "          Full Level ");
                    foreach (string counter in counters)
                {
                        IntroscopeLog.Logger.debug(module, "              counter: " + counter);
                    }
                }
            }
        }

        /// <summary>
        /// Guards the single construction in GetInstance.
        /// </summary>
        private static object lok = new object();
        /// <summary>
        /// Volatile, so a thread that sees the instance without taking the lock also sees it fully
        /// built.
        /// </summary>
        private static volatile SPMonitorLevelManager monitorLevelManager = null;
        private static Module module = new Module("SPMonitorLevelManager");
    }

    /// <summary>
    /// This is a perfmon object which holds its counter lists for each monitoring level.
    /// </summary>
    internal sealed class SPPerfmonObject
    {
        /// <summary>
        /// Hold the lists passed to the setters as they are, without copying. When built by
        /// Initialize, every minimum counter is also in recommended and every recommended counter
        /// is also in full.
        /// </summary>
        List<string> fullList = null;
        List<string> minimumList = null;
        List<string> recommendedList = null;
        /// <summary>
        /// Set by SPPerfmonService.addPerfmonObject when the object is added.
        /// </summary>
        string serviceName = null;
        string perfmonObjectName = null;
        bool hasInstances = false;
        /// <summary>
        /// Stays "recommended" until a service stamps its own level on the object.
        /// </summary>
        string monitoringLevel = "recommended";

        public SPPerfmonObject(String name, bool hasInstances)
        {
            this.perfmonObjectName = name;
            this.hasInstances = hasInstances;
        }

        public void SetServiceName(string serviceName)
        {
            this.serviceName = serviceName;
        }

        public string GetServiceName()
        {
            return serviceName;
        }

        public List<string> getFullList()
        {
            return fullList;
        }

        public List<string> getMinimumList()
        {
            return minimumList;
        }

        public List<string> getRecommendedList()
        {
            return recommendedList;
        }

        public void setRecommendedList(List<string> list)
        {
            this.recommendedList = list;
        }

        public void setMinimumList(List<string> list)
        {
            this.minimumList = list;
        }

        public void setFullList(List<string> list)
        {
            this.fullList = list;
        }

        public bool HasInstances()
        {
            return hasInstances;
        }

        /// <summary>
        /// This method returns the list of counters based on the monitoring level
        /// set by the user.
        /// </summary>
        /// <returns></returns>
        public List<string> GetRelevantList()
        {
            // Levels are matched exactly. The stored list itself is returned, and any other level,
            // such as "none", gets a new empty list on each call.
            if (monitoringLevel.Equals("full"))
            {
                return getFullList();
            }
            else if (monitoringLevel.Equals("recommended"))
            {
                return getRecommendedList();
            }
            else if (monitoringLevel.Equals("minimum"))
            {
                return getMinimumList();
            }
            return new List<string>();
        }

        public void SetMonitoringLevel(string monitoringLevel)
        {
            this.monitoringLevel = monitoringLevel;
        }

        public string GetPerfmonObjectName()
        {
            return perfmonObjectName;
        }
    }

    /// <summary>
    /// This is a service which is responsible for establishing the counterlist.
    /// </summary>
    internal sealed class SPPerfmonService
    {
        /// <summary>
        /// Keyed by object name; adding a name that is already present throws.
        /// </summary>
        private Dictionary<string, SPPerfmonObject> perfmonObjects = null;

        private string perfmonServiceName = null;
        private string monitoringLevel = "recommended";

        public SPPerfmonService(string name)
        {
            this.perfmonServiceName = name;
            perfmonObjects = new Dictionary<string, SPPerfmonObject>();
        }

        public string GetServiceName()
        {
            return perfmonServiceName;
        }

        /// <summary>
        /// Stamps the service's name and current level on the object before storing it.
        /// </summary>
        public void addPerfmonObject(String perfmonObjectName, SPPerfmonObject perfmonObject)
        {
            perfmonObject.SetServiceName(perfmonServiceName);
            perfmonObject.SetMonitoringLevel(monitoringLevel);
            perfmonObjects.Add(perfmonObjectName, perfmonObject);
        }

        public SPPerfmonObject getPerfmonObject(string perfmonObjectName)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown name instead of
            // returning null.
            return perfmonObjects[perfmonObjectName];
        }

        public List<SPPerfmonObject> GetAllPerfmonObjects()
        {
            // Returns a new list on each call, so changing it does not change the service.
            return new List<SPPerfmonObject>(perfmonObjects.Values);
        }

        public void setMonitoringLevel(string level)
        {
            // Changes only objects added after this call, because each object keeps the level it
            // was given when added.
            monitoringLevel = level;
        }

        public string getMonitoringLevel()
        {
            return monitoringLevel;
        }
    }
}
