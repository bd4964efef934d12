/*
 * Compares each server list reported by FarmDetails with the list stored from the previous call
 * and records which names were added and which were removed. currentListOfServers runs the
 * comparison and, when anything changed, passes the added and removed lists to FarmMonitorManager.
 * The stored lists are replaced with new list objects, never edited in place, under the same lock
 * used for instance creation and by the getters. For example, with [A, B] stored and [B, C]
 * reported, the result is existing [B, C], added [C] and removed [A].
 */
using System.Collections.Generic;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.discovery
{
    public sealed class FarmServers
    {
        private static FarmServers farmServers = null;
        private static FarmMonitorManager farmMonitorManager = null;
        private static object lok = new object();
        /// <summary>
        /// Reset at the start of every comparison, so they describe only the latest call.
        /// </summary>
        bool serverAddedFlag = false;
        bool serverRemovedFlag = false;
        List<string> existingServerNames = null;
        /// <summary>
        /// When a call finds no change, the added and removed lists keep the names from the last
        /// change, except that removed is emptied when both the reported and the stored lists are
        /// empty.
        /// </summary>
        List<string> addedServerNames = null;
        List<string> removedServerNames = null;

        private FarmServers()
        {
            existingServerNames = new List<string>();
            addedServerNames = new List<string>();
            removedServerNames = new List<string>();
            farmMonitorManager = FarmMonitorManager.GetInstance();
        }

        public static FarmServers GetInstance()
        {
            if (null == farmServers)
            {
                lock (lok)
                {
                    if (null == farmServers)
                    {
                        farmServers = new FarmServers();
                    }
                }
            }
            return farmServers;
        }

        public void currentListOfServers(List<string> currentServerNames)
        {
            processServerList(currentServerNames);            
            if (serverRemovedFlag || serverAddedFlag)
            {
                farmMonitorManager.NotifyChange(addedServerNames, removedServerNames);
            }
        }
       
        /// <summary>
        /// Returns the stored list object itself; the lock only guards reading the reference.
        /// </summary>
        public List<string> newServers()
        {
            lock (lok)
            {
                return addedServerNames;
            }
        }

        public List<string> removedServers()
        {
            lock (lok)
            {
                return removedServerNames;
            }
        }

        public bool isAnyNewServerAddedInFarm()
        {
            return serverAddedFlag;
        }

        public bool isAnyServerRemovedFromFarm()
        {
            return serverRemovedFlag;
        }

        private void processServerList(List<string> serverNames)
        {
            serverAddedFlag = false;
            serverRemovedFlag = false;
            List<string> tempCurrentServers = clone(serverNames);
            List<string> tempExistingServers = clone(existingServerNames);            
            List<string> servers = new List<string>();
            List<string> removedServers = null;
            if (null != tempCurrentServers && tempCurrentServers.Count > 0)
            {
                foreach (string serverName in tempCurrentServers)
                {                    
                    if (null != serverName)//Protection against setting null server name.
                    {
                        // Each matched name is struck from the copy of the stored list, so
                        // whatever remains afterwards was removed; with [A, B] stored and [B, C]
                        // reported, B is struck, C is added and A remains.
                        if (tempExistingServers.Contains(serverName))
                        {
                            tempExistingServers.Remove(serverName);
                        }
                        else
                        {
                            // Duplicate names in the input are not merged: once the first copy has
                            // struck the match, a second copy counts as added.
                            servers.Add(serverName);
                            serverAddedFlag = true;
                        }
                    }
                }
                if (tempExistingServers.Count > 0)
                {
                    removedServers = tempExistingServers;
                    serverRemovedFlag = true;
                }

            }
            else//when current servers are empty and existing servers are non-empty, all existing servers have been removed.
            {
                // A null or empty report with a non-empty stored list marks every stored name as
                // removed, and the added list passed on is empty.
                if (null != existingServerNames && existingServerNames.Count > 0)
                {
                    removedServers = existingServerNames;
                    serverRemovedFlag = true;
                }
                else//existing servers are empty as well; clear any names left from an earlier removal.
                {
                    if (removedServerNames.Count > 0)
                    {
                        emptyRemovedServerNames();
                    }
                }

            }
            if (serverRemovedFlag || serverAddedFlag)
            {
                // The stored lists are replaced only on a change, and the new stored list is the
                // copy of the input, not the caller's object.
                setServerList(tempCurrentServers, servers, removedServers);
            }
        }

        private void setServerList(List<string> servers, List<string> addedServers, List<string> removedServers)
        {
            lock (lok)
            {
                existingServerNames = servers;
                addedServerNames = addedServers;
                removedServerNames = removedServers;
            }
        }

        private void emptyRemovedServerNames()
        {   
            lock (lok)
            {
                removedServerNames = new List<string>();
            }
        }

        /// <summary>
        /// Returns a new list even for null or empty input, so the comparison never receives null.
        /// </summary>
        private List<string> clone(List<string> list)
        {
            List<string> clonedList = new List<string>();
            if (null != list && list.Count > 0)
            {
                foreach (string name in list)
                {
                    clonedList.Add(name);
                }
            }
            return clonedList;
        }
    }

}
