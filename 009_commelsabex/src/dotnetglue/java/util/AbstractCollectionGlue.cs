using System;
using System.Text;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// Base of the collection glue, as java.util.AbstractCollection: every operation is written in
	/// terms of iterator() and size(). add throws NotSupportedException unless a subclass overrides it,
	/// and remove goes through the iterator's remove.
	/// </summary>
	[Serializable]
	public abstract class AbstractCollectionGlue : CollectionGlue
	{
		public abstract IteratorGlue iterator();

		public abstract int size();

		public virtual bool isEmpty()
		{
			return size() == 0;
		}

		/// <summary>
		/// Elements are compared with Equals; a null element matches a null argument.
		/// </summary>
		public virtual bool contains(Object o)
		{
			IteratorGlue it = iterator();
			while (it.hasNext())
			{
				if (eq(o, it.next()))
				{
					return true;
				}
			}
			return false;
		}

		public virtual bool add(Object o)
		{
			throw new NotSupportedException("add is not supported by " + GetType().Name);
		}

		/// <summary>
		/// Removes the first element equal to o.
		/// </summary>
		public virtual bool remove(Object o)
		{
			IteratorGlue it = iterator();
			while (it.hasNext())
			{
				if (eq(o, it.next()))
				{
					it.remove();
					return true;
				}
			}
			return false;
		}

		public virtual bool containsAll(CollectionGlue c)
		{
			IteratorGlue it = c.iterator();
			while (it.hasNext())
			{
				if (!contains(it.next()))
				{
					return false;
				}
			}
			return true;
		}

		public virtual bool addAll(CollectionGlue c)
		{
			bool changed = false;
			// The elements are copied first, so c may be this collection.
			Object[] elements = c.toArray();
			for (int i = 0; i < elements.Length; i++)
			{
				if (add(elements[i]))
				{
					changed = true;
				}
			}
			return changed;
		}

		public virtual bool removeAll(CollectionGlue c)
		{
			bool changed = false;
			IteratorGlue it = iterator();
			while (it.hasNext())
			{
				if (c.contains(it.next()))
				{
					it.remove();
					changed = true;
				}
			}
			return changed;
		}

		public virtual bool retainAll(CollectionGlue c)
		{
			bool changed = false;
			IteratorGlue it = iterator();
			while (it.hasNext())
			{
				if (!c.contains(it.next()))
				{
					it.remove();
					changed = true;
				}
			}
			return changed;
		}

		public virtual void clear()
		{
			IteratorGlue it = iterator();
			while (it.hasNext())
			{
				it.next();
				it.remove();
			}
		}

		/// <summary>
		/// The elements in iteration order, in a new array.
		/// </summary>
		public virtual Object[] toArray()
		{
			Object[] result = new Object[size()];
			fillArray(result);
			return result;
		}

		/// <summary>
		/// As Java: a large enough array is filled (the slot after the last element set to null when
		/// there is room) and returned; a shorter one is replaced by a new array of a's element type.
		/// </summary>
		public virtual Object[] toArray(Object[] a)
		{
			int count = size();
			Object[] result = a;
			if (a.Length < count)
			{
				result = (Object[]) Array.CreateInstance(a.GetType().GetElementType(), count);
			}
			fillArray(result);
			if (result.Length > count)
			{
				result[count] = null;
			}
			return result;
		}

		private void fillArray(Object[] target)
		{
			int i = 0;
			IteratorGlue it = iterator();
			while (it.hasNext() && i < target.Length)
			{
				target[i++] = it.next();
			}
		}

		/// <summary>
		/// Java's form: "[a, b, c]", a collection holding itself shown as "(this Collection)".
		/// </summary>
		public override String ToString()
		{
			StringBuilder buffer = new StringBuilder("[");
			IteratorGlue it = iterator();
			bool first = true;
			while (it.hasNext())
			{
				Object element = it.next();
				if (!first)
				{
					buffer.Append(", ");
				}
				first = false;
				buffer.Append(element == this ? "(this Collection)" : (element == null ? "null" : element.ToString()));
			}
			buffer.Append(']');
			return buffer.ToString();
		}

		/// <summary>
		/// Java's null-safe equals: two nulls are equal, a null never equals a non-null.
		/// </summary>
		internal static bool eq(Object o1, Object o2)
		{
			return o1 == null ? o2 == null : o1.Equals(o2);
		}

		internal static int hash(Object o)
		{
			return o == null ? 0 : o.GetHashCode();
		}
	}
}
