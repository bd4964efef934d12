/*
 * Chooses compact or indented JSON text; Compact is 0, the enum default.
 */
namespace com.melsabex.introscope.agent.util
{
	public enum JSONTextMode
	{
		Compact,
		Indent
	}
}
