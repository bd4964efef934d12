using System;
using System.Collections.Generic;

namespace com.melsabex.org.apache.commons.collections
{
	/// <summary>
	/// A map that may hold its keys or values weakly: a weakly held entry disappears once the
	/// garbage collector has taken its key or value. Keys compare with Equals.
	/// </summary>
	public class ReferenceMap
	{
		/// <summary>The key or value is held as long as the entry is in the map.</summary>
		public const int HARD = 0;

		/// <summary>The key or value is held only while something else holds it.</summary>
		public const int WEAK = 2;

		private readonly int fKeyType;
		private readonly int fValueType;
		private readonly Dictionary<object, object> fEntries = new Dictionary<object, object>();

		/// <summary>Weakly held keys stand in the dictionary as this, equal by their target's Equals.</summary>
		private sealed class WeakKey
		{
			private readonly WeakReference fReference;
			private readonly int fHashCode;

			internal WeakKey(object key)
			{
				fReference = new WeakReference(key);
				fHashCode = key.GetHashCode();
			}

			internal object get()
			{
				return fReference.Target;
			}

			public override int GetHashCode()
			{
				return fHashCode;
			}

			public override bool Equals(object other)
			{
				if (ReferenceEquals(this, other))
				{
					return true;
				}
				object target = fReference.Target;
				WeakKey otherKey = other as WeakKey;
				object otherTarget = otherKey != null ? otherKey.get() : other;
				return target != null && target.Equals(otherTarget);
			}
		}

		public ReferenceMap(int keyType, int valueType)
		{
			fKeyType = keyType;
			fValueType = valueType;
		}

		/// <summary>The value of the key, or null when there is none or it has been collected.</summary>
		public virtual object getValue(object key)
		{
			object stored;
			if (!fEntries.TryGetValue(fKeyType == WEAK ? new WeakKey(key) : key, out stored))
			{
				return null;
			}
			return fValueType == WEAK ? ((WeakReference) stored).Target : stored;
		}

		/// <summary>Maps the key to the value and returns the value it had before, if any.</summary>
		public virtual object put(object key, object value)
		{
			purge();
			object previous = getValue(key);
			fEntries[fKeyType == WEAK ? new WeakKey(key) : key] = fValueType == WEAK ? new WeakReference(value) : value;
			return previous;
		}

		/// <summary>Drops the entries whose weakly held key or value has been collected.</summary>
		private void purge()
		{
			List<object> stale = null;
			foreach (KeyValuePair<object, object> entry in fEntries)
			{
				bool keyGone = fKeyType == WEAK && ((WeakKey) entry.Key).get() == null;
				bool valueGone = fValueType == WEAK && ((WeakReference) entry.Value).Target == null;
				if (keyGone || valueGone)
				{
					(stale = stale ?? new List<object>()).Add(entry.Key);
				}
			}
			if (stale != null)
			{
				foreach (object key in stale)
				{
					fEntries.Remove(key);
				}
			}
		}
	}
}
