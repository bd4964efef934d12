using System;
using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.introscope.agent.trace.cas
{
	/// <summary>
	/// Basic TransactionElement based on a simple SET of children and no notation
	/// of "END".
	/// </summary>
	/// <remarks>
	/// Basic TransactionElement based on a simple SET of children and no notation
	/// of "END".
	/// </remarks>
	public abstract class APureSetTransactionElement : AbstractTransactionElement, ITransactionElement, IEditableTransactionElement
	{
		/// <summary>
		/// Children are kept as SetElement wrappers pairing a key with its element; the
		/// end-transaction child is kept apart in fEndTransactionChild.
		/// </summary>
		private CopyOnWriteArrayList fSet = new CopyOnWriteArrayList();

        /// <param name="parent">
        /// - The parent TransactionElement of this a TransactionElement
        /// </param>
        /// <param name="isStartTrace">
        /// - Whether or not this TransactionElement starts a Transaction Trace
        /// </param>
		public APureSetTransactionElement(ITransactionElement parent, bool isStartTrace) : base(parent, isStartTrace)
		{
		}

		public override IteratorGlue iterateChildren()
		{
			// The end child is passed as the shared reference, not its value, so the iterator sees
			// an end child set after it was created, until its first next call.
			return new PureSetIterator(fSet, fEndTransactionChild);
		}

		/// <summary>
		/// Yields the end child first when one is present, then every element of the set; the end
		/// child is read through the live reference, the set through a snapshot.
		/// </summary>
		public class PureSetIterator : IteratorGlue
		{
			internal bool hasStartedUsingSnapshotIterator;
			internal AtomicReference fEnd;
			internal IteratorGlue snapshotIterator;

			/// <param name="set">
			/// - The set with child TransactionElements which will be
			/// iterated first
			/// </param>
			/// <param name="end">
			/// - This iterator will not iterate through the TransactionElement in this
			/// field, but after exhausting the set, it will assume
			/// that this element is part of the set and return it next
			/// </param>
			internal PureSetIterator(CopyOnWriteArrayList set, AtomicReference end)
			{
				this.fEnd = end;
				snapshotIterator = set.iterator();
			}

			public virtual bool hasNext()
			{
				// Once next has been called the end child is no longer checked, so it is yielded
				// at most once.
				if (hasStartedUsingSnapshotIterator)
				{
					return snapshotIterator.hasNext();
				}
				return fEnd.get_Renamed() != null || snapshotIterator.hasNext();
			}

			public virtual object next()
			{
				if (hasStartedUsingSnapshotIterator)
				{
					return snapshotIterator.next();
				}
				object lastElement = fEnd.get_Renamed();
				if (lastElement == null)
				{
					// With no end child, the flag is set before recursing so the recursive call
					// goes straight to the snapshot rather than looping.
					this.hasStartedUsingSnapshotIterator = true;
					return this.next();
				}
				this.hasStartedUsingSnapshotIterator = true;
				return lastElement;
			}

			/// <summary>
			/// Removal is not supported here; calling it leaves the set unchanged.
			/// </summary>
			public virtual void remove()
			{
			}
		}

		public override int countChildren()
		{
			// The end child counts as one extra child, so an element with three set entries and an
			// end child reports 4.
			int end = fEndTransactionChild.get_Renamed() == null ? 0 : 1;
			return fSet.size() + end;
		}

		public override bool isLastInTransaction()
		{
			return false;
		}

		public override ITransactionElement goToChild(object key, ITransactionElementProvider provider)
		{
			// just invoke the goToChildStartTransaction
			return goToChildStartTransaction(key, 0, null, provider);
		}

		/// <summary>
		/// Looks up the child by key and creates one through the provider if none matches; at most
		/// one child per key is kept because insertion uses addIfAbsent.
		/// </summary>
		public override ITransactionElement goToChildStartTransaction(object key, int tracerIndex, IStackElement data, ITransactionElementProvider provider)
		{
				int size = fSet.size();
				for (int i = 0; i < size; i++)
				{
					// The set may shrink between the size read and this lookup, so an index past
					// the end is skipped instead of failing the whole lookup.
					try
					{
					    SetElement fe = (SetElement) fSet.get_Renamed(i);
						if (fe.equalsObject(key))
						{
				            return fe.element;
						}
					}
					catch (IndexOutOfRangeException)
					{
					}
                }
				// checkCount runs only when a new child is about to be created, never for a key
				// already present.
				AbstractTransactionElement.checkCount(provider, key, tracerIndex, data, this);
				ITransactionElement childElement = provider.getElementOnStartTrace(key, tracerIndex, data, this);
				SetElement element = new SetElement(key, childElement);
                    if (fSet.addIfAbsent(element))
                    {
                        // notifyPublished is called only for the element that won the insertion; a
                        // losing element is dropped without being notified.
                        childElement.notifyPublished();
                        return childElement;
                    }
                    else
                    {
                        // someone else set it between handing here...
                        return goToChildStartTransaction(key, tracerIndex, data,
                            provider);
                    }
		}

		public override void terminateTransaction(string endKey)
		{
			// do nothing
		}

		public override bool hasChildren()
		{
			return fSet.size() > 0 || fEndTransactionChild.get_Renamed() != null;
		}

		public override ITransactionElement goToChild(object keyToNextStep, IStackElement currentData, ITransactionElementProvider elementProvider)
		{
			return goToChildStartTransaction(keyToNextStep, 0, currentData, elementProvider);
		}

		public override IErrorSubscriber getErrorSubscriber()
		{
			return null;
		}

		public override IStallSubscriber getStallSubscriber()
		{
			return null;
		}

		public override IFaultSubscriber getFaultSubscriber()
		{
			return null;
		}

		public override ITransactionElement getNextOnEndTransaction()
		{
			// With no notion of END, ending a transaction stays on this element.
			return this;
		}

		/// <summary>
		/// Removes each child the editor accepts and reports it through onPostRemove; the end child
		/// is never offered here.
		/// </summary>
		public virtual void offerChildrenForEdit(IChildEditor editor)
		{
                IteratorGlue it = fSet.iterator();
                while (it.hasNext())
                {
                    SetElement se = (SetElement) it.next();
                    ITransactionElement te = se.element;
                    if (editor.removeElement(te, se.key))
                    {
                        // Removing while iterating is allowed because the iterator walks a
                        // snapshot of the copy-on-write list.
                        fSet.remove(se);
                        editor.onPostRemove(te);
                    }
                }
        }

		/// <summary>
		/// Unlike editing, reading also passes the end child to the reader, after all set children.
		/// </summary>
		public virtual void offerChildrenForRead(IChildRead reader)
		{
            int size = fSet.size();
            for (int i = 0; i < size; i++)
            {
                // Tolerates the set shrinking during the read, the same as the lookup loop.
                try
                {
					SetElement se = (SetElement) fSet.get_Renamed(i);
					ITransactionElement te = se.element;
					reader.readElement(te);
                }
                catch (IndexOutOfRangeException)
                {
                }
			}
			ITransactionElement end = (ITransactionElement) fEndTransactionChild.get_Renamed();
			if (end != null)
			{
				reader.readElement(end);
			}
		}

		public virtual void clearAllChildren()
		{
            // clear all children
            fSet.clear();
            // clear endTransactionChild
            fEndTransactionChild.set_Renamed(null);
        }
	}
}
