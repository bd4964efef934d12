/*
 * Holds the configuration keys, separators, names and default values for performance-counter
 * collection, and defines PerfMonPattern, which matches a category, an optional instance and a
 * counter name against three separate Glob patterns. A pattern built without an instance glob
 * reports no instance and matches no instance name. ToString joins the glob patterns back together
 * with a pipe.
 */
using com.melsabex.util;
using com.melsabex.util.feedback; 

namespace com.melsabex.introscope.agent.perfmon
{
    /// <summary>
    /// Every member is a static read-only value. sModule is the only one built from another member.
    /// </summary>
    public class KPerfMonConstants
    { 
        public static readonly string kPerfMonEnableKey = "introscope.agent.perfmon.enable";
        public static readonly string kPerfMonEnglishCultureEnabledKey = "introscope.agent.perfmon.culture.english.enabled";
        public static readonly string kPerfMonPatternFilterKey = "introscope.agent.perfmon.metric.filterPattern";
        public static readonly string kPerfMonAveragePatternKey = "introscope.agent.perfmon.metric.filterPattern.average";
        public static readonly string kPerfMonPollingInterval = "introscope.agent.perfmon.metric.pollIntervalInSeconds";
        public static readonly string kPerfMonMetricLimitKey = "introscope.agent.perfmon.metric.limit";

        public static readonly string kPerfMonAgentExpression = "introscope.agent.perfmon.agentExpression";

        public static readonly string kPerfMonCategoryBrowseIntervalKey = "introscope.agent.perfmon.category.browseIntervalInSeconds";
        public static readonly string kPerfMonCategoryBrowseEnabled = "introscope.agent.perfmon.category.browseEnabled";

        public static readonly string kAgentMonitoredApps = "introscope.agent.dotnet.monitorApplications";

        public static readonly string kPerfMonPatternFilterSeparator = ",";
        public static readonly string kAgentMonitoredAppSeparator = ",";

        public static readonly string kPerfMonAgentApplicationName = "PerfMonCollectorAgent";
        public static readonly string kPerfMonServiceName = "PerfMonService";
        public static readonly string kPerfMonThreadName = "PerfMonServiceThread";
        public static readonly string kPerfMonBehaviorName = "PerfMonBehavior";

        public static readonly char kPerfMonMetricNameChar = '_';
        public static readonly string kPerfMonPrefix = "PerfMon";
        /// <summary>
        /// Static field initializers run in textual order, so this must stay below
        /// kPerfMonServiceName; placed above it, the Module would be built before that name is
        /// assigned.
        /// </summary>
        public static readonly Module sModule = new Module(kPerfMonServiceName);

        public static readonly string kOSProcessNamePropertyPlaceholder = "{osprocessname}";

        public static readonly long kDefaultPollingInterval = 15;
        public static readonly long kDefaultMetricLimitSentinel = 1000;
        public static readonly long kDefaultCategoryPollInterval = 600;

        /// <summary>
        /// Two wildcards joined by a pipe, the same separator PerfMonPattern.ToString puts between
        /// its parts.
        /// </summary>
        public static readonly string kDefaultAgentExpression = "*|*";
    }

    public class PerfMonPattern
    {
        /// <summary>
        /// This is an instance field, not a static one, and only ToString reads it.
        /// </summary>
        public readonly string kPatternSeparator = "|";

        /// <summary>
        /// instanceNameGlob stays null when the two-argument constructor is used.
        /// matchInstanceName, hasInstance and ToString all test that null to tell the two forms of
        /// pattern apart.
        /// </summary>
        private Glob categoryNameGlob;
        private Glob instanceNameGlob;
        private Glob counterNameGlob;

        // Pattern with no instance name
        public PerfMonPattern(string categoryNamePattern,
            string counterNamePattern)
        {
            // The instance glob is left null here, so hasInstance reports false for patterns built
            // this way.
            this.categoryNameGlob = new Glob(categoryNamePattern);
            this.counterNameGlob = new Glob(counterNamePattern);
        }

        // Pattern with optional instance name
        public PerfMonPattern(string categoryNamePattern,
            string instanceNamePattern,
            string counterNamePattern)
        {
            this.categoryNameGlob = new Glob(categoryNamePattern);
            this.instanceNameGlob = new Glob(instanceNamePattern);
            this.counterNameGlob = new Glob(counterNamePattern);
        }

        public bool matchCategory(string categoryName)
        {
            bool result = this.categoryNameGlob.matches(categoryName);

            return result;
        }

        public string getCategoryName()
        {
            return this.categoryNameGlob.getPattern();
        }

        public bool matchCounterName(string counterName)
        {
            bool result = this.counterNameGlob.matches(counterName);

            return result;
        }

        public bool matchInstanceName(string instanceName)
        {
            // Without an instance glob, no instance name matches; the pattern does not treat a
            // missing instance as matching everything.
            if (this.instanceNameGlob == null)
                return false;

            bool result = this.instanceNameGlob.matches(instanceName);

            return result;
        }

        public bool hasInstance()
        {
            return (this.instanceNameGlob != null);
        }

        /// <summary>
        /// Category patterns "A*" and counter "B" print as "A*|B"; with an instance pattern "C"
        /// added, they print as "A*|C|B".
        /// </summary>
        public override string ToString()
        {
            if (this.instanceNameGlob == null)
            {
                return this.categoryNameGlob.getPattern() + kPatternSeparator + 
                    this.counterNameGlob.getPattern();
            }
            else
            {
                return this.categoryNameGlob.getPattern() + kPatternSeparator +
                    this.instanceNameGlob.getPattern() + kPatternSeparator +
                    this.counterNameGlob.getPattern();
            }
        }
    }
}
