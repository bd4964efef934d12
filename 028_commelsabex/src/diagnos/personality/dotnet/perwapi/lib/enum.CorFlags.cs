/*
 * CLI header flag bits, which can be combined.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	public enum CorFlags
	{
	  CF_IL_ONLY = 0x00000001,
	  CF_32_BITREQUIRED = 0x00000002,
	  CF_STRONGNAMESIGNED = 0x00000008,
	  CF_TRACKDEBUGDATA = 0x00010000
	}
}
