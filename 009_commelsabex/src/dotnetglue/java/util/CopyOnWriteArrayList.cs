using System;
using System.Threading;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// A thread-safe list whose every change copies the backing array, as
	/// java.util.concurrent.CopyOnWriteArrayList: reads take no lock and see one array, iterators walk
	/// the array of the moment they were made and never see later changes. Changes lock this list.
	/// Null elements allowed.
	/// </summary>
	[Serializable]
	public class CopyOnWriteArrayList
	{
		private Object[] fArray = new Object[0];

		public CopyOnWriteArrayList()
		{
		}

		private Object[] getArray()
		{
			return Volatile.Read(ref fArray);
		}

		private void setArray(Object[] array)
		{
			Volatile.Write(ref fArray, array);
		}

		public virtual int size()
		{
			return getArray().Length;
		}

		public virtual bool isEmpty()
		{
			return getArray().Length == 0;
		}

		/// <summary>
		/// The element at index (Java's get).
		/// </summary>
		public virtual Object get_Renamed(int index)
		{
			return getArray()[index];
		}

		/// <summary>
		/// Appends o; always true.
		/// </summary>
		public virtual bool add(Object o)
		{
			lock (this)
			{
				Object[] current = getArray();
				Object[] copy = new Object[current.Length + 1];
				Array.Copy(current, copy, current.Length);
				copy[current.Length] = o;
				setArray(copy);
				return true;
			}
		}

		/// <summary>
		/// Appends o unless an equal element is present; true when it was appended.
		/// </summary>
		public virtual bool addIfAbsent(Object o)
		{
			lock (this)
			{
				if (indexOf(o, getArray()) >= 0)
				{
					return false;
				}
				return add(o);
			}
		}

		/// <summary>
		/// Removes the first element equal to o; true when one was removed.
		/// </summary>
		public virtual bool remove(Object o)
		{
			lock (this)
			{
				Object[] current = getArray();
				int index = indexOf(o, current);
				if (index < 0)
				{
					return false;
				}
				Object[] copy = new Object[current.Length - 1];
				Array.Copy(current, 0, copy, 0, index);
				Array.Copy(current, index + 1, copy, index, current.Length - index - 1);
				setArray(copy);
				return true;
			}
		}

		public virtual void clear()
		{
			lock (this)
			{
				setArray(new Object[0]);
			}
		}

		/// <summary>
		/// Walks the elements present now; its remove throws NotSupportedException, as Java's does.
		/// </summary>
		public virtual IteratorGlue iterator()
		{
			return new SnapshotIterator(getArray());
		}

		internal static int indexOf(Object o, Object[] array)
		{
			for (int i = 0; i < array.Length; i++)
			{
				if (AbstractCollectionGlue.eq(o, array[i]))
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Walks one array, which is never changed after it is published.
		/// </summary>
		internal class SnapshotIterator : IteratorGlue
		{
			private readonly Object[] fSnapshot;
			private int fCursor;

			internal SnapshotIterator(Object[] snapshot)
			{
				fSnapshot = snapshot;
			}

			public bool hasNext()
			{
				return fCursor < fSnapshot.Length;
			}

			public Object next()
			{
				if (fCursor >= fSnapshot.Length)
				{
					throw new InvalidOperationException("No more elements.");
				}
				return fSnapshot[fCursor++];
			}

			public void remove()
			{
				throw new NotSupportedException("A copy-on-write iterator cannot remove.");
			}
		}
	}
}
