/*
 * Finds the agent's socket factory plugins once, when the administrator is created, and keeps the
 * loaded classes in a read-only list. For each plugin of type "socketfactory", the extension
 * administrator and ExtensionUtilities load an entry point class that is checked against
 * ISocketFactory. Reflection then calls that class's static getSchema method. A string result is
 * registered with ServerUrlProperty as a URL scheme mapped to the class's full name. Failures are
 * logged per plugin and do not stop the loop, so the list holds only the classes that loaded.
 */
namespace com.melsabex.introscope.extensions.agent.socketfactory
{
    using com.melsabex.introscope.agent;
    using com.melsabex.introscope.agent.@extension;
    using com.melsabex.introscope.agent.server.property;
    using System;
    using com.melsabex.dotnetglue.java.util;
    using com.melsabex.util.@extension;
    using com.melsabex.util.feedback;
    using com.melsabex.util.text;
    using com.melsabex.wilyassert;
    using com.melsabex.isengard.postofficehub.link.net;
    using System.Reflection;
    using com.melsabex.util;

    /// <summary>
    /// The SocketFactoryAdministrator manages SocketFactory implementations. The
    /// following instruct the Introscope agent to use separate implementations,
    /// one per Socket Factory.
    /// </summary>
    public sealed class SocketFactoryAdministrator {

        /// <summary>
        /// Plugin type string passed to getAgentPluginsByType; only plugins registered under this
        /// type are examined.
        /// </summary>
        private const string kSocketFactoryPluginType = "socketfactory";
        /// <summary>
        /// Passed to loadEntryPointClass together with typeof(ISocketFactory) for each plugin.
        /// </summary>
        private const int kExpectedVersion = 1;

        private IAgent fAgent = null;

        private ListGlue/*<Type>*/ fClasses = null;

        /// <summary>
        /// Returns the list built in the constructor, in the same order as the plugin array; it is
        /// empty when no plugin loaded.
        /// </summary>
        public ListGlue/*<Type>*/ getSocketFactoryClasses() {
            return fClasses;
        }
        
        /// <summary>
        /// Creates a SocketFactory Admin instance.
        /// </summary>
        public SocketFactoryAdministrator(IAgent agent) {
            fAgent = agent;
            // Loading happens here, so the agent must already have its extension administrator,
            // feedback channel and localizer when this constructor runs.
            fClasses = CollectionsGlue.unmodifiableList(loadSocketFactoryPlugins());
        }

        private IAgent getAgent() {
	        return fAgent;
        }

        private IModuleFeedbackChannel getModuleFeedback() {
	        return getAgent().IAgent_getModuleFeedback();
        }

        private IStringLocalizer getStringLocalizer() {
            return getAgent().IAgent_getStringLocalizer();
        }

        private ExtensionAdministrator getExtensionAdministrator() {
	        return getAgent().IAgent_getExtensionAdministrator();
        }

        private ListGlue/*<Type>*/ loadSocketFactoryPlugins() {
            ExtensionAdministrator extensionAdministrator = getExtensionAdministrator();
            Assertion.melsabexAssert(extensionAdministrator != null);
            ListGlue/*<Type>*/ classes = new ArrayListGlue/*<Type>*/();
            IPlugin[] plugins = extensionAdministrator.getAgentPluginsByType(kSocketFactoryPluginType);
            // A null or empty plugin array skips the loop and yields an empty list.
            if (plugins != null && plugins.Length > 0) {
                for (int i = 0; i < plugins.Length; i++) {
                    IPlugin plugin = plugins[i];
                    try {
                        Type SocketFactoryClass = ExtensionUtilities.loadEntryPointClass(getModuleFeedback(),
                                                                                       getStringLocalizer(), plugin, kExpectedVersion, typeof(ISocketFactory));
                        // A null class means the plugin produced no entry point; it is neither
                        // registered nor added.
                        if (SocketFactoryClass != null) {
                            // invoke the getSchema() static class function on this ISocketFactory
                            try {
                                // GetMethod without binding flags finds only a public method by
                                // this name. If none exists, method is null and the Invoke call
                                // throws, which the inner catch logs.
                                MethodInfo method = SocketFactoryClass.GetMethod("getSchema");
                                // Invoke with a null target works only for a static method. A
                                // result that is not a string becomes null through the as cast, so
                                // no scheme is added.
                                String schema = method.Invoke(null, new Object[]{}) as String;
                                if (schema != null) {
                                    // and if it returned a valid schema, add it as supported
                                    ServerUrlProperty.AddScheme(schema, SocketFactoryClass.FullName);
                                }
                            } catch (Exception e) {
                                getModuleFeedback().error(e);
                            }
                            // Runs even when getSchema failed or gave no schema, because the inner
                            // catch does not leave the block; the class is listed without a URL
                            // scheme in that case.
                            classes.add(SocketFactoryClass);
                            getModuleFeedback().verbose(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_SocketFactory_Class_Loaded_Message", SocketFactoryClass.FullName));
                        }
                    } catch (Exception e) {
                        // Catches a failure in loading one plugin so the remaining plugins are
                        // still processed.
                        getModuleFeedback().error(e);
                    }
                }
            }
            return classes;
        }
    }
}
