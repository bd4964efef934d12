/*
 * Builds event noticer instances from agent extension plugins. During construction it asks the
 * extension administrator for every plugin of type "eventnoticer", resolves each plugin's entry
 * class and registers it with the base lookup under the class's full name. Later, loadEventNoticer
 * creates an instance by that name and passes the agent to a constructor that takes one IAgent.
 */
using com.melsabex.introscope.agent.extension;
using com.melsabex.util.extension;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.event_Renamed
{
    internal sealed class EventNoticerLoader : InstantiableDynamicClassLookup
    {
        private const string kEventNoticerPluginType = "eventnoticer";

        /// <summary>
        /// Registered classes need a constructor that takes exactly one IAgent, and
        /// getConstructorParameters supplies the matching argument.
        /// </summary>
        private static readonly System.Type[] kEventNoticerConstructorParameterTypes = new[] { typeof(IAgent) };

        private const int kCurrentEventNoticerPluginVersion = 1;

        public EventNoticerLoader(IAgent agent) : base(agent, typeof(IEventNoticer), kEventNoticerConstructorParameterTypes)
        {
            // This runs during construction, so the agent must already have an extension
            // administrator, as the assertion below expects.
            loadEventNoticerPlugins();
        }

        protected internal override object[] getConstructorParameters(IAgent dynamicAgent)
        {
            return new object[] { dynamicAgent };
        }

        public IEventNoticer loadEventNoticer(string eventNoticerName)
        {
            return (IEventNoticer)load(eventNoticerName);
        }

        private void loadEventNoticerPlugins()
        {
            ExtensionAdministrator extensionAdministrator = getAgent().IAgent_getExtensionAdministrator();
            Assertion.melsabexAssert(extensionAdministrator != null);
            IPlugin[] plugins = extensionAdministrator.getAgentPluginsByType(kEventNoticerPluginType);
            for (int i = 0; i < plugins.Length; i++)
            {
                loadEventNoticerPlugin(plugins[i]);
            }
        }

        private void loadEventNoticerPlugin(IPlugin plugin)
        {
            // A null class means the plugin's entry point could not be loaded as an IEventNoticer,
            // and the plugin is skipped.
            System.Type eventNoticerClass = ExtensionUtilities.loadEntryPointClass(getModuleFeedback(), getStringLocalizer(), plugin, 1, typeof(IEventNoticer));
            if (eventNoticerClass != null)
            {
                com.melsabex.util.text.IStringLocalizer eventNoticerLocalizer = plugin.IPlugin_getOwningExtension().IExtension_getStringLocalizer(getStringLocalizer());
                try
                {
                    // The key is FullName, so callers must pass the full type name, for example
                    // "Ns.MyNoticer", to reach this noticer.
                    register(eventNoticerClass.FullName, eventNoticerClass, eventNoticerLocalizer);
                    getModuleFeedback().verbose(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Event_Noticer_Plugin_Registered_Message", plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName()));
                }
                catch (DuplicateDynamicClassException duplicateClassException)
                {
                    // A duplicate or invalid class is logged with the extension's source and name
                    // and the plugin name, and loading continues with the remaining plugins.
                    getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Event_Noticer_Plugin_Duplicate_Message", plugin.IPlugin_getOwningExtension().IExtension_getSource(), plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName()));
                    getModuleFeedback().verbose(duplicateClassException);
                }
                catch (InvalidDynamicClassException invalidDynamicClassException)
                {
                    getModuleFeedback().error(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Event_Noticer_Plugin_Invalid_Message", plugin.IPlugin_getOwningExtension().IExtension_getSource(), plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName()));
                    getModuleFeedback().verbose(invalidDynamicClassException);
                }
            }
        }
    }
}
