using System;
using InvocationData = com.melsabex.introscope.agent.trace.InvocationData;
using TransactionCollectStatus = com.melsabex.introscope.agent.transactiontrace.TransactionCollectStatus;
using ITransactionTraceFilter = com.melsabex.introscope.spec.server.transactiontrace.ITransactionTraceFilter;

namespace com.melsabex.introscope.agent.trace.cas
{
    /// <summary>
	/// Represents a cache local to a transaction.
	/// It holds filter statuses, pending filter information, etc.
	/// </summary>
	public interface ITransactionCache
	{
        com.melsabex.dotnetglue.java.util.ListGlue getTransactionInstanceList();

        bool isTransactionAborted();

        /// <summary>
        /// Values are kept for the life of this transaction's cache only.
        /// </summary>
        Object putInCache(Object key, Object value_Renamed);

		Object getFromCache(Object key);

        TransactionCollectStatus getTransactionCollectionStatus();
        void setTransactionCollectStatus(TransactionCollectStatus tcs);

        ITransactionElement getStartTransactionElement();
        void setStartTransactionElement(ITransactionElement element);

        /// <summary>
        /// The pending filter array and its status array are set together, so they must stay the
        /// same length.
        /// </summary>
        com.melsabex.dotnetglue.java.util.MapEntryGlue[] getPendingFilterArray();

        Object[] getPendingFilterStatusArray();

        void setPendingFilterArray(com.melsabex.dotnetglue.java.util.MapEntryGlue[] pendingFilterArray, Object[] pendingFilterStatusArray);

        ITransactionTraceFilter[] getfTailFilterArray();

        void setfTailFilterArray(ITransactionTraceFilter[] fTailFilterArray);

        IStallPoint getStallPoint();

        /// <summary>
        /// Hash code of the thread that owns this transaction.
        /// </summary>
        int getThreadHashCode();

        /// <summary>
        /// Errors already seen in this transaction, so each is counted once.
        /// </summary>
        com.melsabex.dotnetglue.java.util.HashSetGlue getErrorsSeenInThisTxn();

        /**
         * Sets the boundary of the current transaction if the provided tag is most
         * proximal on the stack. No change is made to the stack otherwise.
         * @param tag The tag that delimits the front boundary
         */
        void setFrontBoundary(String frontend);

        String getFrontend();
        String getBackend();

        /**
         * Sets the boundary of the current transaction if the provided tag is most
         * proximal on the stack. No change is made to the stack otherwise.
         * @param tag The tag that delimits the end boundary
         */
        void setEndBoundary(String backend);

        void incrementErrorMetric();

        /**
         * Unsets the boundary of the current transaction if the provided tag is most
         * proximal on the stack. No change is made to the stack otherwise.
         */
        void unsetFrontBoundary(String frontend);
        /**
         * Unsets the boundary of the current transaction if the provided tag is most
         * proximal on the stack. No change is made to the stack otherwise.
         * @param tag The provided tag for unsetting the end boundary
         */
        void unsetEndBoundary(String backend);

        /**
         * @returns the thread local invocation data object.
         */
        InvocationData.InvocationDataThreadLocal getInvocationDataThreadLocal();

        /**
         * Checks if the value was a key for any of the invocation data in the stack;
         * if it is, then {@link StackElement#crossCorrelationValueIsInvoked(Object)} is called
         * with that invocation data.
         * @param key the key to be notified.
         */
        void notifyStackElementOfNewCrossCorrelation(Object key);

        /// <summary>
        /// True once a cross-correlation id has been invoked in this transaction.
        /// </summary>
        bool isCorrelationIdWasInvoked();

        /// <summary>
        /// Registers invocation data to be told when a new cross correlation is seen.
        /// </summary>
        void addStackElementForNotificationOnCrossCorrelation(InvocationData data);
	}
}
