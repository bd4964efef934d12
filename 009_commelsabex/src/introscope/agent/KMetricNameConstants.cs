using System;

namespace com.melsabex.introscope.agent
{
	/// <summary>
	/// A collection of well-known metric name constants.
	/// </summary>
	public class KMetricNameConstants
	{
		// --------------------------------------------------------------------------------
		// Generic constants

		/// <summary> A "Metric" node that doesn't fit into any particular category, which tells us that
		/// it's a blamed metric rather than a resource-based metric.
		/// </summary>
		public const System.String kBlamedPrefix = "Called ";

		/// <summary> A "Metric" node that is not under a resource.</summary>
		public const System.String kNoResourceBlamedPrefix = "Metric";

		/// <summary> If registerStaticMetric could not register a name because an exception was thrown that indicated
		/// a problem with the name, this value is returned instead.
		/// </summary>
		public const System.String kPlaceHolderCategory = "Invalid Names";
		/// <summary>
		/// Every placeholder name sits under kPlaceHolderCategory, separated by ':'.
		/// </summary>
		public static readonly System.String kPlaceHolderIntegerConstantName = kPlaceHolderCategory + ":Invalid name given for an integer constant metric";
		public static readonly System.String kPlaceHolderLongConstantName = kPlaceHolderCategory + ":Invalid name given for a long constant metric";
		public static readonly System.String kPlaceHolderStringConstantName = kPlaceHolderCategory + ":Invalid name given for a string constant metric";
		public static readonly System.String kPlaceHolderDeterministicIntegerName = kPlaceHolderCategory + ":Invalid name given for a deterministic integer metric";
		public static readonly System.String kPlaceHolderIntegerAverageName = kPlaceHolderCategory + ":Invalid name given for an integer duration metric";
		public static readonly System.String kPlaceHolderIntegerRateName = kPlaceHolderCategory + ":Invalid name given for an integer rate metric";
		public static readonly System.String kPlaceHolderIntegerSaturationName = kPlaceHolderCategory + ":Invalid name given for an integer saturation metric";
		public static readonly System.String kPlaceHolderIntegerFluctuatingCounterName = kPlaceHolderCategory + ":Invalid name given for an integer fluctuating counter metric";
		public static readonly System.String kPlaceHolderIntegerAggregatingFluctuatingCounterName = kPlaceHolderCategory + ":Invalid name given for an aggregating integer fluctuating counter metric";
		public static readonly System.String kPlaceHolderIntegerMonotonicallyIncreasingCounterName = kPlaceHolderCategory + ":Invalid name given for an integer monotonically increasing counter metric";
		public static readonly System.String kPlaceHolderLongAverageName = kPlaceHolderCategory + ":Invalid name given for a long duration metric";
        public static readonly System.String kPlaceHolderDistributionStatisticsName = kPlaceHolderCategory + ":Invalid name given for a distribution statistics metric";
		public static readonly System.String kPlaceHolderLongFluctuatingCounterName = kPlaceHolderCategory + ":Invalid name given for a long fluctuating counter metric";
		public static readonly System.String kPlaceHolderLongMonotonicallyIncreasingCounterName = kPlaceHolderCategory + ":Invalid name given for a long monotonically increasing counter metric";
		public static readonly System.String kPlaceHolderLongIntervalCounterName = kPlaceHolderCategory + ":Invalid name given for a long interval counter metric";
		public static readonly System.String kPlaceHolderStringIndividualEventsName = kPlaceHolderCategory + ":Invalid name given for a string metric";

		/// <summary> When creating a resource for metrics, certain parts of a metric name
		/// cannot include certain characters.  We use this array to know what to look for,
		/// and can use it to figure out what to replace offending characters with.
		/// </summary>
		public static readonly System.Char[] kIllegalResourceChars = new System.Char[]{':'};

		/// <summary> A character that is safe to use when replacing one of the characters
		/// in kIllegalResourceChars[].  Must not be one of the characters in that array.
		/// </summary>
		public const char kResourceReplacementChar = '_';

		// When registering static metrics, need these two strings to pass on to the
		// ConflictingTypesException constructor.

		/// <summary> When creating a conflicting type exception, the metric name needs to be followed by this string.</summary>
		public const System.String kConflictingTypeSuffixPartOne = " (conflicting type ";

		/// <summary> After the metric name has been appended, the base type's name needs to be followed by this string.</summary>
		public const System.String kConflictingTypeSuffixPartTwo = " )";

		// --------------------------------------------------------------------------------
		// Session Component metrics

		/// <summary> The count of session component method invocations.
		/// </summary>
		public const System.String kTotalMethodInvocationString = "Total Method Invocations";
		/// <summary> The session component method invocation rate.
		/// </summary>
		public const System.String kComponentRateString = "Method Invocations Per Second";
		/// <summary> The average session component method invocation response time.
		/// </summary>
		public const System.String kComponentAverageString = "Average Method Invocation Time (ms)";
		/// <summary> The instantaneous number of session component method invocations.
		/// </summary>
		public const System.String kComponentCountString = "Concurrent Method Invocations";


