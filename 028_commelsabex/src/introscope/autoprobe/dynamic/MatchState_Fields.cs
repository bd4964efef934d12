namespace com.melsabex.introscope.autoprobe.dynamic
{
	/// <summary>
	/// Bit values: MATCHES_BOTH is MATCHES_PREVIOUS | MATCHES_CURRENT, that is 1 | 2 = 3.
	/// </summary>
	public struct MatchState_Fields
	{
		/// <summary>Did not match any signatures</summary>
		public static readonly int MATCHES_NONE = 0;

		/// <summary>matched previous signature(s)</summary>
		public static readonly int MATCHES_PREVIOUS = 1;

		/// <summary>matched current signature(s)</summary>
		public static readonly int MATCHES_CURRENT = 2;

		/// <summary>matched previous and current signature(s)</summary>
		public static readonly int MATCHES_BOTH = 3;
	}
}
