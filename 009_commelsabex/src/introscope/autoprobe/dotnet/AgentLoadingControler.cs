/*
 * Decides once per process whether the monitoring agent should load. It builds a set of candidate
 * names for the process, then tests them against include and exclude regular expressions read from
 * an agent profile. GetProbableAgentNames derives the names: for IIS worker processes it uses the
 * site name, the virtual path, the physical folder name or the AppDomain friendly name. For any
 * other process it joins the exe name and the friendly name. ShouldLoadAgent reads the
 * environment, loads the profile, applies the patterns through MatchPattern and can write a status
 * log. It caches its verdict in static fields, so later calls return the first result.
 */
using com.melsabex.dotnetglue;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.properties;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Hosting;

namespace com.melsabex.introscope.autoprobe.dotnet
{
    class AgentLoadingControler
    {
        //Indicates whether the agent need to be loaded in this process
        private static volatile bool shouldStartAgent = true;
        /// <summary>
        /// Gate that lets only the first caller of ShouldLoadAgent run the evaluation; a caller
        /// arriving while that evaluation is still running returns the current default of true.
        /// </summary>
        private static AtomicBoolean agentStartCheckEvaluated = new AtomicBoolean(false);
        //Evaluates the probable Agent Names for the process
        private static HashSetGlue probableAgentNames;

        /// <summary>
        /// Fills the static set once and returns the cached set on every later call; the set is
        /// stored before it is filled, so an exception partway leaves a partial set cached.
        /// </summary>
        private static HashSetGlue GetProbableAgentNames()
        {
            if (probableAgentNames != null)
            {
                return probableAgentNames;
            }
            probableAgentNames = new HashSetGlue();
            try
            {
                String probableAgent = null;
                String exeName = System.Diagnostics.Process.GetCurrentProcess().ProcessName + ".exe";
                // Only the IIS worker process names take the web-hosting branch; every other
                // process falls to the exe-plus-friendly-name branch.
                if (exeName.Equals("w3wp.exe") || exeName.Equals("aspnet_wp.exe"))
                {
                    //for iis w3wp add site name
                    //check for virtual path

                    probableAgent = HostingEnvironment.SiteName;
                    if (!String.IsNullOrEmpty(probableAgent))
                        probableAgentNames.add(probableAgent);
                    // A virtual path of "/" becomes an empty string after the slash is stripped,
                    // so a root application falls through to the physical-folder lookup below.
                    probableAgent = HttpRuntime.AppDomainAppVirtualPath;
                    if (probableAgent != null && probableAgent.StartsWith("/"))
                    {
                        probableAgent = probableAgent.Substring(1);
                        if (!String.IsNullOrEmpty(probableAgent))
                            probableAgentNames.add(probableAgent);

                    }
                    if (probableAgent == null || probableAgent.Length == 0)
                    {
                        //for iis without virtual path
                        try
                        {
                            // If this property throws, probableAgent keeps its previous value,
                            // which may be null or empty, and the friendly-name fallback below
                            // then applies.
                            probableAgent = HttpRuntime.AppDomainAppPath;
                        }
                        catch (Exception)
                        {
                        }
                        if (probableAgent != null)
                        {
                            // Takes the last folder of the physical path, for example
                            // "C:\inetpub\shop\": endIndex 15 is a backslash, so it becomes 14,
                            // LastIndexOf finds 10, and Substring(11, 4) gives "shop".
                            int endIndex = probableAgent.Length - 1;
                            if (probableAgent[endIndex] == '\\')
                            {
                                endIndex--;
                            }
                            int startIndex = probableAgent.LastIndexOf('\\', endIndex);
                            probableAgent = probableAgent.Substring(startIndex + 1, endIndex - startIndex);
                            if (!String.IsNullOrEmpty(probableAgent))
                                probableAgentNames.add(probableAgent);
                        }
                    }
                    if (probableAgent == null || probableAgent.Length == 0)
                    {
                        //for IIS we are not getting appvirtualpath, uri and appdomain friendlyname, 
                        probableAgent = CoreCompat.GetAppDomainFriendlyName();
                        if (!String.IsNullOrEmpty(probableAgent))
                            probableAgentNames.add(probableAgent);
                    }
                }
                else if (probableAgent == null || probableAgent.Length == 0)
                {
                    String appDomainFriendlyname = CoreCompat.GetAppDomainFriendlyName();
                    if (exeName.Equals(appDomainFriendlyname))
                    {
                        probableAgent = exeName;
                    }
                    else
                    {
                        // For example "MyService.exe" with friendly name "MyDomain" gives
                        // "MyService.exe_MyDomain".
                        probableAgent = exeName + "_" + appDomainFriendlyname;
                    }
                    probableAgentNames.add(probableAgent);
                }
            }
            catch (Exception)
            {
            }

            return probableAgentNames;
        }


        /// <summary>
        /// Writes only when logging is on and a writer was opened, so callers can log
        /// unconditionally.
        /// </summary>
        private static void LogMessage(bool logStatus, StreamWriter streamWriter, String msg)
        {
            if (logStatus && (streamWriter != null))
                streamWriter.WriteLine(msg);
        }