		// --------------------------------------------------------------------------------
		// Distributed method metrics

		/// <summary> The method invocation rate.
		/// </summary>
		public const System.String kMethodRateString = "Method Invocations Per Second";
		/// <summary> The average method invocation response time.
		/// </summary>
		public const System.String kMethodAverageString = "Average Method Invocation Time (ms)";
		/// <summary> The instantaneous number of method invocations.
		/// </summary>
		public const System.String kMethodCountString = "Concurrent Method Invocations";


		// --------------------------------------------------------------------------------
		// Generic HTTP Request-Response metrics

		/// <summary> The count of HTTP responses.  (There is not yet a count of HTTP requests.)
		/// </summary>
		public const System.String kResponseRateString = "Responses Per Second";
		/// <summary> The count of HTTP responses since the last time this count was queried.
		/// </summary>
		public const System.String kResponsesPerInterval = "Responses Per Interval";
		/// <summary> The average HTTP response time.
		/// </summary>
		public const System.String kResponseAverageString = "Average Response Time (ms)";
		/// <summary> Used when calling sub(), where we need to escape the parentheses we just added.
		/// </summary>
		public const System.String kResponseAverageStringEscaped = "Average Response Time \\(ms\\)";
		/// <summary> The instantaneous number of active HTTP requests.
		/// </summary>
		public const System.String kConcurrentInvocations = "Concurrent Invocations";
		/// <summary> The count of HTTP error responses since the last time this count was queried.
		/// </summary>
		public const System.String kErrorsPerInterval = "Errors Per Interval";
		/// <summary> A suffix appended to normal response/error metric names
		/// to create the error metric name.  (We need this very soon so we
		/// can distinguish them in metric graphs.)
		/// </summary>
		public static readonly System.String kErrorsMetricSuffix = ":" + kErrorsPerInterval;
		/// <summary> The number of stalled requests,
		/// added for Apache - slowloris project.
		/// </summary>
		public const System.String kStallCount = "Stall Count";
		/// <summary> The count of faults since the last time this count was queried.
		/// </summary>
		public const System.String kFaultsPerInterval = "SOAP Faults Per Interval";

		/// <summary> Each type of metric has a key that is stored in the fMetricsMap member of a
		/// RequestResponse2Monitor.  Each distinct request type has a tuple of metrics
		/// (response time, errors, and concurrency), although errors are also reported
		/// as requests are completed for efficiency.
		/// </summary>
		public const System.String kResponseTimeKey = "responsetimemetric";
		/// <summary> The perInterval metrics are e.g. errors per interval.
		/// </summary>
		public const System.String kPerIntervalKey = "perintervalmetric";
		/// <summary> The concurrent metrics are concurrent invocations.
		/// </summary>
		public const System.String kConcurrentKey = "concurrentmetric";
		/// <summary> The name of the group node under which the null URL metrics are
		/// reported.
		/// </summary>
		public const System.String kDefaultUrlGroupName = "Default";
		/// <summary> The category name for those URLs that represent requests for resources
		/// rather than Servlets.
		/// </summary>
		public const System.String kResourcesUrlGroupName = "Resources";


		// --------------------------------------------------------------------------------
		// Java Socket metrics

		/// <summary> The category under which socket metrics are placed.
		/// </summary>
		public const System.String kSocketCategory = "Sockets";
		/// <summary> The  metric name under which the input bandwidth is placed.*
		/// </summary>
		public const System.String kSocketInputBandwidth = "Input Bandwidth (Bytes Per Second)";
		/// <summary> The  metric name under which the output bandwidth is placed.
		/// </summary>
		public const System.String kSocketOutputBandwidth = "Output Bandwidth (Bytes Per Second)";
		/// <summary> The host to use if none is found.
		/// </summary>
		public const System.String kSocketUnknownHost = "Unknown Host";
		/// <summary>
		/// Host name used when a DNS lookup did not resolve.
		/// </summary>
		public const System.String kSocketUnresolvedHost = "Unresolved DNS";
		/// <summary> The host to use if the hostnames are "127.0.0.1".
		/// </summary>
		public const System.String kSocketLocalHost = "localhost";
		/// <summary> The metric names under which those hostnames are placed, if they are reported.
		/// </summary>
		public const System.String kSocketAcceptsPerInterval = "Accepts Per Interval";
		/// <summary>
		/// Socket per-interval and concurrency metric names follow here.
		/// </summary>
		public const System.String kSocketOpensPerInterval = "Opens Per Interval";
		public const System.String kSocketClosesPerInterval = "Closes Per Interval";
		public const System.String kSocketConcurrentReaders = "Concurrent Readers";
		public const System.String kSocketConcurrentWriters = "Concurrent Writers";


