using System;
using System.Collections.Generic;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// A synchronized array list, as java.util.Vector: every operation locks this vector, so a caller
	/// can lock it too to make several calls atomic. Null elements allowed. Clone is a shallow copy.
	/// </summary>
	[Serializable]
	public class VectorGlue : AbstractListGlue, ICloneable
	{
		private List<Object> fElements;

		public VectorGlue()
		{
			fElements = new List<Object>();
		}

		public VectorGlue(int initialCapacity)
		{
			fElements = new List<Object>(initialCapacity);
		}

		public override int size()
		{
			lock (this)
			{
				return fElements.Count;
			}
		}

		public override Object getValue(int index)
		{
			lock (this)
			{
				return fElements[index];
			}
		}

		public virtual Object elementAt(int index)
		{
			return getValue(index);
		}

		public override bool add(Object o)
		{
			lock (this)
			{
				fElements.Add(o);
				return true;
			}
		}

		public override void add(int index, Object o)
		{
			lock (this)
			{
				fElements.Insert(index, o);
			}
		}

		/// <summary>
		/// Java's argument order: the element first, then the index.
		/// </summary>
		public virtual void insertElementAt(Object o, int index)
		{
			add(index, o);
		}

		public override Object setValue(int index, Object element)
		{
			lock (this)
			{
				Object previous = fElements[index];
				fElements[index] = element;
				return previous;
			}
		}

		public override Object remove(int index)
		{
			lock (this)
			{
				Object previous = fElements[index];
				fElements.RemoveAt(index);
				return previous;
			}
		}

		public override bool remove(Object o)
		{
			lock (this)
			{
				int index = indexOf(o);
				if (index < 0)
				{
					return false;
				}
				fElements.RemoveAt(index);
				return true;
			}
		}

		public virtual bool removeElement(Object o)
		{
			return remove(o);
		}

		public virtual void removeAllElements()
		{
			clear();
		}

		public override void clear()
		{
			lock (this)
			{
				fElements.Clear();
			}
		}

		public override int indexOf(Object o)
		{
			lock (this)
			{
				return base.indexOf(o);
			}
		}

		public override bool contains(Object o)
		{
			return indexOf(o) >= 0;
		}

		public override bool addAll(CollectionGlue c)
		{
			Object[] elements = c.toArray();
			lock (this)
			{
				fElements.AddRange(elements);
			}
			return elements.Length > 0;
		}

		public override Object[] toArray()
		{
			lock (this)
			{
				return fElements.ToArray();
			}
		}

		/// <summary>
		/// Copies the elements into the start of anArray, which must be large enough.
		/// </summary>
		public virtual void copyInto(Object[] anArray)
		{
			lock (this)
			{
				fElements.CopyTo(anArray, 0);
			}
		}

		public virtual void ensureCapacity(int minCapacity)
		{
			lock (this)
			{
				if (fElements.Capacity < minCapacity)
				{
					fElements.Capacity = minCapacity;
				}
			}
		}

		/// <summary>
		/// Enumerates a copy taken now, so later changes to the vector are not seen.
		/// </summary>
		public virtual EnumerationGlue elements()
		{
			return new ArrayEnumeration(toArray());
		}

		public virtual Object Clone()
		{
			lock (this)
			{
				VectorGlue copy = (VectorGlue) MemberwiseClone();
				copy.fElements = new List<Object>(fElements);
				return copy;
			}
		}

		/// <summary>
		/// Enumerates the elements of an array in order.
		/// </summary>
		internal class ArrayEnumeration : EnumerationGlue
		{
			private readonly Object[] fArray;
			private int fIndex;

			internal ArrayEnumeration(Object[] array)
			{
				fArray = array;
			}

			public bool hasMoreElements()
			{
				return fIndex < fArray.Length;
			}

			public Object nextElement()
			{
				if (fIndex >= fArray.Length)
				{
					throw new InvalidOperationException("No more elements.");
				}
				return fArray[fIndex++];
			}
		}
	}
}
