using System;

namespace com.melsabex.isengard.postofficehub.link.net
{
	/// <summary>
	/// A globally unique identifier, rendered as 32 hexadecimal digits.
	/// </summary>
	public sealed class GUID
	{
		private Guid fValue;

		public GUID()
		{
			fValue = Guid.NewGuid();
		}

		public override bool Equals(Object obj)
		{
			return obj is GUID && ((GUID) obj).fValue.Equals(fValue);
		}

		public override int GetHashCode()
		{
			return fValue.GetHashCode();
		}

		public override String ToString()
		{
			return fValue.ToString("N");
		}
	}
}
