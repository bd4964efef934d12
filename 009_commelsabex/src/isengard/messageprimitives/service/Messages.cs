/*
 * Looks up localized strings from a fixed resource bundle. A key the bundle lacks comes back
 * wrapped in exclamation marks, for example "!title!", instead of throwing.
 */
namespace com.melsabex.isengard.messageprimitives.service
{
	
	public class Messages
	{
		private const string BUNDLE_NAME = "com.melsabex.isengard.messageprimitives.service.messages";
		private static readonly melsabex.dotnetglue.java.util.ResourceBundleGlue RESOURCE_BUNDLE = melsabex.dotnetglue.java.util.ResourceBundleGlue.getBundle(BUNDLE_NAME);
		
		private Messages()
		{
		}
		
		public static string getString(string key)
		{
			try
			{
				return RESOURCE_BUNDLE.getString(key);
			}
			catch (System.Resources.MissingManifestResourceException)
			{
				return '!' + key + '!';
			}
		}
	}
}
