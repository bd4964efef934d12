/*
 * Holds the shared "<Unknown>" string used as the kNoApplication value.
 */
using com.melsabex.dotnetglue.java.lang;

namespace com.melsabex.introscope.spec.server.appmap
{
	public struct IAppMapEdge_Fields
	{
		public readonly static string kNoApplication = "<Unknown>";
	}
}
