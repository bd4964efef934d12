/*
 * Receives the root component data of a transaction so that it can be reported.
 */
using TransactionComponentData = com.melsabex.introscope.spec.server.transactiontrace.TransactionComponentData;

namespace com.melsabex.introscope.agent.transactiontrace
{
    public interface ITransactionTraceListener
    {
        void ITransactionTraceListener_reportTransaction(TransactionComponentData root);
    }
}
