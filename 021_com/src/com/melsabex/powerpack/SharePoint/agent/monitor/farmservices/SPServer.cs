/*
 * Holds the services monitored on one server, keyed by service name, and keeps that set in step
 * with fresh service details. UpdateServicesList clears and drops services that are no longer
 * reported, refreshes the status of those still present and creates new ones, returning whether
 * the set changed. Update and Clear pass through to the services over a copied list. Services come
 * from SPService.CreateSPService, and a null result is skipped rather than stored.
 */
using com.melsabex.powerpack.SharePoint.agent.monitor.util;
using System;
using System.Collections.Generic;
using com.melsabex.util.feedback;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.farmservices
{
    sealed class SPServer
    {
        public SPServer(String serverName)
        {
            this.serverName = serverName;
            services = new Dictionary<String, SPService>();
        }

        public string GetServerName()
        {
            return serverName;
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if a service with the same name is already held.
        /// </summary>
        public void AddService(SPService service)
        {
            services.Add(service.GetServiceName(), service);
        }

        public void AddService(String serviceName)
        {

            SPService service = SPService.CreateSPService(serverName, serviceName);
            if (service != null)
                AddService(service);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for a name that is not held.
        /// </summary>
        public SPService GetService(String serviceName)
        {
            return (SPService)services[serviceName];
        }

        /// <summary>
        /// Returns a new list, so callers may iterate it while services are added or removed.
        /// </summary>
        public List<SPService> GetServices()
        {
            return new List<SPService>(services.Values);
        }

        public bool RemoveService(String serviceName)
        {
            // The indexer throws KeyNotFoundException for a name that is not held. A held service
            // is cleared before it is dropped, and the result is always true.
            SPService service = (SPService)services[serviceName];
            if (service != null)
            {
                service.Clear();
                services.Remove(serviceName);
            }

            return true;
        }


        /// <summary>
        /// Example: with {A, B} held and details for {B, C}, A is cleared and removed, B gets its
        /// new status, C is created, and the result is true. If only statuses change, the result is
        /// false.
        /// </summary>
        public bool UpdateServicesList(Dictionary<String, ServiceDetails> serviceDetails)
        {
            bool changed = false;
            // The keys are copied because removing from a dictionary while enumerating it throws
            // InvalidOperationException.
            List<string> servicesCopy = new List<string>(services.Keys);

            foreach (String serviceName in servicesCopy)
            {
                if (!serviceDetails.ContainsKey(serviceName))
                {
                    SPService service = (SPService)services[serviceName];
                    service.Clear();
                    services.Remove(serviceName);
                    changed = true;
                }
                else
                {
                    SPService service = (SPService)services[serviceName];
                    service.SetServiceStatus(serviceDetails[serviceName].serviceStatus);
                }
            }

            List<ServiceDetails> serviceDetailsListCopy = new List<ServiceDetails>(serviceDetails.Values);
            foreach (ServiceDetails sdetails in serviceDetailsListCopy)
            {
                if (!services.ContainsKey(sdetails.serviceName))
                {
                    // A new service takes its server name from the details entry, not from this
                    // server. A null from CreateSPService leaves changed untouched.
                    SPService service = SPService.CreateSPService(sdetails.serverName, sdetails.serviceName);
                    if (service != null)
                    {
                        service.SetServiceStatus(sdetails.serviceStatus);
                        AddService(service);
                        changed = true;
                    }
                }
            }


            return changed;
        }


        public bool Clear()
        {
            if (IntroscopeLog.Logger.isDebugEnabled())
                IntroscopeLog.Logger.debug(module, "Clearing server " + serverName);

            // Each service is cleared over a copy before the dictionary is emptied.
            List<SPService> list = GetServices();

            foreach (SPService service in list)
            {
                service.Clear();
            }

            services.Clear();
            return true;
        }

        public void Update()
        {
            List<SPService> list = GetServices();

            foreach (SPService service in list)
            {
                service.Update();
            }

        }

        /// <summary>
        /// Factory method
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="serviceDetailsList">list of details of services</param>
        public static SPServer CreateSPServer(String serverName, List<ServiceDetails> serviceDetailsList)
        {
            // A service name repeated in the list makes AddService throw ArgumentException, so no
            // server is returned.
            SPServer server = new SPServer(serverName);

            foreach (ServiceDetails serviceDetails in serviceDetailsList)
            {
                SPService service = SPService.CreateSPService(serviceDetails.serverName, serviceDetails.serviceName);
                if (service != null)
                {
                    service.SetServiceStatus(serviceDetails.serviceStatus);
                    server.AddService(service);
                }
            }

            return server;
        }


        #region Implementation private data
        private Dictionary<String, SPService> services = null;
        private String serverName = null;

        private static Module module = new Module("SPServer");
        #endregion

    }
}
