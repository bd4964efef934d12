/*
 * Composite key over an object array: the hash folds each non-null element into a seed of 17, and
 * equality compares the arrays through SupportClass.ArraySupport.Equals.
 */
using System;
using System.Text;

namespace com.melsabex.introscope.spec.server.appmap.impl
{
	public class AAppMapComponentUniqueKey : IAppMapComponentUniqueKey
	{
		public AAppMapComponentUniqueKey(object[] keys)
		{
			fKeys = keys;
		}
		
		/// <summary>
		/// Held by reference, not copied, so changing an element after the key is stored in a
		/// hashed collection changes its hash.
		/// </summary>
		private object[] fKeys;

		public override int GetHashCode()
		{
			int hashCode = 17;
			for (int ndx = 0; ndx < fKeys.Length; ndx++) {
				object key = fKeys[ndx];
				if (key != null) {
					hashCode = com.melsabex.util.HashCodeUtils.accumulateHashCode(hashCode, key);
				}
			}
			return hashCode;
		}

		public override bool Equals(object other)
		{
			return other != null && other is AAppMapComponentUniqueKey && global::SupportClass.ArraySupport.Equals(fKeys, ((AAppMapComponentUniqueKey) other).fKeys);
		}

		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			for (int ndx = 0; ndx < fKeys.Length; ndx++) {
				object key = fKeys[ndx];
				if (key != null) {
					sb.Append(key == null ? "<null>" : key.ToString()).Append(";");
				}
			}
			return sb.ToString();
		}
	}
}
