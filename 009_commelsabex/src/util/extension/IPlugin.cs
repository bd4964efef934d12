using com.melsabex.util.adt;

namespace com.melsabex.util.extension
{
	/// <summary>
	/// One plugin that an extension offers: a named entry point class of a given type
	/// (service, tracer, ...), described in the extension's manifest.
	/// </summary>
	public interface IPlugin
	{
		/// <returns>the label that the manifest keys of the plugin are built from</returns>
		string IPlugin_getLabel();

		string IPlugin_getName();

		string IPlugin_getType();

		int IPlugin_getVersion();

		/// <returns>the full name of the class that the plugin is used through</returns>
		string IPlugin_getEntryPointClassName();

		IExtension IPlugin_getOwningExtension();

		/// <returns>every manifest attribute of the plugin, named without the plugin's key prefix</returns>
		IStringDictionaryReader IPlugin_getAttributes();
	}
}
