using System;

namespace com.melsabex.dotnetglue.java.util
{
	/// <summary>
	/// A collection with no duplicate elements, as java.util.Set. Equals holds for two sets with the
	/// same elements, and GetHashCode is the sum of the element hash codes (null counting as 0).
	/// </summary>
	public interface SetGlue : CollectionGlue
	{
	}
}
