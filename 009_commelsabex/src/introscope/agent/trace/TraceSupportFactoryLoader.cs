/*
 * Finds the agent plugins of type "tracesupport" when it is constructed and registers each
 * entry-point type it can load under its full type name. It later builds factory instances by name
 * on request. The constructor sets up the validation channel and then runs loadTracerPlugins,
 * which hands each plugin to loadTracerPlugin. createTracerSupportFactory looks up a registered
 * entry, checks it against the expected type given to the base constructor and calls its IAgent
 * constructor. A plugin that fails to register is reported and skipped, so the others still load;
 * only thread interruption and abort escape the loading loop.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.spec.metric;
using com.melsabex.util.properties;
using com.melsabex.wilyassert;
using com.melsabex.util.text;
using com.melsabex.util.feedback;
using com.melsabex.util.@extension;
using com.melsabex.introscope.agent.@extension;
using com.melsabex.dotnetglue.java.io;
using com.melsabex.introscope.agent.transformer.dynamic;
using System.Reflection;
namespace com.melsabex.introscope.agent.trace
{
    
    /// <summary>Each configuration element that is a type of tracer has a specific factory</summary>
    public sealed class TraceSupportFactoryLoader : DynamicClassLookup
    {
        
        /// <summary>
        /// Plugin type string passed to getAgentPluginsByType; only plugins declared with this type
        /// are loaded here.
        /// </summary>
        private const string kTracerPluginType = "tracesupport";
        
        /// <summary>
        /// Plugin version handed to ExtensionUtilities.loadEntryPointClass when each entry-point
        /// class is loaded.
        /// </summary>
        private const int kCurrentTracerSupportPluginVersion = 1;
        
        /// <summary>
        /// A single IAgent parameter. It is passed to the base constructor and also used to find
        /// the constructor in createTracerSupportFactory, so every factory type must offer a
        /// constructor that takes just an IAgent.
        /// </summary>
        private static readonly System.Type[] kTracerSupportFactoryConstructorParameterTypes = new System.Type[] {typeof(IAgent)};
        
        /// <summary> This field stores the validation feedback channel instance, if available.</summary>
        /// <returns> The validation feedback channel instance, if available.
        /// </returns>
        private IValidationFeedbackChannel fValidationFeedbackChannel;
        
        public TraceSupportFactoryLoader(IAgent agent) : 
                base(agent, typeof(ITraceSupportFactory), kTracerSupportFactoryConstructorParameterTypes)
        {
            // The channel is fetched before loadTracerPlugins runs because both loading and error
            // reporting read it. When validation is off the field stays null and
            // logErrorValidationFeedback does nothing.
            if (AInstrumentationHelper.isValidate())
            {
                fValidationFeedbackChannel = AInstrumentationHelper.getValidationFeedbackChannel();
            }
            loadTracerPlugins();
        }
        
        /// <summary>
        /// Builds a new factory on every call. The instance receives the agent stored in the class
        /// entry, which is not necessarily this loader's agent.
        /// </summary>
        public ITraceSupportFactory createTracerSupportFactory(System.String factoryClassName, System.String parameters)
        {
            AttributeListing converterAttributes = new AttributeListing();
            converterAttributes.load(parameters);
            DynamicClassEntry dynamicClassEntry = loadDynamicClassEntry(factoryClassName);
            System.Type dynamicClass = dynamicClassEntry.getDynamicClass();
            IAgent dynamicAgent = dynamicClassEntry.getDynamicAgent();
            // A class found under the name but not assignable to the expected type is rejected
            // with InvalidDynamicClassException before any constructor runs.
            if (!getExpectedType().IsAssignableFrom(dynamicClass))
            {
                throw new InvalidDynamicClassException("Class is not assignable to the expected type", 
                        new FormattedLocalizableMessage("Agent_Extension_Dynamic_Class_Wrong_Type_Error", factoryClassName));
            }
            ConstructorInfo dynamicClassConstructor = ClassGlue.getConstructor(dynamicClass, kTracerSupportFactoryConstructorParameterTypes);
            ITraceSupportFactory factory;
            // Reflection wraps any exception thrown by the factory's constructor in
            // TargetInvocationException, which propagates to the caller.
            factory = (ITraceSupportFactory)dynamicClassConstructor.Invoke(new System.Object[] {dynamicAgent});
            Assertion.melsabexAssert(factory != null);
            return factory;
        }

        public ITraceSupportFactory createTracerSupportFactoryOSGi(IAgent agent, System.String factoryClassName, System.String parameters)
        {
            ITraceSupportFactory[] factory;
            factory = new ITraceSupportFactory[1];
            return factory[0];
        }
        
        /// <summary>Loads the tracer plugin jars and registers accordingly.</summary>
        private void loadTracerPlugins()
        {
            // The extension administrator must already exist when the loader is constructed; the
            // assertion guards that precondition.
            ExtensionAdministrator extensionAdministrator = getAgent().IAgent_getExtensionAdministrator();
            Assertion.melsabexAssert(extensionAdministrator != null);
            IPlugin[] plugins = extensionAdministrator.getAgentPluginsByType(kTracerPluginType);
            // Plugins load one at a time in the order returned. loadTracerPlugin catches its own
            // registration failures, so one bad plugin does not stop the loop.
            for (int i = 0; i < plugins.Length; i++)
            {
                loadTracerPlugin(plugins[i]);
            }
        }
        
        /// <summary>Loads a single Tracer Plugin jar.</summary>
        /// <param name="plugin">The plugin to load.
        /// </param>
        private void loadTracerPlugin(IPlugin plugin)
        {
            // Null means the entry point could not be loaded; such a plugin is skipped with no
            // registration and no message from this method.
            System.Type pluginClass = ExtensionUtilities.loadEntryPointClass(getModuleFeedback(), getStringLocalizer(), plugin, kCurrentTracerSupportPluginVersion, typeof(ITraceSupportFactory), fValidationFeedbackChannel);
            if (pluginClass != null)
            {
                // The localizer registered with the class comes from the plugin's owning
                // extension, which is handed this loader's localizer.
                IStringLocalizer pluginLocalizer = plugin.IPlugin_getOwningExtension().IExtension_getStringLocalizer(getStringLocalizer());
                //Register pluginClass here
                try
                {
                    // The entry is keyed by the type's full name. The verbose success message
                    // names both the extension and the plugin.
                    register(pluginClass.FullName, pluginClass, pluginLocalizer);
                    getModuleFeedback().verbose(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Tracer_Plugin_Registered_Message", plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName()));
                }
                catch (DuplicateDynamicClassException dupdce)
                {
                    // A duplicate is reported to the validation channel (if any) and to the error
                    // log, and the full exception goes to verbose output.
                    System.String message = getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Tracer_Plugin_Duplicate_Message", plugin.IPlugin_getOwningExtension().IExtension_getSource(), plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName());
                    logErrorValidationFeedback(message, dupdce);
                    getModuleFeedback().error(message);
                    getModuleFeedback().verbose(dupdce);
                }
                catch (InvalidDynamicClassException idfce)
                {
                    System.String message = getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Tracer_Plugin_Invalid_Message", plugin.IPlugin_getOwningExtension().IExtension_getSource(), plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName());
                    logErrorValidationFeedback(message, idfce);
                    getModuleFeedback().error(message);
                    getModuleFeedback().verbose(idfce);
                }
                catch (ThreadInterruptedException tie)
                {
                    // Thread interruption and abort are rethrown instead of reported, so the
                    // catch-all below cannot absorb them and they end the plugin loop as well.
                    throw tie;
                }
                catch (ThreadAbortException tae)
                {
                    throw tae;
                }
                catch (System.Exception th)
                {
                    // Any other failure is reported with the same invalid-plugin message used for
                    // InvalidDynamicClassException.
                    System.String message = getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Tracer_Plugin_Invalid_Message", plugin.IPlugin_getOwningExtension().IExtension_getSource(), plugin.IPlugin_getOwningExtension().IExtension_getName(), plugin.IPlugin_getName());
                    logErrorValidationFeedback(message, th);
                    getModuleFeedback().error(message);
                    getModuleFeedback().verbose(th);
                }
            }
        }
        private void logErrorValidationFeedback(System.String message, System.Exception cause)
        {
            // Without validation the channel is null, so only module feedback receives the error.
            if (fValidationFeedbackChannel != null)
            {
                fValidationFeedbackChannel.error(message, cause);
            }
        }
    }
}
