/*
 * Numbers JSON node kinds 1 to 7, with Custom at 0xFF; zero names no member.
 */
namespace com.melsabex.introscope.agent.util
{
	public enum JSONNodeType
	{
		Array = 1,
		Object = 2,
		String = 3,
		Number = 4,
		NullValue = 5,
		Boolean = 6,
		None = 7,
		Custom = 0xFF
	}
}
