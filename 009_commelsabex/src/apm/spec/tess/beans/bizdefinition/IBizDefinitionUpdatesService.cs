/*
 * Declares both sides of business-definition change distribution. A publisher accepts reset-all,
 * add, update and remove batches for processes, transactions and components, and each call returns
 * an int. A registration service lets listeners subscribe with a callback wrapper and search
 * filters. Each subscription returns a string registration ID, which is later used to change
 * filters or deregister.
 */
using com.melsabex.isengard.messageprimitives.service;

namespace com.melsabex.apm.spec.tess.beans.bizdefinition
{
    public interface IBizDefinitionUpdatesPublisherService : IMessageService
    {
        /// <summary>
        /// The same four operations repeat for each entity kind, matching the handler sets in the
        /// update callback interfaces.
        /// </summary>
        int businessProcessResetAll(BusinessProcess[] bp);
        int businessProcessAdd(BusinessProcess[] bps);
        int businessProcessUpdate(BusinessProcess[] bps);
        int businessProcessRemove(BusinessProcess[] bps);
        int businessTransactionResetAll(BusinessTransaction[] bt);
        int businessTransactionAdd(BusinessTransaction[] bts);
        int businessTransactionUpdate(BusinessTransaction[] bts);
        int businessTransactionRemove(BusinessTransaction[] bts);
        int transactionComponentResetAll(TransactionComponent[] tcs);
        int transactionComponentAdd(TransactionComponent[] tcs);
        int transactionComponentUpdate(TransactionComponent[] tcs);
        int transactionComponentRemove(TransactionComponent[] tcs);
    }

    public interface IBizDefinitionUpdatesRegistrationService : IMessageService
    {
        string registerForBPUpdates(BizProcessUpdatesCallbackWrapper callback, SearchFilter[] searchFilters);
        string registerForBTUpdates(BizTransactionUpdatesCallbackWrapper callback, SearchFilter[] searchFilters);
        string registerForTCUpdates(TransactionComponentUpdatesCallbackWrapper callback, SearchFilter[] searchFilters);
        /// <summary>
        /// Comprehensive component registrations share the component callback wrapper type, and
        /// this interface has no separate filter-update or deregister method for them.
        /// </summary>
        string registerForComprehensiveTCUpdates(TransactionComponentUpdatesCallbackWrapper callback, SearchFilter[] searchFilters);
        void updateBPSearchFilters(string registrationID, SearchFilter[] searchFilters);
        void updateBTSearchFilters(string registrationID, SearchFilter[] searchFilters);
        void updateTCSearchFilters(string registrationID, SearchFilter[] searchFilters);
        void deRegisterFromBPUpdates(string registrationID);
        void deRegisterFromBTUpdates(string registrationID);
        void deRegisterFromTCUpdates(string registrationID);
    }
}
