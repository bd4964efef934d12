using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace com.melsabex.util.adt.identityMap
{
	/// <summary>
	/// A map that compares keys by identity (the same object), not by Equals. Not synchronized.
	/// </summary>
	public class IdentityMap
	{
		private Dictionary<object, object> fMap = new Dictionary<object, object>(IdentityComparer.kInstance);

		/// <summary>Maps the key to the value; returns the value it replaced, or null.</summary>
		public virtual object put(object key, object value_Renamed)
		{
			object previous;
			fMap.TryGetValue(key, out previous);
			fMap[key] = value_Renamed;
			return previous;
		}

		/// <summary>The value of that very key object, or null.</summary>
		public virtual object get_Renamed(object key)
		{
			object result;
			fMap.TryGetValue(key, out result);
			return result;
		}

		public virtual int size()
		{
			return fMap.Count;
		}

		private sealed class IdentityComparer : IEqualityComparer<object>
		{
			internal static readonly IdentityComparer kInstance = new IdentityComparer();

			public new bool Equals(object first, object second)
			{
				return ReferenceEquals(first, second);
			}

			public int GetHashCode(object key)
			{
				return RuntimeHelpers.GetHashCode(key);
			}
		}
	}
}
