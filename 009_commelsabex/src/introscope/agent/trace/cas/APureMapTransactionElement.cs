/*
 * A transaction-trace node that keeps all its children in one concurrent hash map keyed by child
 * key. goToChildStartTransaction looks a key up and, when it is absent, creates the child through
 * the provider and stores it with putIfAbsent, so concurrent callers for one key receive the
 * element stored first. The nested PureMapIterator, also used by the mixed element, hands out the
 * end child held in fEndTransactionChild before the map's values.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
	using com.melsabex.dotnetglue.java.util;
	using EDU.oswego.cs.dl.util.concurrent;

	/// <summary> 
	/// Implements the internal data structure using a ConcurrentHashMap.
	///  
	/// Instead of using the EndTransactionElement as a marker of the last child node, the end transaction node
	/// is kept separately in the {@link fEndTransactionChild} field.
	/// </summary>
	public abstract class APureMapTransactionElement : AbstractTransactionElement, IEditableTransactionElement
	{
		/// <summary>
		/// Before the first next, hasNext is true when either an end child is set or the map has
		/// values; the first next returns the end child if set, otherwise moves straight to the map
		/// values. For map values A and B with end child E, the order is E and then the map's
		/// values.
		/// </summary>
		public class PureMapIterator : IteratorGlue
		{
			internal bool hasStartedUsingSnapshotIterator;
			internal AtomicReference fEnd;
			internal IteratorGlue snapshotIterator;

			internal PureMapIterator(ConcurrentHashMap map, AtomicReference end)
			{
				fEnd = end;
				snapshotIterator = map.values().iterator();
			}

			public virtual bool hasNext()
			{
				if (hasStartedUsingSnapshotIterator)
				{
					return snapshotIterator.hasNext();
				}
				else
				{
					return fEnd.get_Renamed() != null || snapshotIterator.hasNext();
				}

			}

			public virtual System.Object next()
			{
				if (hasStartedUsingSnapshotIterator)
				{
					return snapshotIterator.next();
				}
				else
				{
					System.Object endElement = fEnd.get_Renamed();
					if (endElement == null)
					{
						hasStartedUsingSnapshotIterator = true;
						return next();
					}
					else
					{
						hasStartedUsingSnapshotIterator = true;
						return endElement;
					}
				}
			}

			/// <summary>
			/// Removal is not supported through this iterator, and the call does nothing.
			/// </summary>
			public virtual void remove()
			{
			}
		}

		ConcurrentHashMap fChildrenMap = new ConcurrentHashMap();

		public APureMapTransactionElement(ITransactionElement parent, bool isStartTrace) : base(parent, isStartTrace)
		{
		}

		public override IteratorGlue iterateChildren()
		{
			return new APureMapTransactionElement.PureMapIterator(fChildrenMap, fEndTransactionChild);
		}
		public override int countChildren()
		{
			int r = fEndTransactionChild.get_Renamed() == null?0:1;
			return fChildrenMap.size() + r;
		}

		public override bool isLastInTransaction()
		{
			return false;
		}

		public override ITransactionElement goToChildStartTransaction(object key, int tracerIndex, IStackElement data, ITransactionElementProvider provider)
		{
			// A null result means no child for the key yet; checkCount may throw before the
			// provider is asked for one.
			ITransactionElement result = (ITransactionElement)fChildrenMap.get_Renamed(key);
			if (result == null)
			{
				checkCount(provider, key, tracerIndex, data, this);
				result = provider.getElementOnStartTrace(key, tracerIndex, data, this);;
				ITransactionElement other = (ITransactionElement) fChildrenMap.putIfAbsent(key, result);
				// Another thread stored its child first; that one is kept and this element is
				// never published.
				if (other != null)
				{
					return other;
				}
				result.notifyPublished();
				return result;
			}
			return result;
		}

		/// <summary>
		/// The plain lookups pass tracer index 0 to the provider.
		/// </summary>
		public override ITransactionElement goToChild(object key, ITransactionElementProvider provider)
		{
			return goToChildStartTransaction(key, 0, null, provider);
		}

		public override ITransactionElement goToChild(object key, IStackElement data, ITransactionElementProvider provider)
		{
			return goToChildStartTransaction(key, 0, data, provider);
		}

		public override void terminateTransaction(string endKey)
		{
			if (!isEndTrace())
			{
				setEndTrace(true);
				// The end element is stored in the map under endKey, not in fEndTransactionChild.
				fChildrenMap.put(endKey, new EndTransactionElement(this));
			}
		}

		public override bool hasChildren()
		{
			// Either a map entry or a set end child makes this true.
			return !fChildrenMap.isEmpty() || fEndTransactionChild.get_Renamed() != null;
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
			return this;
		}

		/// <summary>
		/// Each entry the editor accepts is removed through the map iterator and then passed to
		/// onPostRemove.
		/// </summary>
		public virtual void offerChildrenForEdit(IChildEditor editor)
		{
			IteratorGlue i = fChildrenMap.entrySet().iterator();
			while (i.hasNext())
			{
				MapEntryGlue e = (MapEntryGlue) i.next();
				ITransactionElement element = (ITransactionElement) e.getValue();
				if (editor.removeElement(element, e.getKey()))
				{
					i.remove();
					editor.onPostRemove(element);
				}
			}
		}

		public virtual void offerChildrenForRead(IChildRead reader)
		{
			IteratorGlue it = fChildrenMap.values().iterator();
			while (it.hasNext())
			{
				ITransactionElement c = (ITransactionElement) it.next();
				reader.readElement(c);
			}
			ITransactionElement end = (ITransactionElement) fEndTransactionChild.get_Renamed();
			if (end != null)
				reader.readElement(end);
		}

		public virtual void  clearAllChildren()
		{
			clear();
			fEndTransactionChild.set_Renamed(null);
		}

		private void  clear()
		{
			fChildrenMap.clear();
		}
	}
}