        //If this process matches any of the patterns
        //then return true. Else return false.
        private static bool MatchPattern(String[] inputPattern, String[] targets)
        {
            // Returns true on the first pattern that matches any target. Patterns are unanchored
            // and case-insensitive, so "shop" also matches "myshop". An invalid pattern throws out
            // to the caller.
            if ((inputPattern == null) || (targets == null))
                return false;

            foreach (String searchString in inputPattern)
            {
                Regex re = new Regex(searchString, RegexOptions.IgnoreCase);
                foreach (String target in targets)
                {
                    Match m = re.Match(target);
                    if (m.Success)
                        return true;
                }
            }
            return false;
        }

        public static bool ShouldLoadAgent()
        {
            StreamWriter logWriter = null;
            bool defaultFilteringEnableStatus = false;
            // Only the first call evaluates; any later call skips straight to returning the stored
            // verdict.
            if (agentStartCheckEvaluated.compareAndSet(false, true))
            {
                try
                {
                    String filteringStatus = System.Environment.GetEnvironmentVariable(PreAgentShim.KAgentFilteringEnabledPropertyKey);
                    // A non-empty variable that does not parse as true, such as "false" or "abc",
                    // returns true and skips the profile. A value of "true" forces filtering on
                    // whatever the profile says.
                    Boolean.TryParse(filteringStatus, out defaultFilteringEnableStatus);
                    if (!String.IsNullOrEmpty(filteringStatus) && (!defaultFilteringEnableStatus))
                        return true;
                    //This is also the case that even IIS filtering is not important then there will be no profile path
                    //and agent will be loaded as earlier.
                    String agentProfilePath = System.Environment.GetEnvironmentVariable("com.melsabex.introscope.agentProfile");
                    IndexedProperties agentProperties = new IndexedProperties();
                    // If the profile variable is unset, OpenRead throws. The catch below then
                    // leaves the agent enabled.
                    StreamReader streamReader = new StreamReader(File.OpenRead(agentProfilePath));
                    agentProperties.load(streamReader);
                    streamReader.Close();
                    object[] probableAgentsObj = GetProbableAgentNames().toArray();

                    String[] probableAgents = new String[probableAgentsObj.Length];
                    for (int i = 0; i < probableAgentsObj.Length; i++)
                    {
                        probableAgents[i] = probableAgentsObj[i].ToString();
                    }

                    // The first candidate names the log file. An empty name set makes this index
                    // throw, and the agent then stays enabled.
                    String filteringLogName = probableAgents[0];

                    //let's see if this process needs to be filtered or not.
                    bool filteringEnabled = defaultFilteringEnableStatus || agentProperties.getBooleanProperty(PreAgentShim.KAgentFilteringEnabledPropertyKey, false);
                    bool loggingEnabled = agentProperties.getBooleanProperty(PreAgentShim.KAgentFilteringLoggingEnabledPropertyKey, false);
                    if (filteringEnabled)
                    {
                        //$Agent_HOME/logs/FilteringStatus_.log  - This will be the log file 
                        String logName = agentProfilePath.Substring(0, agentProfilePath.LastIndexOf(Path.DirectorySeparatorChar) + 1) + "logs" + Path.DirectorySeparatorChar + "FilteringStatus_" + filteringLogName + ".log";
                        if (loggingEnabled)
                            logWriter = new StreamWriter(File.OpenWrite(logName));

                        LogMessage(loggingEnabled, logWriter, "Probable Agent Filtering Names = " + String.Join(",", probableAgents));
                        //If excludes are defined, then filtering out on basis of that
                        String[] filterExclude = agentProperties.safeGetSeparatedProperty(PreAgentShim.KAgentFilteringExcludesPropertyKey, ",");
                        // Exclusions take precedence: a match here blocks loading even if an
                        // include pattern would also match.
                        if ((filterExclude != null) && MatchPattern(filterExclude, probableAgents))
                        {
                            //Do not load the agent
                            shouldStartAgent = false;
                        }
                        else
                        {
                            String[] filterInclude = agentProperties.safeGetSeparatedProperty(PreAgentShim.KAgentFilteringIncludesPropertyKey, ",");
                            // With no include list every process not excluded loads; with one, at
                            // least one candidate name must match.
                            if ((filterInclude == null) || MatchPattern(filterInclude, probableAgents))
                            {
                                //Load the agent
                                shouldStartAgent = true;
                            }
                            else
                            {
                                //Do not load the agent
                                shouldStartAgent = false;
                            }
                        }
                        if (shouldStartAgent)
                            LogMessage(loggingEnabled, logWriter, "Loaded the agent in this appdomain");
                        else
                            LogMessage(loggingEnabled, logWriter, "Did not load the agent in this appdomain");

                    }
                }
                catch (Exception) { }
                finally
                {
                    // Runs even when evaluation threw, so the status log is closed on every path.
                    if (logWriter != null)
                    {
                        logWriter.Close();
                        logWriter.Dispose();
                    }
                }
            }
            // Without filtering enabled, or after any exception, this stays at its initial true.
            return shouldStartAgent;
        }
    }
}
