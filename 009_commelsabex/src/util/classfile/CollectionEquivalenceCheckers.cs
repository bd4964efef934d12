using com.melsabex.dotnetglue.java.util;

namespace com.melsabex.util.classfile
{
	/// <summary>
	/// Compares collections by their elements, whatever their order.
	/// </summary>
	public sealed class CollectionEquivalenceCheckers
	{
		private CollectionEquivalenceCheckers()
		{
		}

		/// <summary>
		/// True when both lists hold equal elements the same number of times, in any order; two
		/// null lists are equivalent, a null and a non-null list are not.
		/// </summary>
		public static bool listsAreEquivalent(ListGlue first, ListGlue second)
		{
			if (first == null || second == null)
			{
				return first == second;
			}
			if (first.size() != second.size())
			{
				return false;
			}
			bool[] matched = new bool[second.size()];
			for (int i = 0; i < first.size(); i++)
			{
				object element = first.getValue(i);
				bool found = false;
				for (int j = 0; j < second.size() && !found; j++)
				{
					if (!matched[j] && System.Object.Equals(element, second.getValue(j)))
					{
						matched[j] = true;
						found = true;
					}
				}
				if (!found)
				{
					return false;
				}
			}
			return true;
		}
	}
}
