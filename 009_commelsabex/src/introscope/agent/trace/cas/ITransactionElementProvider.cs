using System;

namespace com.melsabex.introscope.agent.trace.cas
{
    /// <summary>
	/// Represents an object capable of creating transaction elements for specific tracers.
	/// A tracer can define for itself a <tt>TransactionElementProvider</tt>.
	/// Alternatively, a transaction element provider can be shared among 1:n tracers. 
	/// </summary>
	public interface ITransactionElementProvider
	{
		/// <summary>
		/// The parent is passed so a new element can be attached under it.
		/// </summary>
		ITransactionElement getElement(Object key, ITransactionElement parent);

        /// <summary>
        /// The start and end variants also get the tracer index and the stack data.
        /// </summary>
        ITransactionElement getElementOnStartTrace(Object key, int tracerIndex, IStackElement data, ITransactionElement parent);

        ITransactionElement getElementOnEndTrace(Object key, int tracerIndex, IStackElement data, ITransactionElement parent);
	}
}