		// --------------------------------------------------------------------------------
		// Server Network Layer metrics

		/// <summary> The category assigned to client machines.
		/// </summary>
		public const System.String kClientCategory = "Client";
		/// <summary> The category assigned to server machines.
		/// </summary>
		public const System.String kServerCategory = "Server";
		/// <summary> The category name for those Servers to which we are making connections.
		/// </summary>
		public const System.String kBackendsCategory = "Backends";
		/// <summary> The category name for those clients to whom we are making connections.
		/// </summary>
		public const System.String kFrontendsCategory = "Frontends";


		// --------------------------------------------------------------------------------
		// EJB Context metrics

		/// <summary> The metric node name in management EJBContext root
		/// </summary>
		public const System.String kEJBKey = "manageejbcontext";


		// --------------------------------------------------------------------------------
		// UDP metrics

		/// <summary> The  category under which UDP metrics are placed.
		/// </summary>
		public const System.String kUDPCategory = "UDP";
		/// <summary> The full metric name (category + name) under which the input bandwidth is placed.
		/// </summary>
		public static readonly System.String kUDPInputBandwidth = kUDPCategory + ":" + kSocketInputBandwidth;
		/// <summary> The full metric name (category + name) under which the output bandwidth is placed.
		/// </summary>
		public static readonly System.String kUDPOutputBandwidth = kUDPCategory + ":" + kSocketOutputBandwidth;


		// --------------------------------------------------------------------------------
		// File System metrics

		/// <summary> The category name for aggregate File System metrics, such as read rates.
		/// </summary>
		public const System.String kFileSystemCategory = "File System";
		/// <summary>
		/// Full metric names built as category, ':' and name.
		/// </summary>
		public static readonly System.String kFileInputRate = kFileSystemCategory + ":File Input Rate (Bytes Per Second)";
		public static readonly System.String kFileOutputRate = kFileSystemCategory + ":File Output Rate (Bytes Per Second)";
		// --------------------------------------------------------------------------------
		// Thread metrics

		/// <summary> The category name for the aggregate thread metrics, such as active count.
		/// </summary>
		public const System.String kThreadsCategory = "Threads";
		/// <summary> The name given to the number of active threads.
		/// </summary>
		public const System.String kActiveThreads = "Active Threads";


		// --------------------------------------------------------------------------------
		// Server Network Layer metrics

		/// <summary> The category name for those named sockets, i.e. ports, to which Servers can attach.
		/// </summary>
		public const System.String kPortCategory = "Port";


		// --------------------------------------------------------------------------------
		// JDBC metrics

		/// <summary> The database driver name used if no name is known.
		/// </summary>
		public const System.String kUnknownDatabaseDriverName = "Unknown Driver";
		/// <summary>
		/// JDBC query and update metric names.
		/// </summary>
		public const System.String kQueryRateString = "Queries Per Second";
		public const System.String kQueryAverageString = "Average Query Time (ms)";
		public const System.String kUpdateRateString = "Updates Per Second";
		public const System.String kUpdateAverageString = "Average Update Time (ms)";

		// ------------------------------------------------------
		// CPU metrics

		/// <summary> The category name for aggregate CPU metrics, such as utilization
		/// used by the process and by the aggregate system.
		/// </summary>
		public const System.String kCPUCategory = "CPU";
		/// <summary> The Category name prefix for each processor's metrics, such as utilization
		/// by the process and by the aggregate system.
		/// </summary>
		public const System.String kIndividualCPUCategory = "Processor ";
		/// <summary> The public metric name for the number of processors for overall CPU
		/// load calculations.
		/// </summary>
		public const System.String kCPUCount = "Processor Count";
		/// <summary> The public metric name for the process's processor utilization.
		/// </summary>
		public const System.String kCPUProcessUtilization = "Utilization % (process)";
		/// <summary> The public metric name for the aggregate's processor utilization.
		/// </summary>
		public const System.String kCPUAggregateUtilization = "Utilization % (aggregate)";


		// ------------------------------------------------------
		// Agent metrics

		/// <summary> The public metric name for the Agent's process ID.
		/// </summary>
		public const System.String kProcessIDMetric = "ProcessID";
		/// <summary> The public metric name for the time at which this agent was launched.
		/// </summary>
		public const System.String kLaunchTime = "Launch Time";
		/// <summary> Public metric names published by the agent as part of its naming agent.
		/// </summary>
		public const System.String kVirtualMachine = "Virtual Machine";
		/// <summary>
		/// Agent naming metrics. Both the Java and the .NET version names exist here side by side.
		/// </summary>
		public const System.String kJavaVersion = "Java Version";
        public const System.String kDotNetVersion = ".NET Version";
		public const System.String kAgentBuildAndReleaseVersion = "Build and Release";
		public const System.String kAgentType = "Agent Type";

