/*
 * Declares two query services over business definitions. One returns deleted business processes
 * and transactions. The other looks up processes, transactions and transaction components in full,
 * by id, by parent id or by search filters.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.isengard.messageprimitives.service;

namespace com.melsabex.apm.spec.tess.beans.bizdefinition
{
    public interface IBizDefModsLibrary : IMessageService
    {
        BusinessProcess[] findDeletedBusinessProcesses();
        BusinessTransaction[] findDeletedBusinessTransactions();
        /// <summary>
        /// Narrows the deleted transactions to those under one business process id.
        /// </summary>
        BusinessTransaction[] findDeletedBusinessTransactionsByBPId(LongGlue bpId);
    }

    public interface IBizDefinitionLibrary : IMessageService
    {
        BusinessProcess[] findAllBusinessProcess();
        BusinessProcess findBusinessProcessById(LongGlue id);
        BusinessTransaction[] findAllBusinessTransactions();
        BusinessTransaction findBusinessTransactionById(LongGlue id);
        BusinessTransaction[] findBusinessTransactionsByBPId(LongGlue bpId);
        BusinessTransaction[] findBusinessTransactions(SearchFilter[] matchingFilters);
        /// <summary>
        /// The comprehensive component lookups are separate from the plain ones and come in
        /// unfiltered, per-transaction and filtered forms.
        /// </summary>
        TransactionComponent[] findComprehensiveTransactionComponents();
        TransactionComponent[] findAllTransactionComponents();
        TransactionComponent[] findComprehensiveTransactionComponentsByBTId(LongGlue btId);
        TransactionComponent findTransactionComponentById(LongGlue id);
        TransactionComponent[] findTransactionComponentsByBTId(LongGlue btId);
        /// <summary>
        /// Filtered lookups take an array of SearchFilter, the same type used when registering for
        /// updates.
        /// </summary>
        TransactionComponent[] findTransactionComponents(SearchFilter[] matchingFilters);
        TransactionComponent[] findComprehensiveTransactionComponents(SearchFilter[] filters);
    }
}
