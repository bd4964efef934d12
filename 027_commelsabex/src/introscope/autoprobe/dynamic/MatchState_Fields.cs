/*
 * Integer match-state codes for none, previous, current or both, where both (3) is previous (1)
 * plus current (2).
 */
namespace com.melsabex.introscope.autoprobe.@dynamic
{
	
	public struct MatchState_Fields
	{
		public static readonly int MATCHES_NONE = 0;
		public static readonly int MATCHES_PREVIOUS = 1;
		public static readonly int MATCHES_CURRENT = 2;
		public static readonly int MATCHES_BOTH = 3;
	}
}
