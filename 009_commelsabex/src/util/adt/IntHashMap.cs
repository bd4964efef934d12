using System.Collections.Generic;

namespace com.melsabex.util.adt
{
	/// <summary>
	/// A map from int keys to objects, without boxing the keys. Not synchronized.
	/// </summary>
	public class IntHashMap
	{
		private Dictionary<int, object> fMap = new Dictionary<int, object>();

		/// <summary>Maps the key to the value; returns the value it replaced, or null.</summary>
		public virtual object put(int key, object value_Renamed)
		{
			object previous;
			fMap.TryGetValue(key, out previous);
			fMap[key] = value_Renamed;
			return previous;
		}

		/// <summary>The value of the key, or null.</summary>
		public virtual object getValue(int key)
		{
			object result;
			fMap.TryGetValue(key, out result);
			return result;
		}
	}
}
