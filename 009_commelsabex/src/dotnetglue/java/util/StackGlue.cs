using System;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// A last-in-first-out stack on a VectorGlue, as java.util.Stack: the top is the last element.
	/// pop and peek on an empty stack throw InvalidOperationException (Java's EmptyStackException).
	/// </summary>
	[Serializable]
	public class StackGlue : VectorGlue
	{
		public StackGlue()
		{
		}

		/// <summary>
		/// Returns item, as Java does.
		/// </summary>
		public virtual Object push(Object item)
		{
			add(item);
			return item;
		}

		public virtual Object pop()
		{
			lock (this)
			{
				int count = size();
				if (count == 0)
				{
					throw new InvalidOperationException("Stack empty.");
				}
				return remove(count - 1);
			}
		}

		public virtual Object peek()
		{
			lock (this)
			{
				int count = size();
				if (count == 0)
				{
					throw new InvalidOperationException("Stack empty.");
				}
				return getValue(count - 1);
			}
		}

		public virtual bool empty()
		{
			return size() == 0;
		}
	}
}
