using System;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// Base of the set glue, as java.util.AbstractSet: adds the Set contract for Equals and
	/// GetHashCode to AbstractCollectionGlue.
	/// </summary>
	[Serializable]
	public abstract class AbstractSetGlue : AbstractCollectionGlue, SetGlue
	{
		/// <summary>
		/// Equal to any SetGlue of the same size that contains every element of this set.
		/// </summary>
		public override bool Equals(Object o)
		{
			if (o == this)
			{
				return true;
			}
			SetGlue other = o as SetGlue;
			if (other == null || other.size() != size())
			{
				return false;
			}
			return containsAll(other);
		}

		/// <summary>
		/// The sum of the element hash codes, so equal sets hash alike whatever their order.
		/// </summary>
		public override int GetHashCode()
		{
			int result = 0;
			IteratorGlue it = iterator();
			while (it.hasNext())
			{
				result += hash(it.next());
			}
			return result;
		}
	}
}
