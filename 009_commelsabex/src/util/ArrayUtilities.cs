using System;

namespace com.melsabex.util
{
	/// <summary>Helpers for arrays.</summary>
	public sealed class ArrayUtilities
	{
		private ArrayUtilities()
		{
		}

		/// <returns>
		/// a new array of the element type holding the first array's elements, then the
		/// second's; a null array counts as empty
		/// </returns>
		public static object[] append(object[] first, object[] second, Type elementType)
		{
			int firstLength = first == null ? 0 : first.Length;
			int secondLength = second == null ? 0 : second.Length;
			object[] result = (object[]) Array.CreateInstance(elementType, firstLength + secondLength);
			if (firstLength > 0)
			{
				Array.Copy(first, 0, result, 0, firstLength);
			}
			if (secondLength > 0)
			{
				Array.Copy(second, 0, result, firstLength, secondLength);
			}
			return result;
		}
	}
}
