using System;
using System.Collections.Generic;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// A resizable array list, as java.util.ArrayList: null elements allowed, not synchronized.
	/// Clone is a shallow copy.
	/// </summary>
	[Serializable]
	public class ArrayListGlue : AbstractListGlue, ICloneable
	{
		private List<Object> fElements;

		public ArrayListGlue()
		{
			fElements = new List<Object>();
		}

		/// <summary>
		/// A negative capacity throws ArgumentOutOfRangeException.
		/// </summary>
		public ArrayListGlue(int initialCapacity)
		{
			fElements = new List<Object>(initialCapacity);
		}

		/// <summary>
		/// Holds the elements of c in c's iteration order.
		/// </summary>
		public ArrayListGlue(CollectionGlue c)
		{
			fElements = new List<Object>(c.toArray());
		}

		/// <summary>
		/// Holds the elements of the array in array order (Java's new ArrayList(Arrays.asList(a))).
		/// </summary>
		public ArrayListGlue(Object[] elements)
		{
			fElements = new List<Object>(elements);
		}

		public override int size()
		{
			return fElements.Count;
		}

		public override Object getValue(int index)
		{
			return fElements[index];
		}

		public override bool add(Object o)
		{
			fElements.Add(o);
			return true;
		}

		public override void add(int index, Object o)
		{
			fElements.Insert(index, o);
		}

		public override Object setValue(int index, Object element)
		{
			Object previous = fElements[index];
			fElements[index] = element;
			return previous;
		}

		public override Object remove(int index)
		{
			Object previous = fElements[index];
			fElements.RemoveAt(index);
			return previous;
		}

		public override bool remove(Object o)
		{
			int index = indexOf(o);
			if (index < 0)
			{
				return false;
			}
			fElements.RemoveAt(index);
			return true;
		}

		public override bool addAll(CollectionGlue c)
		{
			Object[] elements = c.toArray();
			fElements.AddRange(elements);
			return elements.Length > 0;
		}

		public override bool addAll(int index, CollectionGlue c)
		{
			Object[] elements = c.toArray();
			fElements.InsertRange(index, elements);
			return elements.Length > 0;
		}

		public override void clear()
		{
			fElements.Clear();
		}

		public override Object[] toArray()
		{
			return fElements.ToArray();
		}

		/// <summary>
		/// Shrinks the backing store to the current size.
		/// </summary>
		public virtual void trimToSize()
		{
			fElements.TrimExcess();
		}

		/// <summary>
		/// A new list with the same elements; the elements themselves are not copied.
		/// </summary>
		public virtual Object Clone()
		{
			ArrayListGlue copy = (ArrayListGlue) MemberwiseClone();
			copy.fElements = new List<Object>(fElements);
			return copy;
		}
	}
}
