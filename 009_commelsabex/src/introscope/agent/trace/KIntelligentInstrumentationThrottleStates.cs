namespace com.melsabex.introscope.agent.trace
{
    /// <summary>
    /// Throttle states used internally by the agent that implements Intelligent Instrumentation.
    /// </summary>
    public class KIntelligentInstrumentationThrottleStates
    {
        /// <summary>
        /// Defines a status for Transaction Trace signifying Throttling Not required
        /// </summary>
        public const int kTransactionTraceThrottleState_None = 0;

        /// <summary>
        /// Defines a status for Transaction Trace signifying Reduce Intelligent Instrumentation
        /// </summary>
        public const int kTransactionTraceThrottleState_ReduceII = 1;

        /// <summary>
        /// Defines a status for Transaction Trace signifying Disable Intelligent Instrumentation
        /// </summary>
        public const int kTransactionTraceThrottleState_DisableII = 2;

        /// <summary>
        /// Defines a status for Error Snapshot signifying Throttling Not required
        /// </summary>
        public const int kErrorSnapshotThrottleState_None = 5;

        /// <summary>
        /// Defines a status for Error Snapshot signifying Reduce Intelligent Instrumentation
        /// </summary>
        public const int kErrorSnapshotThrottleState_ReduceII = 6;

        /// <summary>
        /// Defines a status for Error Snapshot signifying Disable Intelligent Instrumentation
        /// </summary>
        public const int kErrorSnapshotThrottleState_DisableII = 7;

        /// <summary>
        /// Holds only constants. Transaction trace states are 0 to 2 and error snapshot states are
        /// 5 to 7, so the two sets do not overlap.
        /// </summary>
        public KIntelligentInstrumentationThrottleStates()
        {
        }
    }
}
