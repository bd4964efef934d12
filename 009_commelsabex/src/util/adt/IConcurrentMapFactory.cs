/*
 * Declares the contract that concurrent map factories implement, together with a set of shared
 * name constants. ConcurrentFactoryLoader loads ConcurrentMapFactory by name and casts it to this
 * interface, so any type loaded that way must implement it. The methods take an implementation
 * class name, a cache name and a size, and one newConcurrentCache overload also takes a secondary
 * flag and a Mutex. Results come back as plain objects, so callers must cast them.
 */
using System;
using com.melsabex.util.container;

namespace com.melsabex.util.adt
{
	/// <summary> Factory to create ConcurrentMap objects - when one or more caches is selected
	/// in MelsabexEnterpriseManagement.profile.properties melsabex.concurrent.map.factory
	/// this class becomes a more relevant due to some non-tv3 caches
    /// being created by using this class
	/// 
	/// </summary>
	public partial interface IConcurrentMapFactory
	{
		/// <summary>
		/// Returns object rather than a map type, so the caller casts the result to whatever the
		/// named class produces.
		/// </summary>
		System.Object getConcurrentCache(System.String className, System.String cacheName, int size_Renamed);

        System.Object newConcurrentCache(System.String className, System.String cacheName, int size, bool secondary, Mutex editMutex);
        System.Object newConcurrentCache(System.String className, System.String cacheName, int size);
    }

	public partial struct IConcurrentMapFactory_Fields
	{
		/// <summary>
		/// These are static readonly fields, not const, so their values are read at run time and
		/// are not copied into the code that references them.
		/// </summary>
		public static readonly System.String kFeedbackChannelDebugCacheName = "FeedbackChannelDebugCache";
		public static readonly System.String kFeedbackChannelInfoCacheName = "FeedbackChannelInfoCache";
		public static readonly System.String kFeedbackChannelVerboseCacheName = "FeedbackChannelVerboseCache";
		public static readonly System.String kFeedbackChannelErrorCacheName = "FeedbackChannelErrorCache";
		public static readonly System.String kFeedbackChannelWarnCacheName = "FeedbackChannelWarnCache";
		public static readonly System.String kFeedbackChannelTraceCacheName = "FeedbackChannelTraceCache";
		public static readonly System.String kServletContextMapCacheName = "ServletContextMapCache";
		public static readonly System.String kSQLStatementToBlameKeyMapName = "statementToBlameKey";
		public static readonly System.String kObjectToBlameKeyMapName = "ObjectToBlameKeyMap";
		public static readonly System.String kSQLStatementToSQLMapName = "statementToSql";
		public static readonly System.String kSQLRawToNormalizedMapName = "rawToNormalized";
		public static readonly System.String kSQLUrlToFormatStringMapName = "urlToFormatString";
		public static readonly System.String kSQLConnectionToNameMapName = "connectionToName";
		public static readonly System.String kSQLConnectionToURLMapName = "connectionToURL";
		public static readonly System.String kSustainabilityMetrics = "sustainabilityMetrics";
		public static readonly System.String kAgentMetricPoolMapName = "AgentMetricPool";
		public static readonly System.String kManagedSocketInputName = "managedSocketInput";
		public static readonly System.String kManagedSocketOutputName = "managedSocketOutput";
        public static readonly System.String kStalledThreads = "StalledThreads";
        public static readonly System.String kReportedStalledThreads = "ReportedStalledThreads";
        public static readonly System.String kReportingStallInvocationData = "ReportingStallInvocationData";
		public static readonly System.String kFrontendUrlGroups = "FrontendUrlGroups";
		public static readonly System.String kBackendUrlGroups = "BackendUrlGroups";
	}
}
