using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.cas
{
	/// <summary>
	/// Instance is the TransactionElement that denotes the END of all activity to be
	/// reported for a given TransactionTracer.
	/// </summary>
	/// <remarks>
	/// Instance is the TransactionElement that denotes the END of all activity to be
	/// reported for a given TransactionTracer.
	/// This element should never be returned in
	/// iteratChildren or have getNextOnEndTransaction
	/// called on it.  All decisions that rely on the next set of children and
	/// whether or not to terminate the TransactionElement chain should rely on
	/// the return of the
	/// <see cref="ITransactionElement.goToChildEndTransaction(object, int, IStackElement, ITransactionElementProvider)
	/// 	">ITransactionElement.goToChildEndTransaction(object, int, IStackElement, ITransactionElementProvider)
	/// 	</see>
	/// method.
	/// </remarks>
	public class EndTransactionElement : ITransactionElement
	{
		/// <summary>
		/// The parent must not be null, because getDepth reads its depth.
		/// </summary>
		public EndTransactionElement(ITransactionElement parent)
		{
			fParent = parent;
		}

		public virtual int countChildren()
		{
			return 0;
		}

		public virtual ITransactionElement getParent()
		{
			return fParent;
		}

		public virtual ITransactionElement goToChild(object key, ITransactionElementProvider provider)
		{
			return null;
		}

		public virtual IteratorGlue iterateChildren()
		{
			// Returns an iterator over a shared empty list, so this element never yields children.
			return kNullChildren.iterator();
		}

		public virtual bool isLastInTransaction()
		{
			return true;
		}

		public override string ToString()
		{
			// The parent may be null here; the null-conditional then leaves only the marker.
			return getParent()?.ToString() + "-->(ETE)";
		}

		public virtual ITransactionElement goToChildEndTransaction(object key, int tracerIndex, IStackElement data, ITransactionElementProvider provider)
		{
			return null;
		}

		public virtual ITransactionElement goToChildStartTransaction(object key, int tracerIndex, IStackElement data, ITransactionElementProvider provider)
		{
			return null;
		}

		public virtual void terminateTransaction(string endKey)
		{
		}

		public virtual bool hasChildren()
		{
			return false;
		}

		public virtual ITransactionElement goToChild(object keyToNextStep, IStackElement currentData, ITransactionElementProvider elementProvider)
		{
			return null;
		}

		public virtual IErrorSubscriber getErrorSubscriber()
		{
			return null;
		}

		public virtual IStallSubscriber getStallSubscriber()
		{
			return null;
		}

		public virtual IFaultSubscriber getFaultSubscriber()
		{
			return null;
		}

		/// <summary>
		/// Touching changes nothing, since this element records no times.
		/// </summary>
		public virtual ITransactionElement touch(long now)
		{
			return this;
		}

		public virtual ITransactionElement touch()
		{
			return this;
		}

		public virtual void markReadTime(long readTime)
		{
			// do nothing
		}

		public virtual bool wasTouchedSinceLastReadTime()
		{
			// always has been touch since of course, this is the kill pill of a
			// transaction :)
			return true;
		}

		public virtual ITransactionElement getNextOnEndTransaction()
		{
			return this;
		}

		public virtual long getFilterEnablerBit()
		{
			return 0L;
		}

		/// <summary>
		/// long.MaxValue makes this element always look the most recently touched, so an age check
		/// based on this value never treats it as stale.
		/// </summary>
		public virtual long lastTouched()
		{
			// do nothing
			return long.MaxValue;
		}

		public virtual void notifyPublished()
		{
		}

		public virtual void notifyRemoved()
		{
		}

		public virtual bool isNotValid()
		{
			return false;
		}

		public virtual short getDepth()
		{
			// this guy doesn't really have a depth of his own past the parent
			// but since
			// he is the only child of his parent, a depth of parent + 1 is propagated
			// from this one.
			return (short)(fParent.getDepth() + 1);
		}

		public virtual int getAgentFeatureIndicant()
		{
			// nothing, this guy is one of those things we don't wanna report on
			return 0;
		}

		public virtual void setAgentFeatureIndicant(int agentFeatureIndicant)
		{
			// nothing, this guy is one of those things we don't wanna report on
		}

        public virtual void resetAppMapStamp()
        {

        }

        internal ITransactionElement fParent;
		internal static readonly ListGlue kNullChildren = new LinkedListGlue();
		/// <summary>
		/// Key marking the end of a transaction.
		/// </summary>
		public const string kEndKey = "<end>";
	}
}
