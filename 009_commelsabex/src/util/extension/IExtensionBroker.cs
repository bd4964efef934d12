namespace com.melsabex.util.extension
{
    /// <summary>
    /// Allows querying extensions and filtered
    /// plugin lists across all loaded extensions.
    /// </summary>
    public interface IExtensionBroker
    {
        IExtension[] IExtensionBroker_getFilteredExtensionList(string extensionTypeFilter);

        IExtension[] IExtensionBroker_getExtensions();

        /// <summary>
        /// Takes two filters: one on extension type and one on plugin type.
        /// </summary>
        IPlugin[] IExtensionBroker_getFilteredPluginList(string extensionTypeFilter, string pluginTypeFilter);
    }
}
