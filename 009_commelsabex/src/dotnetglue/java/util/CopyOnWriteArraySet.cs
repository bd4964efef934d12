using System;
using System.Threading;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// A thread-safe set on a copy-on-write array, as java.util.concurrent.CopyOnWriteArraySet:
	/// elements in insertion order, compared with Equals; reads and iteration take no lock and never
	/// see changes made after they started; changes lock this set and copy the array.
	/// </summary>
	[Serializable]
	public class CopyOnWriteArraySet : AbstractSetGlue
	{
		private Object[] fArray = new Object[0];

		public CopyOnWriteArraySet()
		{
		}

		private Object[] getArray()
		{
			return Volatile.Read(ref fArray);
		}

		public override int size()
		{
			return getArray().Length;
		}

		public override bool contains(Object o)
		{
			return CopyOnWriteArrayList.indexOf(o, getArray()) >= 0;
		}

		/// <summary>
		/// Walks the elements present now; its remove throws NotSupportedException, as Java's does.
		/// </summary>
		public override IteratorGlue iterator()
		{
			return new CopyOnWriteArrayList.SnapshotIterator(getArray());
		}

		public override Object[] toArray()
		{
			return (Object[]) getArray().Clone();
		}

		/// <summary>
		/// True when o was not present yet.
		/// </summary>
		public override bool add(Object o)
		{
			lock (this)
			{
				Object[] current = getArray();
				if (CopyOnWriteArrayList.indexOf(o, current) >= 0)
				{
					return false;
				}
				Object[] copy = new Object[current.Length + 1];
				Array.Copy(current, copy, current.Length);
				copy[current.Length] = o;
				Volatile.Write(ref fArray, copy);
				return true;
			}
		}

		public override bool addAll(CollectionGlue c)
		{
			Object[] elements = c.toArray();
			lock (this)
			{
				bool changed = false;
				for (int i = 0; i < elements.Length; i++)
				{
					changed |= add(elements[i]);
				}
				return changed;
			}
		}

		public override bool remove(Object o)
		{
			lock (this)
			{
				return keepOnly(o, null, false);
			}
		}

		public override bool removeAll(CollectionGlue c)
		{
			lock (this)
			{
				return keepOnly(null, c, false);
			}
		}

		/// <summary>
		/// Keeps only the elements c contains; true when any was dropped.
		/// </summary>
		public override bool retainAll(CollectionGlue c)
		{
			lock (this)
			{
				return keepOnly(null, c, true);
			}
		}

		public override void clear()
		{
			lock (this)
			{
				Volatile.Write(ref fArray, new Object[0]);
			}
		}

		/// <summary>
		/// Publishes a copy without the dropped elements: with c null, the element equal to o; else
		/// those c contains (retain false) or does not contain (retain true). Called under the lock.
		/// </summary>
		private bool keepOnly(Object o, CollectionGlue c, bool retain)
		{
			Object[] current = getArray();
			Object[] kept = new Object[current.Length];
			int count = 0;
			for (int i = 0; i < current.Length; i++)
			{
				bool drop = c == null ? AbstractCollectionGlue.eq(o, current[i]) : c.contains(current[i]) != retain;
				if (!drop)
				{
					kept[count++] = current[i];
				}
			}
			if (count == current.Length)
			{
				return false;
			}
			Array.Resize(ref kept, count);
			Volatile.Write(ref fArray, kept);
			return true;
		}
	}
}
