/*
 * Assembly attribute bits for JIT tracking and disabling the JIT optimizer; they occupy separate
 * bits and can be combined.
 */
namespace com.melsabex.diagnos.personality.dotnet.perwapi.lib
{
	public enum AssemAttr
	{
	  EnableJITCompileTracking = 0x8000,
	  DisableJITCompileOptimizer = 0x4000,
	}
}
