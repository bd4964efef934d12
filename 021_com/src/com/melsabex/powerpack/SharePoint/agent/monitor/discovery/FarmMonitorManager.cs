/*
 * Keeps one LogEventsListener per farm server, keyed by server name, and starts or stops them as
 * FarmServers reports changes. NotifyChange queues each non-empty change on the thread pool.
 * MonitorFarm then applies it under the same lock that guards instance creation, so changes are
 * applied one at a time, removals first and additions second. A listener is deregistered before
 * its entry is dropped, and a new listener's registration is queued as its own work item, so it
 * runs outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;
using com.melsabex.util.feedback;
using com.melsabex.powerpack.SharePoint.agent.monitor.windowsevent;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.discovery
{
    internal sealed class FarmMonitorManager
    {
        private static Module module = new Module("FarmMonitorManager");
        private static FarmMonitorManager farmMonitorManager = null;
        private static object lok = new object();
        /// <summary>
        /// Touched only inside MonitorFarm under lok, which keeps adds and removes from different
        /// work items from interleaving.
        /// </summary>
        private Dictionary<String,LogEventsListener> logEventListners = null;

        private FarmMonitorManager()
        {
            logEventListners = new Dictionary<string,LogEventsListener>();
        }

        public static FarmMonitorManager GetInstance()
        {
            if (null == farmMonitorManager)
            {
                lock (lok)
                {
                    if (null == farmMonitorManager)
                    {
                        farmMonitorManager = new FarmMonitorManager();
                    }
                }
            }
            return farmMonitorManager;
        }

        /// <summary>
        /// The lists come from FarmServers, which replaces its lists with new objects instead of
        /// editing them, so the lists queued here keep their contents until the work item runs.
        /// </summary>
        public void NotifyChange(List<string> addedServers, List<string> removedServers)
        {
            if ((null != addedServers && addedServers.Count > 0) || (null != removedServers && removedServers.Count > 0))
            {
                // Each queued work item receives its own pair of lists, so a second change
                // arriving before the queued work runs does not replace the earlier lists.
                ThreadPool.QueueUserWorkItem(new WaitCallback(MonitorFarm), new List<string>[] { addedServers, removedServers });
            }
        }

        private void MonitorFarm(object obj)
        {
            lock (lok)
            {
                List<string>[] lists = (List<string>[])obj;
                List<string> addedServers = lists[0];
                List<string> removedServers = lists[1];
                if (null != removedServers && removedServers.Count > 0)
                {
                    foreach (string removedServer in removedServers)
                    {
                        if (IntroscopeLog.Logger.isDebugEnabled())
                            IntroscopeLog.Logger.debug(module, "Removing event monitoring for server " + removedServer);
                        // A server with no listener yields null here and is skipped.
                        LogEventsListener eventListener = null;
                        logEventListners.TryGetValue(removedServer, out eventListener);
                        if (null != eventListener)
                        {
                            eventListener.DoDeRegisteration();                            
                        }
                        // Runs even when no listener was found, in which case it does nothing.
                        logEventListners.Remove(removedServer);
                    }
                }
                if (null != addedServers && addedServers.Count > 0)
                {
                    foreach (string addedServer in addedServers)
                    {
                        if (IntroscopeLog.Logger.isDebugEnabled())
                            IntroscopeLog.Logger.debug(module, "Adding event monitoring for server " + addedServer);
                        // A name already monitored is skipped, so a repeated add keeps the
                        // existing listener; because removals run first, a server listed as both
                        // removed and added in one change gets a fresh listener.
                        if (logEventListners.ContainsKey(addedServer))
                            continue;
                        LogEventsListener eventListener = new LogEventsListener(addedServer);
                        logEventListners.Add(addedServer, eventListener);
                        try
                        {
                            // The entry is added before registration runs on another pool thread,
                            // so the dictionary lists the server while its registration may still
                            // be in progress.
                            ThreadPool.QueueUserWorkItem(eventListener.DoRegisterationInThread);                            
                        }
                        catch (Exception e)
                        { }
                    }
                }                
            }
        }

    }

}
