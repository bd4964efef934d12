/*
 * Groups the Windows performance counters of one category on one server so the agent can create,
 * poll and discard them together. A category is built through CreateSPPerfmonCategory in one of
 * two modes fixed at construction: per-instance, holding SPPerfmonInstance objects keyed by
 * instance name, or flat, holding a list of SPPerfmonCounter objects built from the object's
 * allowed counter names. Update polls every held counter, and in per-instance mode it first
 * re-reads the server's instance names when the refresh interval has passed or none are held. That
 * refresh drops instances that have gone and adds new ones, so the dictionary follows the server.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.util.feedback;
using com.melsabex.powerpack.SharePoint.agent.monitor.perfmon;
using com.melsabex.powerpack.SharePoint.agent.monitor.util;

namespace com.melsabex.powerpack.SharePoint.agent.monitor.farmservices
{
	sealed class SPPerfmonCategory
	{
		private static Module module = new Module("SPPerfmonObject");
		private static SPProperties spProps = SPProperties.GetInstance();

		private const string NO_INSTANCES = "NO-INSTANCES";

		/// <summary>
		/// Chooses the mode: only one of counters and instances is created by the constructor, and
		/// the other stays null, so mode-specific members work only in their own mode.
		/// </summary>
		private bool hasInstances = false;
		private String serverName = String.Empty;
		private List<SPPerfmonCounter> counters= null;
		private Dictionary<String, SPPerfmonInstance> instances = null;
		private String perfmonCategoryName = null;
		private SPPerfmonObject perfmonObject = null;
		/// <summary>
		/// Millisecond timestamp after which the next instance re-query is due; zero makes the
		/// first TimeToRequeryForInstances call return true.
		/// </summary>
		private long nextInstanceBrowseTime = 0;

		public SPPerfmonCategory(String perfmonCategoryName, SPPerfmonObject perfmonObject, String serverName, bool hasInstances)
		{
			this.perfmonObject = perfmonObject;
			this.perfmonCategoryName = perfmonCategoryName;
			this.hasInstances = hasInstances;
			this.serverName = serverName;
			if (hasInstances)
			{
				this.instances = new Dictionary<string, SPPerfmonInstance>();
			}
			else
			{
				this.counters = new List<SPPerfmonCounter>();
			}
		}

		#region   Perfmon category related accessors
		public bool HasInstances()
		{
			return hasInstances;
		}
		public String GetCategoryName()
		{
			return perfmonCategoryName;
		}
		#endregion   Perfmon category related accessors

		#region   Perfmon Couner related management
		public void AddPerfmonCounter(SPPerfmonCounter counter)
		{
			counters.Add(counter);
		}
		#endregion   Perfmon Couner related management

		#region   Perfmon Instance related management
		/// <summary>
		/// Dictionary.Add throws ArgumentException if an instance with the same name is already
		/// held.
		/// </summary>
		public void AddPerfmonInstance(SPPerfmonInstance instance)
		{
			instances.Add(instance.GetInstanceName(), instance);
		}

		/// <summary>
		/// The indexer throws KeyNotFoundException for an unknown name; check with
		/// HasPerfmonInstance first.
		/// </summary>
		public SPPerfmonInstance GetPerfmonInstance(String instanceName)
		{
			return instances[instanceName];
		}

		/// <summary>
		/// Returns a copy of the values so callers can loop while the dictionary is changed.
		/// </summary>
		public List<SPPerfmonInstance> GetPerfmonInstances()
		{
			return new List<SPPerfmonInstance>(instances.Values);
		}

		/// <summary>
		/// TryGetValue leaves instance null for an unknown name, so a missing name is a no-op; the
		/// result is true in every case.
		/// </summary>
		public bool RemovePerfmonInstance(String instanceName)
		{
			SPPerfmonInstance instance;
			instances.TryGetValue(instanceName, out instance);
			if (instance != null)
			{
				instance.Clear();
				instances.Remove(instanceName);
			}
			return true;
		}

		public bool HasPerfmonInstance(String instanceName)
		{
			return instances.ContainsKey(instanceName);
		}

		/// <summary>
		/// Returns the live list, not a copy, and null in per-instance mode.
		/// </summary>
		public List<SPPerfmonCounter> GetCounters()
		{
			return counters;
		}
		#endregion   Perfmon Instance related management

		#region   Clear perfmon cateory (all instances and all counters)
		/// <summary>
		/// Clears each child and then empties the collection, unlike Remove, which calls Remove on
		/// each child but keeps them held.
		/// </summary>
		public bool Clear()
		{
			if (hasInstances)
			{
				// Loops over a snapshot, then empties the dictionary through the field, since this
				// local hides it.
				List<SPPerfmonInstance> instances = GetPerfmonInstances();
				foreach (SPPerfmonInstance instance in instances)
				{
					instance.Clear();
				}
				this.instances.Clear();
			}
			else
			{
				foreach (SPPerfmonCounter counter in counters)
				{
					counter.Clear();
				}
				this.counters.Clear();
			}
			return true;
		}
		#endregion   Clear perfmon cateory (all instances and all counters)

		#region   Remove perfmon counters related to this category (may apply to all instances - if not separate instances)
		public bool Remove()
		{
			if (hasInstances)
			{
				List<SPPerfmonInstance> instances = GetPerfmonInstances();
				foreach (SPPerfmonInstance instance in instances)
				{
					instance.Remove();
				}
			}
			else
			{
				foreach (SPPerfmonCounter counter in counters)
				{
					counter.Remove();
				}
			}
			return true;
		}
		#endregion   Remove perfmon counters related to this category (may apply to all instances - if not separate instances)

		#region   Update perfmon counters for this category (may apply to all isntanes - if not separate instances)
		public void Update()
		{
			if (hasInstances)
			{
				// Short-circuit: when no instances are held the timer check is skipped and not
				// advanced, so an empty category re-queries the server on every Update until
				// instances appear.
				if(instances.Count == 0 || TimeToRequeryForInstances())
				{
					RefreshInstances();
				}

				// Rechecked because the refresh may have found nothing or failed.
				if (instances.Count != 0)
				{
					List<SPPerfmonInstance> instances = GetPerfmonInstances();
					foreach (SPPerfmonInstance instance in instances)
					{
						instance.Update();
					}
				}
			}
			else
			{
				foreach (SPPerfmonCounter counter in counters)
				{
					counter.Update();
				}
			}
		}
		#endregion   Update perfmon counters for this category (may apply to all isntanes - if not separate instances)

		#region   Functions to Create perfmon cateogry and manage their counters (for all possible instances)
		/// <summary>
		/// Builds a category from the object's settings and fills it at once; the category is
		/// returned even when filling failed, leaving it empty.
		/// </summary>
		public static SPPerfmonCategory CreateSPPerfmonCategory(String serverName, SPPerfmonObject perfmonObject)
		{
			bool hasInstances = perfmonObject.HasInstances();
			String perfmonCategoryName = perfmonObject.GetPerfmonObjectName();
			SPPerfmonCategory category = new SPPerfmonCategory(perfmonCategoryName, perfmonObject, serverName, hasInstances);
			if (hasInstances)
			{
                if (IntroscopeLog.Logger.isDebugEnabled())
                    IntroscopeLog.Logger.debug(module, "Creating perfmon counters for server " + serverName + " for perfmon category " + perfmonCategoryName);
				category.CreateInstances(serverName, perfmonObject);
				// Called only for its side effect: it arms the refresh timer so the first Update
				// does not re-query instances that were just read.
				category.TimeToRequeryForInstances();
			}
			else
			{
                if (IntroscopeLog.Logger.isDebugEnabled())
                    IntroscopeLog.Logger.debug(module, "Creating perfmon counters for server " + serverName + " for perfmon category " + perfmonCategoryName);
				category.CreateCounters(serverName, perfmonObject);
			}
			return category;
		}

        /// <summary>
        /// Reads the category's instance names from the server and adds one SPPerfmonInstance per
        /// name; instances the factory returns null for are skipped. Returns false on a Win32 error
        /// or when the category is absent, with the dictionary left as filled so far.
        /// </summary>
        private bool CreateInstances(String serverName, SPPerfmonObject perfmonObject)
		{
			String perfmonCategoryName = perfmonObject.GetPerfmonObjectName();
			try
			{
                PerformanceCounterCategory perfmonCat = new PerformanceCounterCategory(perfmonCategoryName, serverName);
                String[] instances = perfmonCat.GetInstanceNames();
                if (IntroscopeLog.Logger.isDebugEnabled())
                    IntroscopeLog.Logger.debug(module, "Received perfmon query response from server " + serverName + " for perfmonObject " + perfmonCategoryName);
                if (instances == null || instances.Length == 0)
                {
                    if (IntroscopeLog.Logger.isDebugEnabled())
                        IntroscopeLog.Logger.debug(module, "No instance found for Perfmon Object: " + perfmonCategoryName + " on server:  " + serverName);
                }

                foreach (String instance in instances)
				{
					SPPerfmonInstance newInstance = SPPerfmonInstance.CreateSPPerfmonInstance(instance, perfmonCat.GetCounters(instance), perfmonObject);
					if (newInstance != null)
					{
						AddPerfmonInstance(newInstance);
					}
				}
			}
			catch (Win32Exception w32e)
			{
				IntroscopeLog.Logger.error(module, "Refreshing instances. category: " + perfmonCategoryName + " on server:  " + serverName + ". " + w32e.Message, (System.Exception)w32e);
				return false;
			}
            catch (InvalidOperationException)
			{
                if (IntroscopeLog.Logger.isDebugEnabled())
                    IntroscopeLog.Logger.debug(module, "Perfmon Object: " + perfmonCategoryName + " not found on server:  " + serverName);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Makes one counter per name in the object's allowed list, with no check against the
		/// server here; always returns true.
		/// </summary>
		private bool CreateCounters(String serverName, SPPerfmonObject perfmonObject)
		{
			String perfmonCategoryName = perfmonObject.GetPerfmonObjectName();
			String serviceName = perfmonObject.GetServiceName();
			List<String> allowedCounters = perfmonObject.GetRelevantList();

			if (IntroscopeLog.Logger.isDebugEnabled())
				IntroscopeLog.Logger.debug(module, "Creating perfmon counters for server " + serverName + " for perfmon category " + perfmonCategoryName + " allowed list size = " + allowedCounters.Count);

			foreach (String counter in allowedCounters)
			{
				SPPerfmonCounter pcounter = new SPPerfmonCounter(counter, perfmonCategoryName, serverName, serviceName);
				this.AddPerfmonCounter(pcounter);
			}
			return true;
		}
		#endregion   Functions to Create perfmon cateogry and manage their counters (for all possible instances)


		#region   Detect Removed or Added perfmon instances in this category
        /// <summary>
        /// Compares the server's current instance names with the held keys and applies the
        /// difference, removals first. Example: held {A, B}, server reports {B, C}: A is cleared
        /// and removed, C is created and added, B is untouched. Returns false if the query fails,
        /// leaving the dictionary unchanged.
        /// </summary>
        private bool RefreshInstances()
		{
			String perfmonCategoryName = perfmonObject.GetPerfmonObjectName();
			try
			{
                PerformanceCounterCategory perfmonCat = new PerformanceCounterCategory(perfmonCategoryName, serverName);
                String[] currentInstances = perfmonCat.GetInstanceNames();
                if (IntroscopeLog.Logger.isDebugEnabled())
                    IntroscopeLog.Logger.debug(module, "Refreshing instances. Received perfmon query response from server " + serverName + " for perfmonObject " + perfmonCategoryName);

                // Treated as an empty list, which makes every held instance count as removed.
                if (currentInstances == null)
                {
                    currentInstances = new String[] { };
                }

				List<String> instances = new List<String>();
				foreach (String instance in currentInstances)
				{
					instances.Add(instance);
				}

				List<String> removedInstances = RemovedInstances(instances);
				ProcessRemovedInstances(removedInstances);
				List<String> newInstances = NewInstances(instances);
				ProcessNewInstances(newInstances, perfmonCat);
			}
			catch (Win32Exception w32e)
			{
				IntroscopeLog.Logger.error(module, "Refreshing instances. category: " + perfmonCategoryName + " on server:  " + serverName + ". " + w32e.Message, (System.Exception)w32e);
				return false;
			}
			catch (InvalidOperationException)
			{
				if (IntroscopeLog.Logger.isDebugEnabled())
					IntroscopeLog.Logger.debug(module, "Refreshing instances. Perfmon category: " + perfmonCategoryName + " not found on server:  " + serverName);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Returns names reported by the server but not held, or null when there are none, never an
		/// empty list. A name whose creation returned null stays unheld, so it is offered again on
		/// each later refresh. Contains makes this a linear scan per name.
		/// </summary>
		private List<String> NewInstances(List<String> currentInstances)
		{
			List<String> prevInstances = new List<String>(instances.Keys);
			List<String> newInstances = null;
			foreach (String newIns in currentInstances)
			{
				if (!prevInstances.Contains(newIns))
				{
					if (newInstances == null)
					{
						newInstances = new List<string>();
					}
					newInstances.Add(newIns);
				}
			}
			return newInstances;
		}

		/// <summary>
		/// Mirror of NewInstances: held names that the server no longer reports, or null when none.
		/// </summary>
		private List<String> RemovedInstances(List<String >currentInstances)
		{
			List<String> prevInstances = new List<String>(instances.Keys);
			List<String> removedInstances = null;
			foreach (String oldIns in prevInstances)
			{
				if (!currentInstances.Contains(oldIns))
				{
					if (removedInstances == null)
					{
						removedInstances = new List<string>();
					}
					removedInstances.Add(oldIns);
				}
			}
			return removedInstances;
		}

		private bool ProcessRemovedInstances(List<String> removedInstances)
		{
			if (removedInstances != null)
			{
				foreach (String oldIns in removedInstances)
				{
                    if (IntroscopeLog.Logger.isDebugEnabled())
                        IntroscopeLog.Logger.debug(module, "Removing instance: " + oldIns + " for Perfmon category: " + perfmonCategoryName + " on server:  " + serverName);
					// Looked up before removal so the instance can still be cleared after it
					// leaves the dictionary.
					SPPerfmonInstance instance = instances[oldIns];
					instances.Remove(oldIns);
					instance.Clear();
					instance = null;
				}
			}
			return true;
		}
		/// <summary>
		/// Counters for each new name are read from the same category object that supplied the
		/// names.
		/// </summary>
		private bool ProcessNewInstances(List<String> newInstances, PerformanceCounterCategory cat)
		{
			if (newInstances != null)
			{
				foreach (String newIns in newInstances)
				{
                    if (IntroscopeLog.Logger.isDebugEnabled())
                        IntroscopeLog.Logger.debug(module, "Adding instance: " + newIns + " for Perfmon category: " + perfmonCategoryName + " on server:  " + serverName);
					SPPerfmonInstance instance = SPPerfmonInstance.CreateSPPerfmonInstance(newIns, cat.GetCounters(newIns), perfmonObject);
					if (instance != null)
					{
						AddPerfmonInstance(instance);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns true and schedules the next re-query when the deadline has passed. Example: now
		/// 10000, deadline 0 gives true and a new deadline of 10000 plus the poll interval; calls
		/// before that deadline give false.
		/// </summary>
		private bool TimeToRequeryForInstances()
		{
            if (SystemGlue.currentTimeMillis() > nextInstanceBrowseTime)
			{
				nextInstanceBrowseTime = SystemGlue.currentTimeMillis() + spProps.PERFMON_INSTANCE_REFRESH_POLL_INTERVAL_VALUE;
				return true;
			}
			return false;
		}
		#endregion   Detect Removed or Added perfmon instances in this category
	}
}
