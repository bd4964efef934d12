/*
 * A transaction-trace node keeps its children in a copy-on-write list of key/element pairs while
 * they are few, and moves them into a concurrent hash map once the list holds 15 entries. Lookups
 * go through the private goToChild, which returns an existing child or, after checkCount, asks the
 * provider for a new one and stores it with an add-if-absent step so concurrent callers get the
 * child stored first. fUseMap decides which store the other methods read; the end child held in
 * the base class's fEndTransactionChild is counted, iterated and cleared alongside them.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
	using com.melsabex.dotnetglue.java.util;
	using EDU.oswego.cs.dl.util.concurrent;

	/// <summary> 
	/// Implements the internal data structure as a golden hammer that combines the advantages of ConcurrentHashMap and CopyOnWriteArrayList.
	/// 
	/// This implementation expects up to a small number of child elements in successive trace runs and uses the Vector/Set for the first 15 child elements.
	/// When this limit is reached the implementation switches to use a ConcurrentHashMap.
	/// </summary>
	public class AMixedTransactionElement : AbstractTransactionElement, IEditableTransactionElement
	{
		/// <summary>
		/// Null until switchToMap fills it; read only while fUseMap is true.
		/// </summary>
		private volatile ConcurrentHashMap fChildrenMap = null;
		protected internal volatile bool fUseMap = false;
		private const int kMaxSetSize = 15;
        private CopyOnWriteArrayList fChildrenSet = new CopyOnWriteArrayList();

		public AMixedTransactionElement(ITransactionElement parent, bool isStartTrace) : base(parent, isStartTrace)
		{
		}

		/// <summary>
		/// Copies the list into a new map, starting again if the list size changed during the copy,
		/// then sets fUseMap and empties the list. The lock keeps two threads from switching at
		/// once, and the fUseMap check lets a later caller return once the switch is done.
		/// </summary>
		private void  switchToMap()
		{
			lock (this)
			{
				if (fUseMap)
					return ;
				int r = - 1;
				do 
				{
					r = fChildrenSet.size();
					fChildrenMap = new ConcurrentHashMap();
                    IteratorGlue iterator = fChildrenSet.iterator();
					while (iterator.hasNext())
					{
						SetElement e = (SetElement) iterator.next();
						fChildrenMap.put(e.key, e.element);
					}
				}
				while (r != fChildrenSet.size());
				fUseMap = true;
                fChildrenSet.clear();
			}
		}

		public override IteratorGlue iterateChildren()
		{
            if (fUseMap)
            {
                return new APureMapTransactionElement.PureMapIterator(fChildrenMap, fEndTransactionChild);
            }
            else
            {
                return new APureSetTransactionElement.PureSetIterator(fChildrenSet, fEndTransactionChild);
            }
		}
		private ITransactionElement  goToChild(object key, int tracerIndex, IStackElement data, ITransactionElementProvider provider)
		{
            if (fUseMap)
            {
                ITransactionElement result = (ITransactionElement)fChildrenMap.get_Renamed(key);
				if (result == null)
				{
					checkCount(provider, key, tracerIndex, data, this);
					result = provider.getElementOnStartTrace(key, tracerIndex, data, this);;
					// If another thread stored a child for the key first, that one is returned and
					// the new element is dropped without notifyPublished.
					ITransactionElement other = (ITransactionElement) fChildrenMap.putIfAbsent(key, result);
					if (other != null)
					{
						return other;
					}
					result.notifyPublished();
					return result;
				}
				return result;
			}
			else
			{
				int j = fChildrenSet.size();
				// Once the list holds 15 entries, including any end entry added by
				// terminateTransaction, the node switches to the map and repeats the lookup there.
				if (j >= kMaxSetSize)
				{
					switchToMap();
					return goToChild(key, tracerIndex, data, provider);
				}
				// The index loop tolerates the list shrinking underneath it, for example when
				// switchToMap clears it; the exception for a vanished index is ignored.
				for (int i = 0; i < j; i++)
				{
					try
					{
                        SetElement element = (SetElement)fChildrenSet.get_Renamed(i);
						if (element.equalsObject(key))
							return element.element;
					}
					catch (System.IndexOutOfRangeException)
					{
					}
				}
				// checkCount throws TransactionTransitionException when the structure refuses more
				// elements, before the provider creates anything.
				checkCount(provider, key, tracerIndex, data, this);
				ITransactionElement result = provider.getElementOnStartTrace(key, tracerIndex, data, this);
				SetElement newElement = new SetElement(key, result);
				if (fChildrenSet.addIfAbsent(newElement))
				{
					result.notifyPublished();
					return result;
				}
				else
				{
					// An equal entry was added first by another thread; looking up again returns
					// the element already in the list.
					return goToChildStartTransaction(key, tracerIndex, data, provider);
				}
			}
		}

		public override int countChildren()
		{
			// The end child kept in fEndTransactionChild counts as one extra child.
			int r = fEndTransactionChild.get_Renamed() ==null?0:1;
			if (fUseMap)
				return fChildrenMap.size() + r;
			else
				return fChildrenSet.size() + r;
		}

		public override bool isLastInTransaction()
		{
			return false;
		}

		public override ITransactionElement goToChildStartTransaction(object key, int tracerIndex, IStackElement data, ITransactionElementProvider provider)
		{
			return goToChild(key, tracerIndex, data, provider);
		}

		public override ITransactionElement goToChild(object key, ITransactionElementProvider provider)
		{
			return goToChild(key, 0, null, provider);
		}

		public override ITransactionElement goToChild(object key, IStackElement data, ITransactionElementProvider provider)
		{
			return goToChild(key, 0, data, provider);
		}

		/// <summary>
		/// Marks the node ended once and stores an EndTransactionElement under endKey in whichever
		/// store is active; later calls do nothing.
		/// </summary>
		public override void terminateTransaction(string endKey)
		{
			if (!isEndTrace())
			{
				setEndTrace(true);
				if (fUseMap)
					fChildrenMap.put(endKey, new EndTransactionElement(this));
				else
					fChildrenSet.add(new SetElement(endKey, new EndTransactionElement(this)));
			}
		}

		public override bool hasChildren()
		{
			if (fUseMap)
				return !fChildrenMap.isEmpty();
			else
				return !fChildrenSet.isEmpty();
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
		/// With assertions enabled this throws, so this node must not be published as a child; with
		/// assertions off it does nothing.
		/// </summary>
		public override void notifyPublished()
		{
			if (com.melsabex.wilyassert.Assertion.isEnabled())
				throw new System.ArgumentException("this method should not be called on a Mixed Transaction Element");
		}

		public override void notifyRemoved()
		{
			// The node is marked invalid before the assertion check, so it is invalidated even
			// when the call throws.
			invalidate();
			if (com.melsabex.wilyassert.Assertion.isEnabled())
				throw new System.ArgumentException("this method should not be called on a Mixed Transaction Element");
		}

		virtual public void offerChildrenForEdit(IChildEditor editor)
		{
			if (fUseMap)
			{
                IteratorGlue i = fChildrenMap.entrySet().iterator();
				while (i.hasNext())
				{
                    MapEntryGlue e = (MapEntryGlue)i.next();
					ITransactionElement element = (ITransactionElement) e.getValue();
					if (editor.removeElement(element, e.getKey()))
					{
						i.remove();
						editor.onPostRemove(element);
					}
				}
			}
			else
			{
                IteratorGlue iterator = fChildrenSet.iterator();
				while (iterator.hasNext())
				{
					SetElement e1 = (SetElement) iterator.next();
					ITransactionElement element = e1.element;
					if (editor.removeElement(element, e1.key))
					{
						// Removal on a copy-on-write list leaves the running iterator on its
						// snapshot. As in the map branch, the element is passed to onPostRemove.
						fChildrenSet.remove(e1);
						editor.onPostRemove(element);
					}
				}
			}
		}

		/// <summary>
		/// Children from the active store are passed to the reader first, then the end child if one
		/// is set.
		/// </summary>
		virtual public void offerChildrenForRead(IChildRead reader)
		{
			if (fUseMap)
			{
                IteratorGlue it = fChildrenMap.values().iterator();
				while (it.hasNext())
				{
					ITransactionElement c = (ITransactionElement) it.next();
					reader.readElement(c);
				}
			}
			else
			{
				for (int i = 0, j = fChildrenSet.size(); i < j; i++)
				{
					try
					{
                        SetElement e = (SetElement)fChildrenSet.get_Renamed(i);
                        ITransactionElement element = e.element;
						reader.readElement(element);
					}
					catch (System.IndexOutOfRangeException)
					{
					}
				}
			}
			ITransactionElement end = (ITransactionElement) fEndTransactionChild.get_Renamed();
			if (end != null)
				reader.readElement(end);
		}

		/// <summary>
		/// Empties whichever store is active and drops the end child; a node that has switched
		/// stays in map mode.
		/// </summary>
		virtual public void  clearAllChildren()
		{
			if (fUseMap)
				fChildrenMap.clear();
			else
			{
				fChildrenSet.clear();
			}
			fEndTransactionChild.set_Renamed(null);
		}
	}
}
