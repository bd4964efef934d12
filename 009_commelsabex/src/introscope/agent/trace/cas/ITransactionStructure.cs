/*
 * Declares how tracers move through the transaction structure. submitStartTransaction opens a
 * transaction from a key, and the submitNext forms go from a current step to the step named by a
 * key, at trace start or at trace end. submitEndTransaction closes a transaction at a cursor.
 * Every submit call returns a transaction element, which is the same type that the other calls
 * take as their cursor or current step.
 */
using System;
using ITransactionEventListener = com.melsabex.introscope.agent.transactiontrace.ITransactionEventListener;

namespace com.melsabex.introscope.agent.trace.cas
{
    /// <summary>
	/// Represents the general purpose structure of transaction elements in CAS.
	/// Provides a generic submission interface for related/chainin and unrelated transactions.</summary>
	public interface ITransactionStructure
	{

        /// <summary>
        /// This is the simplest start form: a key, the tracer index, the stack data and the
        /// provider that creates elements. The next three overloads add an instance provider, a
        /// metric updater, or both.
        /// </summary>
        ITransactionElement submitStartTransaction(Object transactionKey, int tracerIndex, IStackElement data, ITransactionElementProvider provider);

		ITransactionElement submitStartTransaction(Object transactionKey, int tracerIndex, IStackElement data, ITransactionElementProvider provider, ITransactionInstanceProvider instanceProvider);

		ITransactionElement submitStartTransaction(Object transactionKey, int tracerIndex, IStackElement data, ITransactionElementProvider provider, IMetricUpdater metricUpdater);

		ITransactionElement submitStartTransaction(Object transactionKey, int tracerIndex, IStackElement data, ITransactionElementProvider provider, ITransactionInstanceProvider instanceProvider, IMetricUpdater metricUpdater);

		/// <summary>
		/// Unlike the next-step forms, this call takes no key and no element provider, only the
		/// cursor to end at.
		/// </summary>
		ITransactionElement submitEndTransaction(ITransactionElement cursor, int tracerIndex, IStackElement data);

		/// <summary>
		/// Goes from currentStep to the step named by keyToNextStep at trace start. The overloads
		/// that follow add an instance provider, a metric updater, or both.
		/// </summary>
		ITransactionElement submitNextStartTransaction(Object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider);

		ITransactionElement submitNextStartTransaction(Object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider, ITransactionInstanceProvider instanceProvider);

		ITransactionElement submitNextStartTransaction(Object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider, IMetricUpdater metricUpdater);

		ITransactionElement submitNextStartTransaction(Object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider, ITransactionInstanceProvider instanceProvider, IMetricUpdater metricUpdater);

		/// <summary>
		/// These are the trace-end counterparts of the next-start forms.
		/// </summary>
		ITransactionElement submitNextEndTransaction(Object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider);

		ITransactionElement submitNextEndTransaction(Object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider, ITransactionInstanceProvider instanceProvider);
		
		ITransactionElement submitNextEndTransaction(Object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider, IMetricUpdater metricUpdater);
        
        /// <summary>
        /// Among the end forms, only this overload takes both the instance provider and the metric
        /// updater, and it is the only one that takes the terminateTransaction flag.
        /// </summary>
        ITransactionElement submitNextEndTransaction(Object keyToNextStep, ITransactionElement currentStep, int tracerIndex, IStackElement data, ITransactionElementProvider elementProvider, ITransactionInstanceProvider instanceProvider, IMetricUpdater metricUpdater, bool terminateTransaction);

        /// <summary>
        /// Returns the number of transactions that the structure reports.
        /// </summary>
        int getTransactionsCount();

        /// <summary>
        /// Adds a listener that receives transaction events.
        /// </summary>
        void registerTxnEventListener(ITransactionEventListener listener);
	}
}