		// ------------------------------------------------------
		// Agent Stats metrics

		public const System.String kAgentStatsBuildAndReleaseVersion = "Agent Stats:Build and Release";
        /// <summary>
        /// '|' separates nested categories and ':' comes before the metric name. For example,
        /// kCores becomes "Agent Stats|Sustainability|Compute Unit Metrics:Cores".
        /// </summary>
        public const System.String kComputeUnitMetrics = "Agent Stats|Sustainability|Compute Unit Metrics";
        public const System.String kCores = kComputeUnitMetrics + ":Cores";
        public const System.String kMemory = kComputeUnitMetrics + ":Memory";
        public const System.String kCloudMetrics = "Agent Stats|Cloud";
        public const System.String kCloudServiceProvider = kCloudMetrics + ":Service Provider";
        public const System.String kCloudServicePlan = kCloudMetrics + ":Service Plan";

		// ------------------------------------------------------
		// Host metrics

		/// <summary> The category name for aggregate Host metrics.
		/// </summary>
		public const System.String kHostCategory = "Host";
		/// <summary>
		/// Host metric names built under kHostCategory.
		/// </summary>
		public static readonly System.String kWallClockTime = kHostCategory + ":Wall Clock Time";
		public static readonly System.String kOperatingSystem = kHostCategory + ":Operating System";
		public static readonly System.String kIPAddress = kHostCategory + ":IP Address";


		// ------------------------------------------------------
		// GC Heap metrics

		public const System.String kGCHeapCategory = "GC Heap";
		/// <summary>
		/// GC heap metric names built under kGCHeapCategory.
		/// </summary>
		public static readonly System.String kGCBytesTotal = kGCHeapCategory + ":Bytes Total";
		public static readonly System.String kGCBytesInUse = kGCHeapCategory + ":Bytes In Use";


		// ------------------------------------------------------
		// App metrics

		public static readonly System.String kAppsCategory = kFrontendsCategory + "|Apps";
		public const System.String kUnknownAppName = "UnknownApp";
		public const System.String kRootContextName = "rootContext";

		

		// ------------------------------------------------------
		// URL metrics

		public const System.String kURLsCategory = "URLs";
		public const System.String kUnknownURLName = "UnknownURL";


		// ------------------------------------------------------
		// Exception metrics

		public const System.String kExceptionsCategory = "Exceptions";
		/// <summary>
		/// Exception log metric names built under kExceptionsCategory.
		/// </summary>
		public static readonly System.String kCaughtExceptionsLog = kExceptionsCategory + ":Caught Exceptions Log";
		public static readonly System.String kThrownExceptionsLog = kExceptionsCategory + ":Thrown Exceptions Log";
		

		// ------------------------------------------------------
		// System Output metrics

		public const System.String kSystemOutputCategory = "System Logs";
		/// <summary>
		/// Standard output and error log names built under kSystemOutputCategory.
		/// </summary>
		public static readonly System.String kSystemOutputLog = kSystemOutputCategory + ":Standard Output";
		public static readonly System.String kSystemErrorLog = kSystemOutputCategory + ":Standard Error";


        // ------------------------------------------------------
        // Threshold MethodTimer metrics

        public const System.String kThresholdMethodTimerOverThresholdCount = "Over Threshold Count";
        public const System.String kThresholdMethodTimerUnderThresholdCount = "Under Threshold Count";


		// ------------------------------------------------------
		// Default Names

		public const System.String kWebspherePMICategory = "WebSpherePMI";

		/// <summary>
		/// Fallback values used when the real value is unavailable. Most are "Unknown", but the JVM
		/// architecture fallback is empty.
		/// </summary>
		public const System.String kUnknownAgent = "Unknown";
		public const System.String kUnknownMetric = "Unknown";
		public const System.String kUnknownOSName = "Unknown";
		public const System.String kUnknownVMVendor = "Unknown";
		public const System.String kUnknownVMVersion = "Unknown";
		public const System.String kUnknownIPAddress = "Unknown";
		public const System.String kUnknownAgentVersion = "Unknown";
		public const System.String kUnknownProcessID = "Unknown";
		public const System.String kUnknownJVMArch = "";

		// ------------------------------------------------------
		// Misc constants

		public const System.String kToStringThrewException = "unable to get toString value";

		/// <summary>
		/// Property key for application naming.
		/// </summary>
		public const System.String kAppNamingKey = "introscope.agent.appnaming";
		public const System.String kDistributionStatisticsNodeName = "distribution statistics";

		// --------------------------------------------------------------------------------
		// Constructor

		/// <summary> This class has no instance constructor.
		/// </summary>
		private KMetricNameConstants()
		{
		}
	}
}
