
/*
 * Default calling agent, host and process names; host and process share the value "Unknown".
 */
namespace com.melsabex.introscope.spec.server.appmap
{
	public struct KAppMapServiceConstants_Fields
	{
		public readonly static string kExternalCallerAgent = "None";
		public readonly static string kExternalCallerHost = "Unknown";
		public readonly static string kExternalCallerProcess = "Unknown";
	}
}
