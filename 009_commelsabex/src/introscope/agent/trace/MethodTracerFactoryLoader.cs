using System;

using com.melsabex.util.@extension;
using com.melsabex.util.feedback;
using com.melsabex.introscope.agent.@extension;
using com.melsabex.util.text;
using com.melsabex.wilyassert;

using com.melsabex.introscope.agent.transformer.@dynamic;
using com.melsabex.introscope.agent.trace;

namespace com.melsabex.introscope.agent.trace
{
    /// <summary>
    /// Locate and load the active method tracer factory from the registered method tracer plugins.
    /// </summary>
	internal class MethodTracerFactoryLoader : DynamicClassLookup
	{
        /// <summary>
        /// Extensions register method tracer plugins under this type name, and entry points must
        /// match this plugin version.
        /// </summary>
        private const string kPluginType = "methodtracer";
        private const int kCurrentPluginVersion = 1;

        // Tracer factory constructor
        private static readonly Type[] kTracerFactoryConstructorParameterTypes = new Type[]
        {
            typeof(com.melsabex.introscope.agent.IAgent),
            typeof(com.melsabex.util.properties.AttributeListing)
            , typeof(ProbeIdentification)
            , typeof(object)
        };

        private IModuleFeedbackChannel fFeedback;
        private IValidationFeedbackChannel fValidationFeedbackChannel;
        private IMethodTracerFactory fActiveFactory;

		public MethodTracerFactoryLoader(com.melsabex.introscope.agent.IAgent agent) : base(agent, typeof(IMethodTracerFactory), kTracerFactoryConstructorParameterTypes)
        {
            fFeedback = getAgent().IAgent_getModuleFeedback();

            // There are some cases where the instrumentation helper cannot be obtained, for example when the extension is called from a sample test application (e.g. when
            // testing the extension from within Eclipse/Netbeans). In these cases we attempt to continue without a validation feedback channel.
            if (AInstrumentationHelper.isValidate())
            {
                fValidationFeedbackChannel = AInstrumentationHelper.getValidationFeedbackChannel();
            }

            try
            {
                // Load failures are logged and swallowed, leaving the active factory null rather
                // than failing agent start.
                fActiveFactory = loadActiveMethodTracerFromPlugin();
            }
            catch (System.Exception se)
            {
                fFeedback.error(se);
            }
        }

		public IMethodTracerFactory getActiveMethodTracerFactory()
		{
			return fActiveFactory;
		}

        /// <summary>
        /// Load all valid method tracer plugins, which may be any that correctly implement the method tracer factory contract. This includes
        /// the plugins that represent the method tracer factories that we have implemented and bundled with the agent extension.
        /// </summary>
        /// <returns>The first valid method-tracer plugin</returns>
        private IMethodTracerFactory loadActiveMethodTracerFromPlugin()
        {
            ExtensionAdministrator extensionAdministrator = getAgent().IAgent_getExtensionAdministrator();
            Assertion.melsabexAssert(extensionAdministrator != null);

            IMethodTracerFactory activeFactory = null;

            // Get the 'methodtracer' plugin type registered by any extensions.
            IPlugin[] plugins = extensionAdministrator.getAgentPluginsByType(kPluginType);
            // Plugins are tried in the order the extension administrator returns them, and the
            // first one that loads and is enabled wins.
            for (int p = 0; p < plugins.Length; p++)
            {
                IMethodTracerFactory factory = loadMethodTracerPlugin(plugins[p]);

                if (factory != null)
                {
                    if (activeFactory == null)
                    {
                        // Store the first factory that was loaded succesfully as the active factory and log this
                        activeFactory = factory;
                        fFeedback.info("Loaded Method Tracer Factory " + activeFactory.GetType());
                    }
                    else
                    {
                        // If more than one factory is loaded succesfully, log this and discard any further loaded factories. 
                        fFeedback.info("Ignoring Method Tracer Factory " + factory);
                    }
                }
            }

            return activeFactory;
        }

        /// <summary>
        /// Attempts to locate, load and instantiate the method tracer plugin entry point class. If any errors occur during the plugin location, loading or instantiation, a null
        /// method tracer factory is returned.
        /// </summary>
        /// <param name="plugin">Plugin that describes the entry point method tracer factory implementation class.</param>
        /// <returns>Instance of the plugin method tracer factory implementation, or null if an error occurred.</returns>
        private IMethodTracerFactory loadMethodTracerPlugin(IPlugin plugin)
        {
            IMethodTracerFactory factory = null;

            try 
            {
                com.melsabex.dotnetglue.CompatLog.Log("loading tracer from " + plugin);
                Type methodTracerFactoryClass = ExtensionUtilities.loadEntryPointClass(getModuleFeedback(), getStringLocalizer(), plugin, kCurrentPluginVersion, typeof(IMethodTracerFactory), fValidationFeedbackChannel);
                if (methodTracerFactoryClass != null)
                {
                    com.melsabex.dotnetglue.CompatLog.Log("loaded tracer class " + methodTracerFactoryClass);
                    // The plugin class is created with the agent as its single constructor
                    // argument, so it must declare such a constructor.
                    factory = (IMethodTracerFactory)Activator.CreateInstance(methodTracerFactoryClass, getAgent());
                    com.melsabex.dotnetglue.CompatLog.Log("loaded tracer factory " + factory);

                    // One of the plugins, not necessarily the only one, may be disabled, which we test using isEnabled()
                    if (!factory.isEnabled())
                    {
                        factory = null;
                    }
                    com.melsabex.dotnetglue.CompatLog.Log("returning tracer factory " + factory);
                }
            }
            catch (System.Exception t)
            {
                logErrorValidationFeedback("Failed to load method tracer factory", t);
                com.melsabex.dotnetglue.CompatLog.Log("failed to load tracer factory " + t.StackTrace);
            }

            return factory;
        }

        /// <summary>
        /// The validation feedback channel may be unavailable even if it is requested, for example in the case where this extension is running in a simple sample Java application and not the
        /// final production use case. To avoid making error handling more complex we simply guard all attempt to log errors with a validation feedback channel object.
        /// </summary>
        private void logErrorValidationFeedback(string message, System.Exception cause)
        {
            // Without the channel the error reaches only CompatLog, not module feedback.
            if (fValidationFeedbackChannel != null)
            {
                fValidationFeedbackChannel.error(message, cause);
            }
        }
    }
}
