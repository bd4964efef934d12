using IteratorGlue = com.melsabex.dotnetglue.java.util.IteratorGlue;

namespace com.melsabex.introscope.agent.trace.cas
{
	/// <summary>
	/// A node in the tree of transaction steps, reached by key from its parent.
	/// </summary>
	public interface ITransactionElement
	{
		void notifyPublished();
		ITransactionElement getParent();
	    /**
	     * Method to iterate in the children of this transaction element
	     * The iterator used in this call should have a remove() method for this element's removal during its iteration
	     * @return an Iterator in the children of this transaction element
	     */
		IteratorGlue iterateChildren();

		int countChildren();

		bool isLastInTransaction();

		/// <summary>
		/// Moves to the child for the key, using the provider to create the child when needed.
		/// </summary>
		ITransactionElement goToChild(object key, ITransactionElementProvider provider);

		ITransactionElement goToChildStartTransaction(object key, int tracerIndex, IStackElement data, ITransactionElementProvider provider);

		ITransactionElement goToChildEndTransaction(object key, int tracerIndex, IStackElement data, ITransactionElementProvider provider);

		/// <summary>
		/// Ends the transaction at this element under the given end key.
		/// </summary>
		void terminateTransaction(string endKey);

		bool hasChildren();

		ITransactionElement goToChild(object keyToNextStep, IStackElement currentData, ITransactionElementProvider elementProvider);

		IErrorSubscriber getErrorSubscriber();
		IStallSubscriber getStallSubscriber();
		IFaultSubscriber getFaultSubscriber();
		
		/// <summary>
		/// Records access time; returns the element so calls can be chained.
		/// </summary>
		ITransactionElement touch(long now);

		ITransactionElement touch();

	    void markReadTime(long readTime);

		/// <summary>
		/// True when touched after the time given to markReadTime.
		/// </summary>
		bool wasTouchedSinceLastReadTime();

		long lastTouched();

		ITransactionElement getNextOnEndTransaction();
		
		/// <summary>
		/// Bit mask that decides which filters this element enables.
		/// </summary>
		long getFilterEnablerBit();
		
		void notifyRemoved();
		
		/// <summary>
		/// True when the element may no longer be used.
		/// </summary>
		bool isNotValid();
		
		/// <summary>
		/// Depth of this element in the transaction tree.
		/// </summary>
		short getDepth();

		int getAgentFeatureIndicant();
		void setAgentFeatureIndicant(int agentFeatureIndicant);
		
		void resetAppMapStamp();
	}
}
