/*
 * Base for transaction-trace nodes: it holds the parent, depth, start and end flags and a single
 * end-of-transaction child, and leaves child storage to subclasses. It also keeps the timestamps
 * and counters that decide whether a node changed since it was last read, how far it has aged, and
 * whether its application map must be sent again. New children, whether from
 * goToChildEndTransaction here or from the subclasses' lookups, first pass checkCount, which lets
 * the shared transaction structure refuse the creation.
 */
using System;

namespace com.melsabex.introscope.agent.trace.cas
{
	using com.melsabex.dotnetglue.java.lang;
	using com.melsabex.dotnetglue.java.util;
	using EDU.oswego.cs.dl.util.concurrent;
	using com.melsabex.introscope.agent.trace.hc2;

	/// <summary> Base implementation for {@link ITransactionElement}
	/// </summary>
	public abstract class AbstractTransactionElement : ITransactionElement
	{
		public virtual short getDepth()
		{
			return fDepth;
		}

		public virtual int getAgentFeatureIndicant()
		{
			return fAgentFeatureIndicant;
		}

		public virtual void setAgentFeatureIndicant(int fAgentFeatureIndicant)
		{
			this.fAgentFeatureIndicant = fAgentFeatureIndicant;
		}

        /// <summary>
        /// Starts at construction time and is moved forward by touch; compared with lastRead in
        /// wasTouchedSinceLastReadTime.
        /// </summary>
        public AtomicLong lastTouched_Renamed_Field = new AtomicLong(SystemGlue.currentTimeMillis());
        //last time the transaction was read

        public AtomicLong lastRead = new AtomicLong(0);

		protected internal volatile bool fIsNotValid = false;

		private short fDepth;
        /// <summary>
        /// Raised by increaseAgingCount and zeroed by resetAgingCount.
        /// </summary>
        private AtomicInteger fAgingCount = new AtomicInteger(0);


		/* key of the end transaction element */
		public static readonly ABlameComponent kEndKey = AImmutableBlameComponent.getImmutableInstance("End");

		/* key of the end transaction element, as the string terminateTransaction takes */
		public const string END_TRANSACTION_ELEMENT_STRING = "End";

		/// <summary>
		/// Holds the end child once goToChildEndTransaction publishes one; null until then and
		/// after clearAllChildren.
		/// </summary>
		protected internal AtomicReference fEndTransactionChild = new AtomicReference();


        //used to compare map or sendInstrumentationDehydratedMetrics or request backfill is needed
        private volatile int fAppMapAgingStamp;
		private int fAgentFeatureIndicant;

		public static readonly ITransactionElementProvider kEndTransactionElementProvider = new AnonymousClassITransactionElementProvider();

		private ITransactionElement fParent;
		private bool fIsStartTrace;
		private volatile bool fIsEndTrace;


		public AbstractTransactionElement(ITransactionElement parent, bool isStartTrace)
		{
			fParent = parent;
			fIsStartTrace = isStartTrace;
			// Depth is fixed at construction, taken from the parent.
			fDepth = MelsabexTransactionStructure.getDepth(parent);
		}

		public virtual ITransactionElement getParent()
		{
			return fParent;
		}

		public virtual bool isStartTrace()
		{
			return fIsStartTrace;
		}

		public virtual void setEndTrace(bool fIsEndTrace)
		{
			this.fIsEndTrace = fIsEndTrace;
		}

		public virtual bool isEndTrace()
		{
			return fIsEndTrace;
		}

		public abstract IteratorGlue iterateChildren();

		public abstract void notifyRemoved();


		public abstract ITransactionElement goToChildStartTransaction(object param1, int param2, IStackElement param3, ITransactionElementProvider param4);

		public abstract void terminateTransaction(System.String param1);

		public abstract IErrorSubscriber getErrorSubscriber();

		public abstract IStallSubscriber getStallSubscriber();


		public abstract ITransactionElement goToChild(object param1, ITransactionElementProvider param2);

		public abstract bool hasChildren();

		public abstract bool isLastInTransaction();

		public abstract void notifyPublished();

		public abstract ITransactionElement getNextOnEndTransaction();


		public abstract int countChildren();

		public abstract IFaultSubscriber getFaultSubscriber();


		public abstract ITransactionElement goToChild(object param1, IStackElement param2, ITransactionElementProvider param3);


		public ITransactionElement touch(long now)
		{
			lastTouched_Renamed_Field.set_Renamed(now);
			return this;
		}

		public ITransactionElement touch()
		{
			lastTouched_Renamed_Field.set_Renamed(SystemGlue.currentTimeMillis());
			return this;
		}

		public virtual void markReadTime(long readTime)
		{
            lastRead.set_Renamed(readTime);
		}

