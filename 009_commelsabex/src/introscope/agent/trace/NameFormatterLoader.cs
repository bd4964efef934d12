using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.@extension;
using com.melsabex.introscope.agent.transformer.@dynamic;
using com.melsabex.util.@extension;
using com.melsabex.util.feedback;
using com.melsabex.util.text;
using com.melsabex.wilyassert;
using System;

namespace com.melsabex.introscope.agent.trace
{
    /// <summary>
    ///  The NameFormatterLoader loads the default NameFormatter and any plugin name formatters and
    ///  registers them with the InstantiableDynamicClassRegistry.
    /// </summary>
    internal sealed class NameFormatterLoader : InstantiableDynamicClassLookup
    {
        /// <summary>
        /// Formatters are constructed with the agent only, matching getConstructorParameters.
        /// </summary>
        private static readonly Type[] kNameFormatterConstructorParameterTypes = new Type[] { typeof(IAgent) };
        private const string kNameFormatterPluginType = "nameformatter";
        private const int kCurrentNameFormatterPluginVersion = 1;
        private IValidationFeedbackChannel fValidationFeedbackChannel;

        public NameFormatterLoader(IAgent agent) : base(agent, typeof(INameFormatter), kNameFormatterConstructorParameterTypes)
        {
            // There are some cases where the instrumentation helper cannot be obtained, for example when the extension is called from a sample test application (e.g. when
            // testing the extension from within Eclipse/Netbeans). In these cases we attempt to continue without a validation feedback channel.
            if (AInstrumentationHelper.isValidate())
            {
                fValidationFeedbackChannel = AInstrumentationHelper.getValidationFeedbackChannel();
            }
            
            // Plugins are registered during construction, so loadNameFormatter can resolve them
            // right after.
            loadNameFormatterPlugins();
        }

        /// <summary>
        /// {@inheritDoc}
        /// </summary>
        protected internal override object[] getConstructorParameters(IAgent dynamicAgent)
        {
            return new object[] { dynamicAgent };
        }

        /// <summary>
        /// Load an instance of the named name formatter.
        /// </summary>
        /// <param name="nameFormatterName">Fully qualified class name of the name formatter to load.</param>
        /// <returns>Instance of the named name formatter.</returns>
        public INameFormatter loadNameFormatter(string nameFormatterName)
        {
            // The name is the full type name, since plugins are registered under Type.FullName.
            return (INameFormatter)load(nameFormatterName);
        }

        /// <summary>
        /// Load all name formatter plugins and instantiate and register the entry points in the Instantiable Dynamic Class registry.
        /// </summary>
        private void loadNameFormatterPlugins()
        {
            ExtensionAdministrator extensionAdministrator = getAgent().IAgent_getExtensionAdministrator();
            Assertion.melsabexAssert(extensionAdministrator != null);

            // Get the 'nameformatter' plugin types registered by any extensions.
            IPlugin[] plugins = extensionAdministrator.getAgentPluginsByType(kNameFormatterPluginType);
            for (int p = 0; p < plugins.Length; p++)
            {
                loadNameFormatterPlugin(plugins[p]);
            }
        }

        /// <summary>
        /// Attempts to locate, load and register the name formatter plugin entry point class into the Dynamic Class registry. If any errors occur during the plugin location, loading or
        /// registration, the error is logged but the registry sites unchanged.
        /// <para>
        /// We catch most possible Java errors that may arise when loading and registering plugins. The intention is to be tolerant of extension errors and ensure that less severe errors
        /// cannot prevent the agent from starting.
        /// </para>
        /// </summary>
        /// <param name="plugin">Plugin that describes the entry point class.</param>
        private void loadNameFormatterPlugin(IPlugin plugin)
        {
            Type classLoadedFromPlugin = ExtensionUtilities.loadEntryPointClass(getModuleFeedback(), getStringLocalizer(), plugin, kCurrentNameFormatterPluginVersion, typeof(INameFormatter), fValidationFeedbackChannel);
            if (classLoadedFromPlugin != null)
            {
                // Get the string localizer for the extension that includes the plugin.
                IStringLocalizer pluginLocalizer = plugin.IPlugin_getOwningExtension().IExtension_getStringLocalizer(getStringLocalizer());

                try
                {
                    // Registering under FullName means two plugins with the same type name collide
                    // here and raise DuplicateDynamicClassException.
                    register(classLoadedFromPlugin.FullName, classLoadedFromPlugin, pluginLocalizer);
                    getModuleFeedback().verbose(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Tracer_Factory_Name_Formatter_Plugin_Registered_Message", plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName()));
                }
                catch (DuplicateDynamicClassException dde)
                {
                    // The message names the source, extension and plugin so that the offending
                    // extension can be identified.
                    string message = getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Tracer_Factory_Name_Formatter_Plugin_Duplicate_Message", plugin.IPlugin_getOwningExtension().IExtension_getSource(), plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName());
                    logErrorValidationFeedback(message, dde);
                    getModuleFeedback().error(message);
                    getModuleFeedback().verbose(dde);
                }
                catch (InvalidDynamicClassException ide)
                {
                    string message = getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Tracer_Factory_Name_Formatter_Plugin_Invalid_Message", plugin.IPlugin_getOwningExtension().IExtension_getSource(), plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName());
                    logErrorValidationFeedback(message, ide);
                    getModuleFeedback().error(message);
                    getModuleFeedback().verbose(ide);
                }
            }
        }

        /// <summary>
        /// The validation feedback channel may be unavailable even if it is requested, for example in the case where this extension is running in a simple sample Java application and not the
        /// final production use case. To avoid making error handling more complex we simply guard all attempt to log errors with a validation feedback channel object.
        /// </summary>
        private void logErrorValidationFeedback(string message, Exception cause)
        {
            if (fValidationFeedbackChannel != null)
            {
                fValidationFeedbackChannel.error(message, cause);
            }
        }
    }
}
