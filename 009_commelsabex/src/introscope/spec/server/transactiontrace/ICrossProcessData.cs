using com.melsabex.util.feedback;

namespace com.melsabex.introscope.spec.server.transactiontrace
{
    /// <summary>
    /// A sequence number is unique only together with its correlation ID, because different agents
    /// may reuse a sequence under different IDs.
    /// </summary>
    public interface ICrossProcessData 
    {
        string getCorrelationID();

        /// <summary>
        /// Return the cross-Process Data sequence. Different agents are allowed to share the
        /// same sequence number but only for different cross-process correlation ids.
        /// </summary>
        int getSequence();

        /// <summary>
        /// This and the other mutators take the current data and a feedback channel as arguments,
        /// not just this instance.
        /// </summary>
        void incrementCrossProcessData(ICrossProcessData currentData, IModuleFeedbackChannel feedback);

        void decrementCrossProcessData(ICrossProcessData currentData, IModuleFeedbackChannel feedback);

        /// <summary>
        /// Return if the cross process data has been marked for sympathetic cross JVM tracing.
        /// </summary>
        bool isMarkedForSympatheticCrossJVMTracing();

        void markForSympatheticCrossJVMTracing(ICrossProcessData currentData, IModuleFeedbackChannel feedback);

        /// <summary>
        /// Indicates how many visits to this node have been marked or used as reporting marks.
        /// </summary>
        int getReportingMark();
    }
}
