/*
 * Discovers Windows performance counters that match configured patterns and turns each one into a
 * metric view that is polled on every run. ITimestampedRunnable_execute drives a small state
 * machine. The first call, and each call after an error, builds patterns from agent properties,
 * maps matching categories to those patterns, records current w3wp process IDs and browses the
 * categories to create views. Later calls poll every view. They browse again when the category
 * poll interval has passed, or when a new w3wp process ID appears, in which case everything is
 * reset first. Views live in fViews keyed by generated metric name and are capped by the service's
 * metric threshold.
 */
using System;
using System.Reflection;
using System.Collections;
using System.Diagnostics;
using System.Management;
using System.Globalization;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.agent.stat;
using com.melsabex.util.feedback;
using Module = com.melsabex.util.feedback.Module;
using com.melsabex.util;
using com.melsabex.util.heartbeat;
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.agent.perfmon
{
	public class PerfMonBehavior : ITimestampedRunnable
	{
		// ========================================================================
		// static fields
		// ========================================================================
		private static readonly int kProcessNameIndex = 1;
		private static readonly int kAgentNameIndex = 2;
		
		// ========================================================================
		// constants
		// ========================================================================
        private const byte kInitialState= 0;
        private const byte kWillReportForAgent= 2;
        private const byte kWillNotReportForAgent= 3;
        /// <summary>
        /// init returns this on failure; the next execute resets all state and calls init again.
        /// </summary>
        private const byte kErrorInitialState= 4;

		// ========================================================================
		// fields
		// ========================================================================
		private readonly IAgent fAgent;
		private readonly PerfMonService fService;
		private readonly IModuleFeedbackChannel fFeedback;
		private readonly System.Globalization.CultureInfo ENGLISH_CULTURE = new CultureInfo("en-US");
		
		private readonly Glob fAgentMatcher;
		
		private readonly ArrayList fPatterns = new ArrayList();
		/// <summary>
		/// Maps category name to CategoryMapping; filled by buildCategories and walked by
		/// browseCategories.
		/// </summary>
		private readonly Hashtable fCategoryMappings = new Hashtable();
		// key metricName associated value - the aggregate upon which to gen metric data
		private readonly Hashtable fViews = new Hashtable();
		/// <summary>
		/// Overwritten by every browse, including the first one inside init.
		/// </summary>
		private long nextCategoryBrowseTime = -1;
		
		/// <summary>
		/// Maps w3wp process ID to decorated instance name. buildCategories inserts each current ID
		/// with a null value, which decorateInstanceName reads as not yet named.
		/// </summary>
		private readonly Hashtable fProcessIDs = new Hashtable();
		/// <summary>
		/// Maps app pool name to the number of w3wp processes already named for that pool; used to
		/// number later ones.
		/// </summary>
		private readonly Hashtable fProcessInstances = new Hashtable();
		/// <summary>
		/// Once a lookup fails this is set, and decorateInstanceName skips app pool naming for the
		/// life of this object; reset does not clear it.
		/// </summary>
		private bool fIsFailedToGetAppPoolName = false;
        private byte fState;
		
		// Keeps track if limit has been reached
		private bool fLoggedMetricThresholdReached = false;

		/// <summary>
		/// Cached result of GetCategories; null after reset, so the next mapping build fetches a
		/// fresh list.
		/// </summary>
		private PerformanceCounterCategory[] fCategories;
		private String[] fAveragePatterns;
		private ArrayList fAverageStartPatterns = new ArrayList();
		private ArrayList fAverageEndPatterns = new ArrayList();
		private ArrayList fAverageExactPatterns = new ArrayList();

        // performance counter cache
        private static long fLastCounterCachePurge = SystemGlue.currentTimeMillis();
		
        /// <summary>
        /// Static, so it is shared by every PerfMonBehavior and every view; maps metric name to
        /// PerformanceCounterCache.
        /// </summary>
        private static Hashtable fCounterCache = new Hashtable();
        
		/// <summary> Holds our cached performance counter values
		/// </summary>
        private class PerformanceCounterCache
        {
            /// <summary>
            /// Static: loaded once for all cache entries from the polling interval property, given
            /// in seconds and stored in milliseconds, so 15 becomes 15000. A configured 0 leaves
            /// the field at 0, so the property is read again on each call.
            /// </summary>
            private static long fPollingInterval;
            public float fLastValue;
            public long fLastQueryTime;

            public float Query(IAgent agent, PerformanceCounter counter)
            {
                if (fPollingInterval == 0)
                {
                    fPollingInterval = (long)agent.IAgent_getIndexedProperties().getLongProperty(KPerfMonConstants.kPerfMonPollingInterval, KPerfMonConstants.kDefaultPollingInterval) * 1000;
                }

                long currentTime = SystemGlue.currentTimeMillis();
                // Reads the counter only once the stored reading is older than the interval. With
                // 15000 ms, calls at 100000, 110000 and 116000 read, reuse, then read again, since
                // 16000 exceeds 15000. fLastQueryTime starts at 0, so the first call reads
                // whenever the clock value exceeds the interval.
                if (currentTime - fLastQueryTime > fPollingInterval)
                {
                    fLastQueryTime = currentTime;
                    fLastValue = counter.NextValue();
                }
                return fLastValue;
            }
        }

		/// <summary>
		/// Returns the reading for metricName and reads the passed counter only when its cache
		/// entry is new or stale. Within the interval, the counter passed by a later call is not
		/// consulted.
		/// </summary>
		public static float QueryCachedCounter(IAgent agent, String metricName, PerformanceCounter counter)
		{
            //Flush the perf mon counter cache every 5 minutes
            if (SystemGlue.currentTimeMillis() - fLastCounterCachePurge > 300000)
            {
                // Dropping every entry makes the next query for each metric read its counter
                // regardless of the interval, and discards entries for metrics no longer polled.
                fCounterCache.Clear();
                fLastCounterCachePurge = SystemGlue.currentTimeMillis();
            }

			PerformanceCounterCache cache=null;
			// A missing entry gets a fresh cache whose zero timestamp forces an immediate read.
			if (!fCounterCache.ContainsKey(metricName))
			{
				cache = new PerformanceCounterCache();
				fCounterCache[metricName] = cache;
			}
			else
			{
				cache = (PerformanceCounterCache) fCounterCache[metricName];
			}
			cache.Query(agent, counter);
			return cache.fLastValue;
		}
		
		/// <summary>
		/// Takes the agent, feedback channel and agent matcher from the service; no counters are
		/// touched until the first execute.
		/// </summary>
		internal PerfMonBehavior(PerfMonService service)
		{
			fService = service;
			fAgent = service.getAgent();
			fFeedback = service.getFeedback();
			fAgentMatcher = new Glob(service.getAgentMatcher());
		}
		
		// ========================================================================
		// private methods
		// ========================================================================
		static Module sModule = new Module("PerfMon");

		// We will recreate our suite of patterns
		private bool resetIfNecessary	()
		{
			// Returns true when a new w3wp process ID forced a rebuild, which tells
			// doWorkForInterval to browse at once.
			bool resetDone = false;
			long t0 = SystemGlue.currentTimeMillis();

			System.Diagnostics.Process[] procList = System.Diagnostics.Process.GetProcessesByName("w3wp");
			for (int i=0;i<procList.Length;i++)
			{
				//does process exist in hashtable
				Process proc=procList[i];
				// Only IDs not seen yet trigger the rebuild; IDs of processes that exited stay in
				// the table until the next reset.
				if (!fProcessIDs.ContainsKey(proc.Id))
				{
					resetDone = true;
					//if the process does not exist, we have a new w3wp process; reset the pattern selection criteria.
					fFeedback.info("Reset perfmon monitor criteria due to new w3wp process ID detected: " + proc.Id);
					reset();
					buildCategories();
					// One new ID is enough, and buildCategories re-records all current IDs, so the
					// scan stops here.
					break;
				}
			}
			fFeedback.debug("The check/reset of w3wp process instance change took " + (SystemGlue.currentTimeMillis() - t0) + " ms.");
			return resetDone;
		}
		
		private void  reset	()
		{
			fPatterns.Clear();
			fCategoryMappings.Clear();
			
			// Each view unregisters its accumulator; failures are swallowed so that one bad view
			// does not stop the rest from being destroyed.
			foreach (IPerfMonDataView view in fViews.Values)
			{
				try
				{
					view.destroy();
				}
				catch (Exception)
				{
				}
			}
			fViews.Clear();
			
			fLoggedMetricThresholdReached = false;
			fCategories = null;
			fProcessIDs.Clear();
			fProcessInstances.Clear();

			// Nulling fAveragePatterns makes getDataView re-read the average property on its next
			// call.
			fAveragePatterns = null;
			fAverageStartPatterns.Clear();
			fAverageEndPatterns.Clear();
			fAverageExactPatterns.Clear();
		}

		/// <summary>
		/// Needs cleared state: fCategoryMappings.Add and fProcessIDs.Add throw on keys already
		/// present, so every caller except the first init resets before calling this.
		/// </summary>
		private void  buildCategories()
		{
			String[] pmFilterProps = fAgent.IAgent_getIndexedProperties().safeGetSeparatedProperty(KPerfMonConstants.kPerfMonPatternFilterKey, KPerfMonConstants.kPerfMonPatternFilterSeparator);
			String[] monitoredApps = fAgent.IAgent_getIndexedProperties().safeGetSeparatedProperty(KPerfMonConstants.kAgentMonitoredApps, KPerfMonConstants.kAgentMonitoredAppSeparator);
			
			// Placeholder entries are expanded once per monitored app before they are parsed into
			// patterns.
			pmFilterProps = resolvePlaceholders(pmFilterProps, monitoredApps);
			generatePatterns(pmFilterProps);
			
			IDictionaryEnumerator mappingEnum = (IDictionaryEnumerator) createCategoryMappings().GetEnumerator();
			while (mappingEnum.MoveNext())
			{
				fCategoryMappings.Add(mappingEnum.Key, mappingEnum.Value);
			}
			// Recording current IDs here means resetIfNecessary fires only for w3wp processes
			// started after this point.
			System.Diagnostics.Process[] procList = System.Diagnostics.Process.GetProcessesByName("w3wp");
			for (int i=0;i<procList.Length;i++)
			{
				fProcessIDs.Add(procList[i].Id, null);
			}
		}

		/// <summary>
		/// Builds patterns and mappings, does the first browse, and returns the state for the next
		/// execute. An ArgumentException is logged only at debug level and any other exception at
		/// error level; both leave the object in the error state to be reset and retried.
		/// </summary>
		private byte init(long nowInMillis)
		{
			try
			{
				buildCategories();
				fFeedback.info("Started reporting counter metrics.");
            
				doBrowseForInterval(nowInMillis);
			}
			catch (ArgumentException ae)
			{
                fFeedback.debug("Error while attempting to look up PerfMon categories: " + ae.Message + ".  Will re-attempt next polling period.");
                return kErrorInitialState;
			}
			catch (Exception e)
			{
                fFeedback.error("Error while attempting to look up PerfMon categories: " + e.Message + ".  Will re-attempt next polling period.");
				fFeedback.debug(e);
                return kErrorInitialState;
			}
            // Reached only when building and browsing both finished without an exception.
            return kWillReportForAgent;
		}

		/// <summary> Logs a message because the limit was reached
		/// </summary>
		private void  logLimitHasBeenReached()
		{
			// Logs once until reset clears the flag, so hitting the cap on every browse does not
			// repeat the message.
			if (!fLoggedMetricThresholdReached)
			{
				fFeedback.verbose("Metric limit of " + fService.getMetricThresholdLimit() + " has been reached");
				fLoggedMetricThresholdReached = true;
			}
		}
		
		/// <summary> Determines wether the maximum amount of views has been reached 
		/// </summary>
		/// <returns> true if maximum amount of views has been reached
		/// </returns>
		private bool hasReachedViewLimit()
		{
			// With a limit of 100, the hundredth view makes this true and no 101st view is
			// created.
			return (fViews.Count >= fService.getMetricThresholdLimit());
		}

		// == ITimestampedRunnable methods ==
		public void  ITimestampedRunnable_execute(long nowInMillis)
		{
			// When English culture is enabled, the caller's culture is saved here and restored
			// after the switch, so counter work runs under en-US without leaving it set on the
			// thread.
			CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
			if (fService.IsEnglishCultureEnabled())
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = ENGLISH_CULTURE;
			}
            switch (fState)
            {
                case PerfMonBehavior.kInitialState:
                    fState = init(nowInMillis);
                    break;
                case PerfMonBehavior.kWillReportForAgent:
                    doWorkForInterval(nowInMillis);
                    break;
                // Error state: clears any partial views and mappings, then tries init again during
                // this same call.
                case PerfMonBehavior.kErrorInitialState:
                    reset();
                    fState = init(nowInMillis);
                    break;
                case PerfMonBehavior.kWillNotReportForAgent:
                    // Do nothing for this polling interval.
                    break;
                default:
                    break;
            }
			if (fService.IsEnglishCultureEnabled())
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
			}
		}
		// == End ITimestampedRunnable methods ==
		
		/// <summary> Polls the agent view for casting to metric count.  
		/// </summary>
		/// 
        /// <param name="nowInMillis"> the time

		/// </param>
		private void  doWorkForInterval(long nowInMillis)
		{
			bool resetByNewProcessID = resetIfNecessary();
			// Browses at once after a process-triggered rebuild; otherwise browses only when the
			// browse time has come and category polling is enabled. Views are polled every time
			// either way.
			if (resetByNewProcessID || ((nowInMillis >= nextCategoryBrowseTime) && fService.getCategoryPollEnabled()))
			{
				doBrowseForInterval(nowInMillis);
			}
			doViewForInterval(nowInMillis);
        }
		private void  doBrowseForInterval(long nowInMillis)
		{
            long browseStartTime = SystemGlue.currentTimeMillis(); // Get the elapse browse start time

			browseCategories();
            
			long browseEndTime = SystemGlue.currentTimeMillis(); // Get the elapse browse end time
            
            fFeedback.verbose("Category browse took " + (browseEndTime - browseStartTime) + " ms.");
            
			// The next browse is timed from the passed timestamp, not from the end of the browse:
			// now 60000 with a 300000 interval schedules 360000.
			nextCategoryBrowseTime = nowInMillis + fService.getCategoryPollTimeInterval();
		}
        
        private void doViewForInterval(long nowInMillis)
        {
            long viewStartTime = SystemGlue.currentTimeMillis(); // Get the elapse poll view start time

			pollViews();
            
			long viewEndTime = SystemGlue.currentTimeMillis(); // Get the elapse poll view end time
            
            fFeedback.verbose("Poll views took " + (viewEndTime - viewStartTime) + " ms.");
        }

		/// <summary>
		/// Hashtable.Add throws on a duplicate key, so both callers check ContainsKey first.
		/// </summary>
		private void  addView(Object key, Object value)
		{
			fViews.Add(key, value);
		}

        /// <summary>
        /// Expands each filter entry that contains the process-name placeholder once per monitored
        /// app. The app name has ".exe" and anything after it cut off, and "*" appended, so app
        /// "MyApp.exe" yields a copy with the placeholder replaced by "MyApp*". Expanded copies
        /// come before the original entry, which is always kept. A null list yields an empty array.
        /// </summary>
        private static String[] resolvePlaceholders(String[] list, String[] monitoredApps)
        {
            ArrayList result = new ArrayList();
            if (list != null)
            {
                for (int pos = 0; pos < list.Length; pos++)
                {
                    string s = (string)list[pos];
                    if (s.IndexOf(KPerfMonConstants.kOSProcessNamePropertyPlaceholder, 0) >= 0)
                    {
                        for (int i = 0; i < monitoredApps.Length; i++)
                        {
                            String next = new string(s.ToCharArray());
                            int exeIndex = monitoredApps[i].IndexOf(@".exe");
                            String appName = (exeIndex >= 0) ? monitoredApps[i].Substring(0, exeIndex) : monitoredApps[i];
                            next = StringUtils.replace(next, KPerfMonConstants.kOSProcessNamePropertyPlaceholder, 
                                appName + "*");
                            result.Add(next);
                        }
                    }
                    result.Add(s);
                }
            }
            return (String[])result.ToArray(typeof(System.String));
        }

		private Hashtable createCategoryMappings()
		{
			if (fCategories == null)
			{
                // The category list is fetched once and reused until reset nulls it, so categories
                // added later are seen only after a rebuild.
                fCategories = PerformanceCounterCategory.GetCategories();
			}
			
			Hashtable map = new Hashtable();
			
			// Every category whose name matches at least one pattern gets a mapping listing all
			// its matching patterns in fPatterns order; categories with no match are left out.
			foreach (PerformanceCounterCategory cat in fCategories)
			{
				// store interested patterns for this category 
                fFeedback.trace(KPerfMonConstants.sModule, "############### ->Category: " + cat.CategoryName);

                foreach (PerfMonPattern pattern in fPatterns)
				{
					if (pattern.matchCategory(cat.CategoryName))
					{
						CategoryMapping mapping = (CategoryMapping) map[cat.CategoryName];
						if (mapping == null)
						{
							mapping = new CategoryMapping(cat);
							map.Add(cat.CategoryName, mapping);
						}
						
						mapping.getPatternList().Add(pattern);
					}
				}
			}
            return map;
		}
		
		// This is the main browse algorithm
		// For each category that is ok based on regular expressions and compiled for polling use
		// we will browse for all possilbe instances and counters in the category mapping
		private void  browseCategories()
		{
			// Each category is browsed once per pattern in its mapping. Views already present are
			// skipped further down, so overlapping patterns do not duplicate metrics.
			IEnumerator enum_map = fCategoryMappings.Keys.GetEnumerator();
			while (enum_map.MoveNext())
			{
				String categoryName = (String) enum_map.Current;
				CategoryMapping mapping = (CategoryMapping) fCategoryMappings[categoryName];
				PerformanceCounterCategory category = mapping.getCategory();
				foreach (PerfMonPattern pattern in mapping.getPatternList())
				{
					browseCategory(category, pattern);
				}
			}
		}

		private void  browseCategory(PerformanceCounterCategory category, PerfMonPattern pattern)
		{
			// Categories without instances are browsed only with patterns that lack an instance
			// part, and categories with instances only with patterns that have one; other
			// combinations create no views.
			string[] instances = category.GetInstanceNames();
			if ((instances == null) || (instances.Length == 0) )
			{
				if (!pattern.hasInstance())
				{
					PerformanceCounter[] counters = category.GetCounters();
					browseCounters(category, counters, pattern);
				}
			}
			else
			{
				if (pattern.hasInstance() )
				{
					foreach (String instanceName in instances)
					{
						if (pattern.matchInstanceName(instanceName))
						{
							try
							{
								// The instance can disappear between GetInstanceNames and
								// GetCounters; the resulting InvalidOperationException is logged
								// at debug level and the loop moves on.
								if (category.InstanceExists(instanceName))
								{
									PerformanceCounter[] counters = category.GetCounters(instanceName);
									browseInstanceCounters(category, instanceName, counters, pattern);
								}
							}
							catch (InvalidOperationException browseEx)
							{
								fFeedback.debug("Instance does not exist in categoryProcess." + browseEx.Message);
							}
						}
					}
				}
			}
		}

		private void  browseCounters(PerformanceCounterCategory category, PerformanceCounter[] counters, PerfMonPattern pattern)
		{
			String categoryName = category.CategoryName;
			fFeedback.debug("Browsing Category counters without instances " + categoryName);
			if (!pattern.hasInstance())
			{
				foreach (PerformanceCounter counter in counters)
				{
					String counterName = counter.CounterName;
					if (pattern.matchCounterName(counterName))
					{
						// Metric names for categories without instances take the form
						// prefix|Category:Counter, such as prefix|Memory:Available MBytes, after
						// validate has replaced any ':' and '|' inside the names.
						String metricName = KPerfMonConstants.kPerfMonPrefix + '|' + validate(categoryName) + ':' + validate(counterName);
                        fFeedback.trace(KPerfMonConstants.sModule, "Metric name generated " + metricName);
						
						// Existing metric names are skipped, so a rebrowse only adds counters that
						// are new since the last pass.
						if (category.CounterExists(counterName) && !fViews.ContainsKey(metricName))
						{
							if (!hasReachedViewLimit())
							{
								IPerfMonDataView view = null;
								try
								{
									view = getDataView(categoryName, metricName, counter);
								}
								catch (Exception e)
								{
									fFeedback.debug("Could not create data view for " + metricName, e);
									// A counter whose view cannot be built is skipped; since
									// nothing was stored, the next browse tries it again.
									continue;
								}
								addView(metricName, view);
							}
							else
							{
								// Once the cap is reached, the rest of this counter list is not
								// examined.
								logLimitHasBeenReached();
								return ;
							}
						}
					}
				}
			}
			else
			{
				fFeedback.debug("Category has no instances - use a blank pattern");
				return ;
			}
		}

        private IPerfMonDataView getDataView(String categoryName, String fullMetricName, PerformanceCounter counter)
        {
			String counterName = counter.CounterName;

			IPerfMonDataView view = null;
			
			// Average patterns are loaded on the first view creation after startup or reset. If
			// the property yields null, fAveragePatterns stays null and the load repeats on every
			// call.
			if (fAveragePatterns == null)
			{
				initAveragePatterns();
			}
			// The start, end and exact lists are checked in that order, and the first match picks
			// an averaging view: counter "Avg. Disk sec/Read" with start pattern "Avg" becomes an
			// average.
			foreach (String s in this.fAverageStartPatterns)
			{
				if (counterName.StartsWith(s))
				{
					view = new LongAveragePerfMonDataView(fAgent, categoryName, fullMetricName, counter);
					fFeedback.debug("Counter " + counterName + " matches " + s + " -> using average");
					return view;
				}
			}
			foreach (String p2 in this.fAverageEndPatterns)
			{
				if (counterName.EndsWith(p2))
				{
					view = new LongAveragePerfMonDataView(fAgent, categoryName, fullMetricName, counter);
					fFeedback.debug("Counter " + counterName + " matches " + p2 + " -> using average");
					return view;
				}
			}
			foreach (String p3 in this.fAverageExactPatterns)
			{
				if (counterName.Equals(p3))
				{
					view = new LongAveragePerfMonDataView(fAgent, categoryName, fullMetricName, counter);
					fFeedback.debug("Counter " + counterName + " matches " + p3 + " -> using average");
					return view;
				}
			}
			// A counter that matches no average pattern gets a LongPerfMonDataView.
			view = new LongPerfMonDataView(fAgent, categoryName, fullMetricName, counter);
			fFeedback.debug("Counter " + counterName + " does not match any average pattern -> using counter");
			return view;
		}
		
		private void  initAveragePatterns()
		{
			fAveragePatterns = fAgent.IAgent_getIndexedProperties().safeGetSeparatedProperty(KPerfMonConstants.kPerfMonAveragePatternKey, KPerfMonConstants.kPerfMonPatternFilterSeparator);
			if (fFeedback.isVerboseEnabled())
			{
				fFeedback.verbose("PerfMon agent average matching expression is " + fAgent.IAgent_getIndexedProperties().getProperty(KPerfMonConstants.kPerfMonAveragePatternKey, "undefined"));
			}
			if (fAveragePatterns != null)
			{
				this.fAverageStartPatterns.Clear();
				this.fAverageEndPatterns.Clear();
				this.fAverageExactPatterns.Clear();
				
				foreach (String s in fAveragePatterns)
				{
					if (s != null && s.Trim().Length > 0)
					{
						// A leading "*" takes precedence over a trailing one. A lone "*" becomes
						// the empty end pattern, which every counter name ends with, so all
						// counters become averages.
						if (s.StartsWith("*"))
							this.fAverageEndPatterns.Add(s.Substring(1));
						else
						if (s.EndsWith("*"))
							this.fAverageStartPatterns.Add(s.Substring(0, (s.Length - 1) - (0)));
						else
							this.fAverageExactPatterns.Add(s);
					}
				}
			}
		}
		
		/// <summary>
		/// Extracts the app pool name that follows "-ap" in a w3wp command line, taking the text
		/// between the next pair of double quotes, so -ap "Pool1" -v yields Pool1. Without "-ap" it
		/// returns the not-found marker string.
		/// </summary>
		private String getAppPoolFromCmdLine(String cmdLine)
		{
			int apIndex = cmdLine.IndexOf("-ap");
			if (apIndex < 0)
			{
				return "AppPoolNameNotFound";
			}
			int startLoc = cmdLine.IndexOf("\"", apIndex) + 1;
			// If there is no quote after "-ap", the name starts right after those three characters
			// and ends at the next space or at the end of the string.
			if (startLoc < 1)
				startLoc = apIndex + "-ap".Length;
			int eval = cmdLine.IndexOf("\"", startLoc);
			if (eval < 0)
			{
				eval = cmdLine.IndexOf(" ", startLoc);
				if (eval < 0)
					eval = cmdLine.Length;
			}
			return cmdLine.Substring(startLoc, eval - startLoc).Trim();
		}
	
		private String getAppPoolFromProcessID(int processID)
		{
			String appPoolName = "AppPoolNameNotFound";
			// WMI lookup of the process command line. If no row comes back the not-found marker is
			// returned, and if several do the last one wins.
			String processInfoQuery = "SELECT CommandLine FROM Win32_Process WHERE ProcessId = " + processID;
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(processInfoQuery))
			{
				using (ManagementObjectCollection processInfos = searcher.Get())
				{
					foreach (ManagementObject processInfo in processInfos)
					{
						appPoolName = getAppPoolFromCmdLine((String)processInfo["CommandLine"]);
					}
				}
			}
			return appPoolName;
		}

		/// <summary>
		/// Always applies validate to the name. For w3wp instances it then swaps in a name built
		/// from the app pool, found through the process's "ID Process" counter and its command
		/// line. Results are cached by process ID in fProcessIDs, so one process keeps its name
		/// across browses.
		/// </summary>
		private void decorateInstanceName(ref String instanceName)
		{
			//get the app pool name by looking up the command line options knowing the process id 
			//after that override the instance name in calling stack
			String genericInstance=instanceName;
			instanceName = validate(instanceName);
            // After one failed lookup, w3wp instances keep only their validated generic name from
            // then on.
            if (fIsFailedToGetAppPoolName)
                return;
            //if not w3wp, ignore
			if (instanceName.StartsWith("w3wp"))
			{
				PerfMonPattern idPattern = new PerfMonPattern("Process", "w3wp*", "ID Process");
				if (idPattern.matchInstanceName(genericInstance))
				{
					PerformanceCounterCategory[] categories = PerformanceCounterCategory.GetCategories();
					foreach (PerformanceCounterCategory category in categories)
					{
						if (idPattern.matchCategory(category.CategoryName))
						{
							try
							{
							PerformanceCounter[] counters = category.GetCounters(genericInstance);
							foreach (PerformanceCounter perfCounter in counters)
							{
								if (idPattern.matchCounterName(perfCounter.CounterName) )
								{
									// The ID Process counter's value is used as the process ID,
									// truncated from float to int.
									int processID =(int) perfCounter.NextValue();
									String appPool=getAppPoolFromProcessID(processID);
									// A null value covers both IDs recorded by buildCategories and
									// IDs seen here for the first time.
									String instanceNameWithAppPool = (String) fProcessIDs[processID];
									if (instanceNameWithAppPool == null)
									{
										// no instance name associated with this process id yet
										int instanceNumber = 0;
										// Processes are numbered per pool: the first process of
										// Pool1 gets Pool1|w3wp, the second Pool1|w3wp#1 and the
										// third Pool1|w3wp#2, because the stored count is one more
										// than the last number used.
										if (fProcessInstances.ContainsKey(appPool) )
										{
											instanceNumber = (int)fProcessInstances[appPool];
											instanceNameWithAppPool = validate(appPool) + "|w3wp#" + instanceNumber;
										}
										else
										{
											instanceNameWithAppPool = validate(appPool) + "|w3wp";
										}
										fProcessIDs[processID] = instanceNameWithAppPool;
										fProcessInstances[appPool] = (instanceNumber+1);
									}
									// The decorated name contains '|', so it adds an extra segment
									// to the metric path built by browseInstanceCounters, which
									// does not validate it again.
									instanceName= instanceNameWithAppPool;
									break;
								}
							}
                            }
                            catch(Exception E)
                            {
                                // Any exception in this block disables decoration for all later
                                // instances; the current instance keeps its validated generic
                                // name.
                                fIsFailedToGetAppPoolName = true;
                                fFeedback.error("Could Not decorate the w3wp instance with App Pool Name" + E.Message + E.StackTrace);
                            }
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Metric names for instances take the form prefix|Category|Instance:Counter, using the
		/// decorated instance name. Views follow the same rules as in browseCounters (skip existing
		/// names, skip on failure, stop at the cap) but without a CounterExists check.
		/// </summary>
		private void  browseInstanceCounters(PerformanceCounterCategory category, String instanceName, PerformanceCounter[] counters, PerfMonPattern pattern)
		{
			String categoryName = category.CategoryName;
			fFeedback.debug("Browsing Category counters with instances " + categoryName);
			
			if (pattern.hasInstance())
			{
				if (pattern.matchInstanceName(instanceName))
				{
					decorateInstanceName(ref instanceName);
					foreach (PerformanceCounter counter in counters)
					{
						String counterName = counter.CounterName;
						if (pattern.matchCounterName(counterName))
						{
							// Taken out the metric type "Category" and replace with default. It's not necessary since it's under a domain.
							String metricName = KPerfMonConstants.kPerfMonPrefix + '|' + validate(categoryName) + '|' + instanceName + ':' + validate(counterName);
							fFeedback.trace(KPerfMonConstants.sModule, "Metric name generated " + metricName);
							
							
							if (!fViews.ContainsKey(metricName))
							{
								if (!hasReachedViewLimit())
								{
									IPerfMonDataView view = null;
									try
									{
										view = getDataView(categoryName, metricName, counter);
									}
									catch (Exception e)
									{
										fFeedback.debug("Could not create data view for " + metricName, e);
										continue;
									}
									addView(metricName, view);
								}
								else
								{
									logLimitHasBeenReached();
									return ;
								}
							}
						}
					}
				}
			}
			else
			{
				fFeedback.debug("Category has instances - need to specify a pattern for instance names");
				return ;
			}
		}

		/// <summary>
		/// Each entry is split on '|' and trimmed. Three parts give category, instance and counter
		/// patterns, two parts give category and counter, and any other count is dropped; for
		/// example, "Processor|_Total|% Processor Time" yields a three-part pattern.
		/// </summary>
		private void  generatePatterns(String[] patterns)
		{
			if (patterns != null)
			{
				for (int i = 0; i < patterns.Length; i++)
				{
					fFeedback.debug("Raw pattern read " + patterns[i]);
					String[] patternSet = StringUtils.parseAndTrimList(patterns[i],"|");
					if (patternSet.Length == 3)
					{
						// Category Name Pattern
						String p0 = patternSet[0];
						// Instance Name Pattern
						String p1 = patternSet[1];
						// Counter Name Pattern
						String p2 = patternSet[2];
						
						fFeedback.trace(KPerfMonConstants.sModule, "Category Name Pattern" + p0);
						fFeedback.trace(KPerfMonConstants.sModule, "Instance Name Pattern" + p1);
						fFeedback.trace(KPerfMonConstants.sModule, "Counter Name Pattern" + p2);

						fPatterns.Add(new PerfMonPattern(p0, p1, p2));
					}
					else if (patternSet.Length == 2)
					{
						// Category Name Pattern
						String p0 = patternSet[0];
						// default is any name
						// Counter Name Pattern
						String p1 = patternSet[1];
						fPatterns.Add(new PerfMonPattern(p0, p1));
						fFeedback.trace(KPerfMonConstants.sModule, "Category Name Pattern" + p0);
						fFeedback.trace(KPerfMonConstants.sModule, "Counter Name Pattern" + p1);
					}
					else
					{
						// Ignore this pattern, don't include in fPatterns
					}	
				}
			}
		}

		/// <summary>
		/// Replaces ':' and '|', the separators used in generated metric names, with the configured
		/// metric-name character, so a category or counter name cannot add path segments or a
		/// second colon.
		/// </summary>
		private String validate(String name)
		{
			String n1 = name.Replace(':', KPerfMonConstants.kPerfMonMetricNameChar);
			return n1.Replace('|', KPerfMonConstants.kPerfMonMetricNameChar);
		}

		private void  pollViews()
		{
			ArrayList deletedViews = new ArrayList();
			
			// Views that throw on update are destroyed and their keys collected; removing them
			// from fViews inside this foreach would invalidate the Hashtable enumerator.
			foreach (System.Collections.DictionaryEntry e in fViews)
			{
                IPerfMonDataView view = (IPerfMonDataView)e.Value;
				try	
				{
                    view.update();
				}
				catch (Exception)
				{
					view.destroy();
					deletedViews.Add(e.Key);
				}
			}
			
			// remove those views that are bad from tbl
			foreach (String s in deletedViews)
			{
				// Removal does not stop a view from coming back: a later browse recreates any view
				// whose counter still matches.
				fViews.Remove(s);
			}
		}
	}
}
