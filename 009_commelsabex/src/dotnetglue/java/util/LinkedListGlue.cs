using System;
using System.Collections.Generic;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// A doubly linked list, as java.util.LinkedList: constant-time adds and removes at both ends and
	/// through the iterator, null elements allowed, not synchronized. Clone is a shallow copy.
	/// </summary>
	[Serializable]
	public class LinkedListGlue : AbstractListGlue, ICloneable
	{
		private LinkedList<Object> fElements;

		public LinkedListGlue()
		{
			fElements = new LinkedList<Object>();
		}

		/// <summary>
		/// Holds the elements of c in c's iteration order.
		/// </summary>
		public LinkedListGlue(CollectionGlue c)
		{
			fElements = new LinkedList<Object>(c.toArray());
		}

		public override int size()
		{
			return fElements.Count;
		}

		public override Object getValue(int index)
		{
			return nodeAt(index).Value;
		}

		public override bool add(Object o)
		{
			fElements.AddLast(o);
			return true;
		}

		public override void add(int index, Object o)
		{
			if (index == fElements.Count)
			{
				fElements.AddLast(o);
			}
			else
			{
				fElements.AddBefore(nodeAt(index), o);
			}
		}

		public virtual void addLast(Object o)
		{
			fElements.AddLast(o);
		}

		/// <summary>
		/// Throws InvalidOperationException when the list is empty (Java's NoSuchElementException).
		/// </summary>
		public virtual Object removeFirst()
		{
			LinkedListNode<Object> node = fElements.First;
			if (node == null)
			{
				throw new InvalidOperationException("List is empty.");
			}
			fElements.RemoveFirst();
			return node.Value;
		}

		/// <summary>
		/// Throws InvalidOperationException when the list is empty (Java's NoSuchElementException).
		/// </summary>
		public virtual Object removeLast()
		{
			LinkedListNode<Object> node = fElements.Last;
			if (node == null)
			{
				throw new InvalidOperationException("List is empty.");
			}
			fElements.RemoveLast();
			return node.Value;
		}

		public override Object setValue(int index, Object element)
		{
			LinkedListNode<Object> node = nodeAt(index);
			Object previous = node.Value;
			node.Value = element;
			return previous;
		}

		public override Object remove(int index)
		{
			LinkedListNode<Object> node = nodeAt(index);
			fElements.Remove(node);
			return node.Value;
		}

		/// <summary>
		/// Removes the first element equal to o.
		/// </summary>
		public override bool remove(Object o)
		{
			for (LinkedListNode<Object> node = fElements.First; node != null; node = node.Next)
			{
				if (eq(o, node.Value))
				{
					fElements.Remove(node);
					return true;
				}
			}
			return false;
		}

		public override int indexOf(Object o)
		{
			int i = 0;
			for (LinkedListNode<Object> node = fElements.First; node != null; node = node.Next, i++)
			{
				if (eq(o, node.Value))
				{
					return i;
				}
			}
			return -1;
		}

		public override void clear()
		{
			fElements.Clear();
		}

		public override Object[] toArray()
		{
			Object[] result = new Object[fElements.Count];
			fElements.CopyTo(result, 0);
			return result;
		}

		/// <summary>
		/// Walks the nodes from the first; remove unlinks the node last returned.
		/// </summary>
		public override IteratorGlue iterator()
		{
			return new NodeIterator(this);
		}

		public virtual Object Clone()
		{
			LinkedListGlue copy = (LinkedListGlue) MemberwiseClone();
			copy.fElements = new LinkedList<Object>(fElements);
			return copy;
		}

		/// <summary>
		/// Walks from whichever end is nearer.
		/// </summary>
		private LinkedListNode<Object> nodeAt(int index)
		{
			int count = fElements.Count;
			if (index < 0 || index >= count)
			{
				throw new ArgumentOutOfRangeException("index", "Index: " + index + ", Size: " + count);
			}
			LinkedListNode<Object> node;
			if (index < count / 2)
			{
				node = fElements.First;
				for (int i = 0; i < index; i++)
				{
					node = node.Next;
				}
			}
			else
			{
				node = fElements.Last;
				for (int i = count - 1; i > index; i--)
				{
					node = node.Previous;
				}
			}
			return node;
		}

		private class NodeIterator : IteratorGlue
		{
			private readonly LinkedListGlue fList;
			private LinkedListNode<Object> fNext;
			private LinkedListNode<Object> fLastReturned;

			internal NodeIterator(LinkedListGlue list)
			{
				fList = list;
				fNext = list.fElements.First;
			}

			public bool hasNext()
			{
				return fNext != null;
			}

			public Object next()
			{
				if (fNext == null)
				{
					throw new InvalidOperationException("No more elements.");
				}
				fLastReturned = fNext;
				fNext = fNext.Next;
				return fLastReturned.Value;
			}

			/// <summary>
			/// Throws InvalidOperationException before next() or twice for the same element.
			/// </summary>
			public void remove()
			{
				if (fLastReturned == null)
				{
					throw new InvalidOperationException("next() has not returned an element to remove.");
				}
				fList.fElements.Remove(fLastReturned);
				fLastReturned = null;
			}
		}
	}
}
