/*
 * Discovers the servers of the local SharePoint farm in a background loop and hands each snapshot
 * to FarmServers for change tracking. GetInstance creates the single object and starts the loop on
 * a thread pool thread. Each pass reads the farm name and server collection from SPFarm.Local. For
 * a server running the database service, it swaps the address for the host found in the SQL client
 * alias registry key when there is one, then drops duplicates and passes the list to
 * FarmServers.currentListOfServers. The pass then sleeps for the configured discovery interval, or
 * for a fixed interval after an exception, and repeats.
 */
using System.Collections.Generic;
using System;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;
using com.melsabex.util.feedback;
using Microsoft.SharePoint.Administration;
using Microsoft.Win32;
using com.melsabex.powerpack.SharePoint.agent.monitor.discovery;
using System.Threading;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.discovery
{
    internal sealed class FarmDetails
    {
        private static Module module = new Module("FarmDetails");

        /// <summary>
        /// Holds a fixed placeholder until the first successful discovery pass replaces it with the
        /// farm's display name.
        /// </summary>
        private string farmName = "TEST-FARM";
        /// <summary>
        /// Reused across passes and cleared at the start of each one, so FarmServers copies it
        /// before keeping it.
        /// </summary>
        private List<string> farmServerNames = null;
        /// <summary>
        /// Registry path under HKEY_LOCAL_MACHINE whose values map an alias name to a
        /// comma-separated entry; read by GetAssociatedServer.
        /// </summary>
        private static string SubKey = "SOFTWARE\\Microsoft\\MSSQLServer\\Client\\ConnectTo";
        private bool loaded = false;
        //Singleton class    
        private static FarmDetails farmDetails = null;
        private static object lok = new object();
        private static FarmServers farmServers = null;
        /// <summary>
        /// Read once when the type is initialized; its discovery interval is in milliseconds,
        /// because SPProperties multiplies the configured seconds by 1000 (300 becomes 300000).
        /// </summary>
        private static SPProperties spProps = SPProperties.GetInstance();

        public static FarmDetails GetInstance()
        {
            if (null == farmDetails)
            {
                lock (lok)
                {
                    if (null == farmDetails)
                    {
                        farmDetails = new FarmDetails();
                        // Start runs inside the lock, so only the thread that created the instance
                        // queues the discovery loop, and that happens once per process.
                        farmDetails.Start();
                    }
                }
            }
            return farmDetails;
        }


        //Constructor
        private FarmDetails()
        {
            farmServerNames = new List<string>();
            // Taking the FarmServers instance here also creates FarmMonitorManager, through
            // FarmServers' constructor.
            farmServers = FarmServers.GetInstance();
        }

        public string GetFarmName()
        {
            return farmName;
        }

        private void Start()
        {
            IntroscopeLog.Logger.debug(module, "Starting the farm auto discovery thread");
            // The queued work item never returns, so it occupies one pool thread for the life of
            // the process.
            ThreadPool.QueueUserWorkItem(new WaitCallback(ThreadFunction));
        }

        private void ThreadFunction(object obj)
        {
            FarmAutoDiscovery();
        }

        private void FarmAutoDiscovery()
        {
            // The loop has no exit; an exception from any step of a pass, including the change
            // notification, is logged and the loop resumes after the exception interval instead of
            // the configured one.
            while (true)
            {
                try
                {
                    GetAllFarmServers();
                    loaded = true;
                    // Passes the live list; FarmServers copies it before storing, so the Clear at
                    // the start of the next pass does not alter what it kept.
                    farmServers.currentListOfServers(farmServerNames);              
                        Thread.Sleep(spProps.FARM_DISCOVERY_POLL_INTERVAL_VALUE);
                    
                }
                catch (Exception e)
                {
                    IntroscopeLog.Logger.error(module, "Problem in getting farm details. Going to sleep for: " + SPMonitorConstants.FARM_DISCOVERY_POLL_INTERVAL_IN_EXCEPTION + " ms.", e);
                    loaded = false;
                    Thread.Sleep(SPMonitorConstants.FARM_DISCOVERY_POLL_INTERVAL_IN_EXCEPTION);
                }
            }
        }

        private bool GetAllFarmServers()
        {
           farmServerNames.Clear();
            farmName = SPFarm.Local.DisplayName;
            if (IntroscopeLog.Logger.isDebugEnabled())
            {
                IntroscopeLog.Logger.debug(module, "The Farm is: " + SPFarm.Local.DisplayName);
            }

            SPServerCollection servers = SPFarm.Local.Servers;
            if (null != servers && servers.Count > 0)
            {
                foreach (SPServer server in servers)
                {
                    string address = server.Address;
                    if (IntroscopeLog.Logger.isDebugEnabled())
                    {
                        IntroscopeLog.Logger.debug(module, "server address : " + address);
                    }
                    // The address logged above is the raw one, while the resolved address is what
                    // gets stored, so two servers that resolve to the same host appear once.
                    address = ResolveIfDBAlias(server);
                    if (!farmServerNames.Contains(address))
                    {
                        if (IntroscopeLog.Logger.isDebugEnabled())
                        {
                            IntroscopeLog.Logger.debug(module, "Adding to farmServers list server address : " + address);
                        }
                        farmServerNames.Add(address);
                    }
                }
            }
            else
            {
                IntroscopeLog.Logger.warn(module, "There are no servers");
            }
            // Always true; failures reach FarmAutoDiscovery as exceptions instead.
            return true;
        }

         /// <summary>
         /// Only the first service instance whose type name matches the database service type
         /// triggers the alias lookup, and the loop stops there whether or not a host was found;
         /// with no host found, the server's own address is used. If an exception is thrown, the
         /// value returned is whatever address held at that point, which can be null; FarmServers
         /// skips null names when comparing.
         /// </summary>
         private string ResolveIfDBAlias(SPServer server)
        {
            string address = null;
            try
            {
                SPServiceInstanceCollection serviceInstances = server.ServiceInstances;
                foreach (SPServiceInstance serviceInstance in serviceInstances)
                {
                    string serviceType = serviceInstance.Service.TypeName;
                    if (SPMonitorConstants.SERVICE_TYPE_DATABASE_SERVICE.Equals(serviceType))
                    {
                        address = GetAssociatedServer(server.Address);
                        if (null != address)
                        {
                            if (IntroscopeLog.Logger.isDebugEnabled())
                            {
                                IntroscopeLog.Logger.debug(module, "Resolved DB alias: " + server.Address + " to server: " + address);
                            }
                        }
                        break;
                    }
                }
                if (null == address) //Query Server is DB Server
                {
                    address = server.Address;
                }
 
            }
            catch (Exception ex)
            {
                IntroscopeLog.Logger.debug(module, "Exception in resolving DB alias: " + server.Address, ex);
            }
            return address;
        }

        //This function resolve the DB Alias and returns the corresponding server name.
        public static string GetAssociatedServer(string DBAliasName)
        {
            string serverName = null;
            RegistryKey rootKey = Registry.LocalMachine;
            RegistryKey key = null;
            if (null != rootKey)
                key = rootKey.OpenSubKey(SubKey);
            if (null != key)
            {
                try
                {
                    // The value name is the alias upper-cased, and the second comma-separated
                    // field is taken as the server, so an entry "X,HOSTA" yields "HOSTA", while
                    // "X" or "X," yields null.
                    string valueInfo = (string)key.GetValue(DBAliasName.ToUpper());
                    if (!String.IsNullOrEmpty(valueInfo))
                    {
                        string[] valueArray = valueInfo.Split(new char[] {','});
                        if (null != valueArray && valueArray.Length > 1 && !String.IsNullOrEmpty(valueArray[1]))
                        {
                            serverName = valueArray[1];
                        }
                    }
                    key.Close();
                }
                catch (Exception ex)
                {                 
                }
            }
            if (null != rootKey)
                rootKey.Close();
            // Null when the key, the value or a non-empty second field is missing, or when reading
            // throws.
            return serverName;
        }
    }


}
