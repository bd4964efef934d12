/*
 * Collects the string keys, separators and default values used when reading extension manifests,
 * together with a helper that builds per-plugin key prefixes. Plugin attribute keys are composed
 * from the shared prefix, the plugin's label and an attribute suffix.
 */
namespace com.melsabex.util.extension
{
	/// <summary>
	/// Keys and values used when reading extension manifests.
	/// </summary>
	public class KExtensionConstants
	{
		public const string kCustomClassloaderSystemProperty = "com.melsabex.extension.classloader";
		public const int kCurrentVersion = 1;
		public const string kExtensionNameKey = "com-melsabex-Extension-Name";
		public const string kExtensionEclipseBundleSymbolicNameKey = "Bundle-SymbolicName";
		public const string kExtensionEclipseBundleNameKey = "Bundle-Name";
		public const string kExtensionTypeKey = "com-melsabex-Extension-Type";
		public const string kExtensionClassloaderKey = "com-melsabex-Extension-Classloader-Key";
		public const string kExtensionDependsKey = "com-melsabex-Extension-depends-on";
		public const string kExtensionVersionKey = "com-melsabex-Extension-Version";
		public const string kExtensionLocalizedResourceListKey = "com-melsabex-Extension-Localized-Resource-List";
		public const string kExtensionClassLoader = "com-melsabex-Extension-ClassLoader";
		public const string kExtensionPluginsListKey = "com-melsabex-Extension-Plugins-List";
		public const string kExtensionAssemblyContainer = "com-melsabex-Extension-Assembly-Container";
		/// <summary>
		/// This prefix is combined with the plugin label in buildPluginAttributeKeyPrefix, and one
		/// of the suffixes below completes the key.
		/// </summary>
		public const string kPluginKeyPrefix = "com-melsabex-Extension-Plugin-";
		public const string kPluginNameKeySuffix = "Name";
		public const string kPluginTypeKeySuffix = "Type";
		public const string kPluginVersionKeySuffix = "Version";
		public const string kPluginEntryPointClassKeySuffix = "Entry-Point-Class";
		public const string kManifestBundleClassPathKey = "Bundle-ClassPath";
		public const string kManifestClassPathKey = "Class-Path";
		/// <summary>
		/// These separators split a list of extension classes on commas, class path entries on
		/// spaces, and key=value settings on the equals sign.
		/// </summary>
		public const string kExtensionClassSeparator = ",";
		public const string kClassPathSeparator = " ";
		public const string kManifestSetKeyValueSeparator = "=";
		public const string kJarExtensionName = ".jar";
		/// <summary>
		/// Together with kJarManifestPath, the header and tail are the pieces of the standard jar
		/// URL form "jar:&lt;location&gt;!/&lt;entry&gt;".
		/// </summary>
		public const string kJarURLHeaderString = "jar:";
		public const string kJarURLTailString = "!/";
		public const string kJarManifestPath = "META-INF/MANIFEST.MF";
		public const string kNameAttribute = "com-melsabex-Name";
		public const string kReleaseAttribute = "com-melsabex-Release";
		public const string kBuildAttribute = "com-melsabex-Build";
		public const string kUnknownName = "<Unknown Name>";
		public const string kUnknownRelease = "<Unknown Release>";
		public const string kUnknownBuild = "<Unknown Build>";
		public const string kAspectJar = "com-melsabex-Extension-AspectJar";
		public const string kExtensionUseEagerClassLoader = "Eager";
		public const string kEclisePluginExtensionType = "Eclipse-Plugin";

		/// <summary>
		/// These shared empty arrays give callers an empty result without allocating a new array
		/// each time. A zero-length array has no elements that could be changed, so sharing them is
		/// harmless.
		/// </summary>
		public static readonly IExtension[] kZeroLengthExtensionArray = new IExtension[0];
		public static readonly IPlugin[] kZeroLengthPluginArray = new IPlugin[0];

		/// <summary>
		/// Builds the manifest key prefix for the attributes of the specified plugin.
		/// </summary>
		public static string buildPluginAttributeKeyPrefix(IPlugin plugin)
		{
			// Example: with the label "Foo", the prefix is "com-melsabex-Extension-Plugin-Foo-",
			// and the Name key becomes "com-melsabex-Extension-Plugin-Foo-Name".
			return new System.Text.StringBuilder().Append(kPluginKeyPrefix).Append(plugin.IPlugin_getLabel()).Append("-").ToString();
		}
	}
}
