namespace com.melsabex.introscope.agent.leakhunter {
    /// <summary>
    /// Central source of metric names used in the LeakHunter domain.
    /// &lt;P&gt;
    /// 
    /// None of these values can be changed without breaking support for existing instantiations of LeakHunter.
    /// </summary>
    internal sealed class KLeakHunterMetricNames {
        public const string kLeakHunterResource = "LeakHunter";
        /// <summary>
        /// This separator defeats duplicate node name checks
        /// </summary>
        public const string kPotentialLeakFieldNameIndexSeparator = " #";

        public static readonly string kTrackedLeakCount = kLeakHunterResource + ":Tracked Collection Count";
        public static readonly string kPotentialLeakCount = kLeakHunterResource + ":Potential Leak Count";
        public static readonly string kTrackedLeakAllocationRate = kLeakHunterResource + ":Tracked Collection Allocate Rate";
        /// <summary>
        /// Potential-leak metrics live under a "LeakHunter|" node, with each attribute added by one
        /// of the suffixes below.
        /// </summary>
        public static readonly string kPotentialLeakPrefix = kLeakHunterResource + '|';
        public static readonly string kPotentialLeakClassNameSuffix = ":Collection Class";
        public static readonly string kPotentialLeakAllocationMethodNameSuffix = ":Allocation Method";
        public static readonly string kPotentialLeakAllocationTimeSuffix = ":Allocation Time";
        public static readonly string kPotentialLeakAllocationStackTraceSuffix = ":Allocation Stack Trace";
        public static readonly string kPotentialLeakCurrentSizeSuffix = ":Size";
        public static readonly string kPotentialLeakCurrentlyLeakingSuffix = ":Currently Leaking";
        public static readonly string kPotentialLeakFieldNameSuffix = ":Field Name";

        private KLeakHunterMetricNames() {
        }
    }
}
