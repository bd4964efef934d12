/*
 * Holds the display name string for the signed JAR directive loader.
 */
namespace com.melsabex.introscope.autoprobe.loading
{
    public struct IDirectiveLoader_Fields
	{
		public static readonly System.String kSignedJARExtensionName = "Introscope Signed JAR Directive Loader";
	}
}
