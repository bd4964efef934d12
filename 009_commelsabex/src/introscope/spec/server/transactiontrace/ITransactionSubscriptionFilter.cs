namespace com.melsabex.introscope.spec.server.transactiontrace
{
    /// <summary>
    /// Indicates whether a Trace Filter passes.
    /// </summary>
    public interface ITransactionSubscriptionFilter 
    {
        /// <summary>
        /// Evaluated against the root component of the trace; true means the filter passes.
        /// </summary>
        bool ITransactionTraceFilter_passesFilter(TransactionComponentData root);
    }
}
