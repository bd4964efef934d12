using System;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// Base of the list glue, as java.util.AbstractList: everything is written in terms of
	/// getValue(int) and size(). add(int, Object), setValue and remove(int) throw
	/// NotSupportedException unless a subclass overrides them.
	/// </summary>
	[Serializable]
	public abstract class AbstractListGlue : AbstractCollectionGlue, ListGlue
	{
		public abstract Object getValue(int index);

		/// <summary>
		/// Appends o at the end; always true.
		/// </summary>
		public override bool add(Object o)
		{
			add(size(), o);
			return true;
		}

		public virtual void add(int index, Object o)
		{
			throw new NotSupportedException("add is not supported by " + GetType().Name);
		}

		public virtual Object setValue(int index, Object element)
		{
			throw new NotSupportedException("set is not supported by " + GetType().Name);
		}

		public virtual Object remove(int index)
		{
			throw new NotSupportedException("remove is not supported by " + GetType().Name);
		}

		public virtual bool addAll(int index, CollectionGlue c)
		{
			Object[] elements = c.toArray();
			for (int i = 0; i < elements.Length; i++)
			{
				add(index + i, elements[i]);
			}
			return elements.Length > 0;
		}

		public virtual int indexOf(Object o)
		{
			for (int i = 0, n = size(); i < n; i++)
			{
				if (eq(o, getValue(i)))
				{
					return i;
				}
			}
			return -1;
		}

		public virtual int lastIndexOf(Object o)
		{
			for (int i = size() - 1; i >= 0; i--)
			{
				if (eq(o, getValue(i)))
				{
					return i;
				}
			}
			return -1;
		}

		public override bool contains(Object o)
		{
			return indexOf(o) >= 0;
		}

		public override void clear()
		{
			for (int i = size() - 1; i >= 0; i--)
			{
				remove(i);
			}
		}

		/// <summary>
		/// Walks by index; its remove drops the element last returned through remove(int).
		/// </summary>
		public override IteratorGlue iterator()
		{
			return new ListIndexIterator(this);
		}

		/// <summary>
		/// A new ArrayListGlue holding elements fromIndex (inclusive) to toIndex (exclusive). Unlike
		/// Java's view, changes to it do not reach this list.
		/// </summary>
		public virtual ListGlue subList(int fromIndex, int toIndex)
		{
			if (fromIndex < 0 || toIndex > size() || fromIndex > toIndex)
			{
				throw new ArgumentOutOfRangeException("fromIndex: " + fromIndex + ", toIndex: " + toIndex + ", size: " + size());
			}
			ArrayListGlue result = new ArrayListGlue(toIndex - fromIndex);
			for (int i = fromIndex; i < toIndex; i++)
			{
				result.add(getValue(i));
			}
			return result;
		}

		/// <summary>
		/// The List contract: equal to any ListGlue holding equal elements in the same order.
		/// </summary>
		public override bool Equals(Object o)
		{
			if (o == this)
			{
				return true;
			}
			ListGlue other = o as ListGlue;
			if (other == null || other.size() != size())
			{
				return false;
			}
			IteratorGlue it1 = iterator();
			IteratorGlue it2 = other.iterator();
			while (it1.hasNext() && it2.hasNext())
			{
				if (!eq(it1.next(), it2.next()))
				{
					return false;
				}
			}
			return !(it1.hasNext() || it2.hasNext());
		}

		/// <summary>
		/// Java's list hash: 31 * h + element hash, in order.
		/// </summary>
		public override int GetHashCode()
		{
			int result = 1;
			IteratorGlue it = iterator();
			while (it.hasNext())
			{
				result = unchecked(31 * result + hash(it.next()));
			}
			return result;
		}

		private class ListIndexIterator : IteratorGlue
		{
			private readonly AbstractListGlue fList;
			private int fCursor;
			private int fLastReturned = -1;

			internal ListIndexIterator(AbstractListGlue list)
			{
				fList = list;
			}

			public bool hasNext()
			{
				return fCursor < fList.size();
			}

			public Object next()
			{
				if (fCursor >= fList.size())
				{
					throw new InvalidOperationException("No more elements.");
				}
				Object result = fList.getValue(fCursor);
				fLastReturned = fCursor;
				fCursor++;
				return result;
			}

			/// <summary>
			/// Throws InvalidOperationException before next() or twice for the same element.
			/// </summary>
			public void remove()
			{
				if (fLastReturned < 0)
				{
					throw new InvalidOperationException("next() has not returned an element to remove.");
				}
				fList.remove(fLastReturned);
				fCursor = fLastReturned;
				fLastReturned = -1;
			}
		}
	}
}
