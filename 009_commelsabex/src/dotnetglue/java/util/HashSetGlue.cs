using System;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// A hash set, as java.util.HashSet: the keys of a HashMapGlue, so elements are compared with
	/// Equals and GetHashCode, one null element is allowed, no order is promised, and the iterator
	/// walks a copy (its remove removes from the set). Clone is a shallow copy.
	/// </summary>
	[Serializable]
	public class HashSetGlue : AbstractSetGlue, ICloneable
	{
		/// <summary>
		/// The value stored for every element, so put returning null means the element was new. A
		/// deserialized set holds a copy of it, so nothing compares stored values with it.
		/// </summary>
		private static readonly Object sPresent = new Object();

		private HashMapGlue fMap;

		public HashSetGlue()
		{
			fMap = new HashMapGlue();
		}

		public HashSetGlue(int initialCapacity)
		{
			fMap = new HashMapGlue(initialCapacity);
		}

		/// <summary>
		/// Holds the elements of c, duplicates dropped.
		/// </summary>
		public HashSetGlue(CollectionGlue c)
		{
			fMap = new HashMapGlue(Math.Max(c.size(), 16));
			addAll(c);
		}

		public override IteratorGlue iterator()
		{
			return fMap.keySet().iterator();
		}

		public override int size()
		{
			return fMap.size();
		}

		public override bool isEmpty()
		{
			return fMap.isEmpty();
		}

		public override bool contains(Object o)
		{
			return fMap.containsKey(o);
		}

		/// <summary>
		/// True when o was not in the set yet.
		/// </summary>
		public override bool add(Object o)
		{
			return fMap.put(o, sPresent) == null;
		}

		public override bool remove(Object o)
		{
			if (!fMap.containsKey(o))
			{
				return false;
			}
			fMap.remove(o);
			return true;
		}

		public override void clear()
		{
			fMap.clear();
		}

		public virtual Object Clone()
		{
			HashSetGlue copy = (HashSetGlue) MemberwiseClone();
			copy.fMap = (HashMapGlue) fMap.Clone();
			return copy;
		}
	}
}
