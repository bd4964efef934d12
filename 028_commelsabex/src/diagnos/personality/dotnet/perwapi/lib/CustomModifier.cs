/*
 * Custom modifier codes; their values equal ElementType.CmodReqd and ElementType.CmodOpt.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	public enum CustomModifier
	{
	  modreq = 0x1f,
	  modopt = 0x20
	}
}