		public virtual long lastTouched()
		{
            return lastTouched_Renamed_Field.get_Renamed();
		}

		/// <summary>
		/// Returns true when the last touch is later than the last read, for example touched at
		/// 1000 and read at 900. The compare-and-set calls write back the same values and only
		/// confirm that neither field changed while both were read; if one did, true is returned.
		/// </summary>
		public virtual bool wasTouchedSinceLastReadTime()
		{
			long lastTouchedSnapshot = lastTouched_Renamed_Field.get_Renamed();
            long lastReadSnapshot = lastRead.get_Renamed();
			bool result = lastReadSnapshot < lastTouchedSnapshot;
            if (lastTouched_Renamed_Field.compareAndSet(lastTouchedSnapshot, lastTouchedSnapshot) && lastRead.compareAndSet(lastReadSnapshot,lastReadSnapshot))
			{
				return result;
			}
			else
			{
				/* sadly there was a concurrent modification, so the safe answer here is true */
				return true;
			}
		}

		public virtual long getFilterEnablerBit()
		{
			return 0;
		}

        /// <summary>
        /// Returns true once per new counter value: with a stamp of 0, counter 3 returns true and
        /// stores 3, and a second call with 3 returns false.
        /// </summary>
        public virtual bool needToSendAppMapAgain(int currentCounter)
        {
            int stamp = fAppMapAgingStamp;
            if (stamp != currentCounter)
            {
                fAppMapAgingStamp = currentCounter;
                return true;
            }
            else
            {
                return false;
            }
        }

        public virtual void resetAppMapStamp()
        {
            fAppMapAgingStamp = 0;
        }


		/// <summary>
		/// If an end child already exists it is returned, and an InvocationData is flagged with a
		/// new cursor when the app-map counter has moved on. Otherwise a candidate is created and
		/// published with compare-and-set from null; a losing thread recurses and receives the
		/// winner's element, and only the winner calls notifyPublished.
		/// </summary>
		public ITransactionElement goToChildEndTransaction(object key, int tracerIndex, IStackElement data, ITransactionElementProvider provider)
		{
			ITransactionElement candidate = (ITransactionElement) fEndTransactionChild.get_Renamed();
			if (candidate != null)
			{
				/* now this transaction was already ended so the Trace method was re-run, so the cursor will need to be re-relayed */
				if (needToSendAppMapAgain(MelsabexTransactionStructure.getInstance().getAppMapAgingCounter()) && data is InvocationData)
				{
					((InvocationData) data).setHasNewCursor();
				}
				
				return candidate;
			}	
			checkCount(provider, key, tracerIndex, data, this);
			candidate = provider.getElementOnEndTrace(key, tracerIndex, data, this);

			/* another thread may have published an end element first; retry in that case */
			if (!fEndTransactionChild.compareAndSet(null, candidate))
			{
				return goToChildEndTransaction(key, tracerIndex, data, provider);
			}

			candidate.notifyPublished();
			return candidate;
		}

		public virtual int increaseAgingCount()
		{
			return fAgingCount.incrementAndGet();
		}

		public virtual void resetAgingCount()
		{
			fAgingCount.set_Renamed(0);
		}

		public virtual bool isNotValid()
		{
			return fIsNotValid;
		}

		protected internal virtual void invalidate()
		{
			fIsNotValid = true;
		}

		/// <summary>
		/// Asks the shared transaction structure to admit the new element and throws
		/// TransactionTransitionException when it refuses, so callers run this before creating the
		/// element.
		/// </summary>
		public static void  checkCount(ITransactionElementProvider provider, object key, int tracerIndex, IStackElement data, ITransactionElement transactionElement)
		{
			if (!MelsabexTransactionStructure.getInstance().notifyNewElement(provider, key, tracerIndex, data, transactionElement))
			{
				throw new TransactionTransitionException("Max count of Transaction element reached");
			}
		}

		/// <summary>
		/// Provider that builds EndTransactionElement children and throws when asked to create one
		/// on start trace.
		/// </summary>
		public class AnonymousClassITransactionElementProvider : ITransactionElementProvider
		{
			
			public virtual ITransactionElement getElement(object key, ITransactionElement parent)
			{
				return new EndTransactionElement(parent);
			}
			
			public virtual ITransactionElement getElementOnStartTrace(object key, int tracerIndex, IStackElement data, ITransactionElement parent)
			{
				throw new System.ApplicationException("Cannot be invoked on start trace");
			}
			
			public virtual ITransactionElement getElementOnEndTrace(object key, int tracerIndex, IStackElement data, ITransactionElement parent)
			{
				return new EndTransactionElement(parent);
			}
		}
	}
}
