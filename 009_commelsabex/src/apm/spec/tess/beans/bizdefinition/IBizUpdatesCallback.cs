/*
 * Declares the listener side of business-definition updates, with one callback interface per
 * entity kind: processes, transactions and components. Each has reset-all, add, update and remove
 * handlers that receive the affected array. They mirror the publisher operations but return
 * nothing. Each also extends the callback and message-pipe data interfaces.
 */
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.messageprimitives.pipe;

namespace com.melsabex.apm.spec.tess.beans.bizdefinition
{
    public interface IBizProcessUpdatesCallback : ICallback, IMessagePipeData
    {
        void businessProcessResetAll(BusinessProcess[] bp);
        void businessProcessAdd(BusinessProcess[] bps);
        void businessProcessUpdate(BusinessProcess[] bps);
        void businessProcessRemove(BusinessProcess[] bps);
    }

    public interface IBizTransactionUpdatesCallback : ICallback, IMessagePipeData
    {
        void businessTransactionResetAll(BusinessTransaction[] bt);
        void businessTransactionAdd(BusinessTransaction[] bts);
        void businessTransactionUpdate(BusinessTransaction[] bts);
        void businessTransactionRemove(BusinessTransaction[] bts);
    }

    public interface ITransactionComponentUpdatesCallback : ICallback, IMessagePipeData
    {
        void transactionComponentResetAll(TransactionComponent[] tcs);
        void transactionComponentAdd(TransactionComponent[] tcs);
        void transactionComponentUpdate(TransactionComponent[] tcs);
        void transactionComponentRemove(TransactionComponent[] tcs);
    }
}
