/*
 * Holds the display name string for the signed JAR directive loader.
 */
using com.melsabex.diagnos.cmp.directives;

namespace com.melsabex.introscope.autoprobe.loading
{
	public struct IDirectiveLoader_Fields
	{
		public static readonly string kSignedJARExtensionName = "Introscope Signed JAR Directive Loader";
	}
}
