/*
 * Notified of added and removed transaction trace filters, and asked whether a named business
 * transaction needs tracing.
 */
#region

using com.melsabex.introscope.spec.server.transactiontrace;

#endregion

namespace com.melsabex.introscope.agent
{
    public interface ICEMFilterListener
    {
        void cemFilterCreated(CEMBusinessTransactionTraceFilter[] cemFilter);
        void cemFilterRemoved(CEMBusinessTransactionTraceFilter[] cemFilter);
        bool isTraceRequestedFor(string bizTrxName);
    }
}
