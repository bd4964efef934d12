namespace com.melsabex.rave.agent.api {
    /// <summary>
    /// Agent metrics to track
    /// </summary>
    public struct IRaveAgentServerConstants_Fields {
        public static readonly string METRIC_NAME = "ChangeDetector.AgentID";
        /** old metric name, needed for 3.x support */
        public static readonly string OLD_METRIC_NAME = "ChangeDetector.AgentName";
        public static readonly string CHANGE_DETECTOR_ROOT_NAME = "ChangeDetector";
        public static readonly string DATASOURCES_ROOT_NAME = "DataSources";
        public static readonly string DATA_POINTS_TOTAL = "Total Changes";
        public static readonly string DATA_POINTS_HAVING_CONTENT = "Total Changes With Content";
        public static readonly string ADDITION_TOTAL = "Total Addition Changes";
        public static readonly string DELETIONS_TOTAL = "Total Deletion Changes";
        public static readonly string MODIFICATIONS_TOTAL = "Total Modification Changes";
        public static readonly string DATA_POINTS_PER_INTERVAL = "Changes Sent Per Interval";
        public static readonly string COMPLETED_SCANS = "Total Completed Scans";
        /// <summary>
        /// Used in the agent name to determine the connection to the change detector server
        /// This is sent in every message from the client.  The server trims off this prefix
        /// to determine the original agent name we want in the UI, e.g. AgentNameElement.
        /// </summary>
        public static readonly string CHANGE_DETECTOR_AUTO_ID = "CDAID_";
    }

    /// <summary>
    /// Agent to delegate change results to
    /// </summary>
    public struct IRaveAgentService_Fields {
        /// <summary>
        /// The full type name plus an underscore forms the prefix for service names.
        /// </summary>
        public static readonly string SERVICE_PREFIX = typeof(IRaveAgentService).FullName + "_";
    }
}
