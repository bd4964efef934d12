using System;
using System.Collections;
using System.Collections.Generic;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// A sorted set, as java.util.TreeSet: elements kept in ascending order of the comparator, or of
	/// their natural order when none is given (ordinal for strings); two elements that compare as 0
	/// are the same element. Not synchronized. headSet, subSet and tailSet return new sets, not views.
	/// </summary>
	[Serializable]
	public class TreeSetGlue : AbstractSetGlue, SortedSetGlue
	{
		private readonly IComparer fComparator;
		private readonly List<Object> fElements = new List<Object>();
		private readonly IComparer<Object> fOrder;

		public TreeSetGlue() : this((IComparer) null)
		{
		}

		/// <summary>
		/// A null comparator means the elements' IComparable order.
		/// </summary>
		public TreeSetGlue(IComparer comparator)
		{
			fComparator = comparator;
			fOrder = new ComparerAdapter(comparator);
		}

		public virtual IComparer comparator()
		{
			return fComparator;
		}

		public override int size()
		{
			return fElements.Count;
		}

		public override bool contains(Object o)
		{
			return fElements.BinarySearch(o, fOrder) >= 0;
		}

		/// <summary>
		/// True when no element compared as equal to o was present.
		/// </summary>
		public override bool add(Object o)
		{
			int index = fElements.BinarySearch(o, fOrder);
			if (index >= 0)
			{
				return false;
			}
			fElements.Insert(~index, o);
			return true;
		}

		public override bool remove(Object o)
		{
			int index = fElements.BinarySearch(o, fOrder);
			if (index < 0)
			{
				return false;
			}
			fElements.RemoveAt(index);
			return true;
		}

		public override void clear()
		{
			fElements.Clear();
		}

		/// <summary>
		/// Ascending order; remove removes the element last returned.
		/// </summary>
		public override IteratorGlue iterator()
		{
			return new SortedIterator(this);
		}

		/// <summary>
		/// Throws InvalidOperationException when the set is empty.
		/// </summary>
		public virtual Object first()
		{
			if (fElements.Count == 0)
			{
				throw new InvalidOperationException("Set is empty.");
			}
			return fElements[0];
		}

		/// <summary>
		/// Throws InvalidOperationException when the set is empty.
		/// </summary>
		public virtual Object last()
		{
			if (fElements.Count == 0)
			{
				throw new InvalidOperationException("Set is empty.");
			}
			return fElements[fElements.Count - 1];
		}

		/// <summary>
		/// The elements below toElement.
		/// </summary>
		public virtual SortedSetGlue headSet(Object toElement)
		{
			return range(0, lowerBound(toElement));
		}

		/// <summary>
		/// The elements from fromElement (inclusive) up to toElement (exclusive).
		/// </summary>
		public virtual SortedSetGlue subSet(Object fromElement, Object toElement)
		{
			if (fOrder.Compare(fromElement, toElement) > 0)
			{
				throw new ArgumentException("fromElement > toElement");
			}
			return range(lowerBound(fromElement), lowerBound(toElement));
		}

		/// <summary>
		/// The elements from fromElement (inclusive) on.
		/// </summary>
		public virtual SortedSetGlue tailSet(Object fromElement)
		{
			return range(lowerBound(fromElement), fElements.Count);
		}

		/// <summary>
		/// The index of the first element not below o.
		/// </summary>
		private int lowerBound(Object o)
		{
			int index = fElements.BinarySearch(o, fOrder);
			return index >= 0 ? index : ~index;
		}

		private TreeSetGlue range(int from, int to)
		{
			TreeSetGlue result = new TreeSetGlue(fComparator);
			for (int i = from; i < to; i++)
			{
				result.fElements.Add(fElements[i]);
			}
			return result;
		}

		/// <summary>
		/// Lets the non-generic comparator order the List of elements. Without one, strings compare
		/// ordinally by UTF-16 code unit, as Java's String.compareTo, and other elements by their
		/// IComparable order.
		/// </summary>
		[Serializable]
		private sealed class ComparerAdapter : IComparer<Object>
		{
			private readonly IComparer fComparer;

			internal ComparerAdapter(IComparer comparer)
			{
				fComparer = comparer;
			}

			public int Compare(Object x, Object y)
			{
				if (fComparer != null)
				{
					return fComparer.Compare(x, y);
				}
				if (x is String && y is String)
				{
					return String.CompareOrdinal((String) x, (String) y);
				}
				return Comparer.Default.Compare(x, y);
			}
		}

		private class SortedIterator : IteratorGlue
		{
			private readonly TreeSetGlue fSet;
			private int fCursor;
			private int fLastReturned = -1;

			internal SortedIterator(TreeSetGlue set)
			{
				fSet = set;
			}

			public bool hasNext()
			{
				return fCursor < fSet.fElements.Count;
			}

			public Object next()
			{
				if (fCursor >= fSet.fElements.Count)
				{
					throw new InvalidOperationException("No more elements.");
				}
				fLastReturned = fCursor;
				return fSet.fElements[fCursor++];
			}

			public void remove()
			{
				if (fLastReturned < 0)
				{
					throw new InvalidOperationException("next() has not returned an element to remove.");
				}
				fSet.fElements.RemoveAt(fLastReturned);
				fCursor = fLastReturned;
				fLastReturned = -1;
			}
		}
	}
}
