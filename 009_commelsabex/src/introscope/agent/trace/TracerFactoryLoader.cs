/*
 * Registers legacy tracer factory classes from the agent's "tracer" plugins and builds factory
 * instances on demand. During construction, each plugin's entry-point class is loaded through
 * ExtensionUtilities and registered with the DynamicClassLookup base under its full type name.
 * Registration failures are logged and skipped so the other plugins still load.
 * createTracerFactory resolves a registered name, checks that the class is an ITracerFactory, and
 * invokes its four-argument constructor.
 */
using System;
using ClassGlue = com.melsabex.dotnetglue.java.lang.ClassGlue;
using DynamicClassLookup = com.melsabex.introscope.agent.extension.DynamicClassLookup;
using DuplicateDynamicClassException = com.melsabex.introscope.agent.extension.DuplicateDynamicClassException;
using InvalidDynamicClassException = com.melsabex.introscope.agent.extension.InvalidDynamicClassException;
using AInstrumentationHelper = com.melsabex.introscope.agent.transformer.dynamic.AInstrumentationHelper;
using IPlugin = com.melsabex.util.extension.IPlugin;
using ExtensionUtilities = com.melsabex.util.extension.ExtensionUtilities;
using Assertion = com.melsabex.wilyassert.Assertion;
using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
using IValidationFeedbackChannel = com.melsabex.util.feedback.IValidationFeedbackChannel;
using AttributeListing = com.melsabex.util.properties.AttributeListing;
using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;

namespace com.melsabex.introscope.agent.trace {
	
	internal sealed class TracerFactoryLoader:DynamicClassLookup {
		private const string kTracerPluginType = "tracer";
		private const int kCurrentTracerPluginVersion = 1;
		/// <summary>
		/// The constructor signature every factory class must declare: (IAgent, AttributeListing,
		/// ProbeIdentification, object). The static constructor sets it before any instance is
		/// built.
		/// </summary>
		private static readonly Type[] kTracerFactoryConstructorParameterTypes;
		
		private IValidationFeedbackChannel fValidationFeedbackChannel;
		
		//--
		
		public TracerFactoryLoader(IAgent agent):base(agent, typeof(ITracerFactory), kTracerFactoryConstructorParameterTypes) {
			// The validation channel is set only in validate mode; otherwise
			// logErrorValidationFeedback does nothing.
			if (AInstrumentationHelper.isValidate())
				fValidationFeedbackChannel = AInstrumentationHelper.getValidationFeedbackChannel();
			
			// Plugins are registered during construction, so their names can be resolved as soon
			// as the constructor returns.
			loadTracerPlugins();
		}
		
		//--
		
		public ITracerFactory createTracerFactory(string factoryClassName, string parameters, ProbeIdentification identification, object tracedObject) {
			AttributeListing properties = new AttributeListing();
			// The parameter string is parsed into properties before the class is looked up, and
			// the factory receives them as its second constructor argument.
			properties.load(parameters);
			DynamicClassLookup.DynamicClassEntry entry = loadDynamicClassEntry(factoryClassName);
			Type factoryClass = entry.getDynamicClass();
			// The factory is constructed with the agent stored in the class entry, not with this
			// loader's own agent.
			IAgent agent = entry.getDynamicAgent();
			// Throws InvalidDynamicClassException for a class that is not an ITracerFactory;
			// TracerAdministrator catches this per factory.
			if (!getExpectedType().IsAssignableFrom(factoryClass))
				throw new InvalidDynamicClassException("Class is not assignable to the expected type", new com.melsabex.util.text.FormattedLocalizableMessage("Agent_Extension_Dynamic_Class_Wrong_Type_Error", factoryClassName));
			
			System.Reflection.ConstructorInfo constructor = ClassGlue.getConstructor(factoryClass, kTracerFactoryConstructorParameterTypes);
			// Argument order must match kTracerFactoryConstructorParameterTypes exactly.
			ITracerFactory factory = ((ITracerFactory) constructor.Invoke(new object[]{agent, properties, identification, tracedObject}));
			Assertion.melsabexAssert(factory != null);
			
			return factory;
		}
		
		//--
		
		private void loadTracerPlugins() {
			com.melsabex.introscope.agent.extension.ExtensionAdministrator ea = getAgent().IAgent_getExtensionAdministrator();
			Assertion.melsabexAssert(ea != null);
			// Each plugin is handled on its own, so one failing plugin does not stop the rest.
			IPlugin[] plugins = ea.getAgentPluginsByType(kTracerPluginType);
			for (int i = 0, p = plugins.Length; i < p; ++i)
				loadTracerPlugin(plugins[i]);
		}
		
		private void loadTracerPlugin(IPlugin plugin) {
			// A null result means the plugin supplied no usable entry class for plugin version 1;
			// nothing is registered for it.
			Type tracerClass = ExtensionUtilities.loadEntryPointClass(getModuleFeedback(), getStringLocalizer(), plugin, kCurrentTracerPluginVersion, typeof(ITracerFactory), fValidationFeedbackChannel);
			if (tracerClass != null) {
				IStringLocalizer localizer = plugin.IPlugin_getOwningExtension().IExtension_getStringLocalizer(getStringLocalizer());
				try {
					// The key is the full type name, so tracer encodings must name a factory by
					// that exact name.
					register(tracerClass.FullName, tracerClass, localizer);
					getModuleFeedback().verbose(getStringLocalizer().IStringLocalizer_getFormattedLocalizedString(
							"Agent_Tracer_Plugin_Registered_Message",
							plugin.IPlugin_getOwningExtension().IExtension_getName(),
							plugin.IPlugin_getName()));
				} catch (DuplicateDynamicClassException ddce) {
					// A duplicate name is reported to the validation channel, then as an error,
					// and then in verbose detail; loading continues with the next plugin.
					string validationMessage = getStringLocalizer().IStringLocalizer_getFormattedLocalizedString(
							"Agent_Tracer_Plugin_Duplicate_Message",
							plugin.IPlugin_getOwningExtension().IExtension_getSource(),
							plugin.IPlugin_getOwningExtension().IExtension_getName(),
							plugin.IPlugin_getName());
					logErrorValidationFeedback(validationMessage, ddce);
					getModuleFeedback().error(validationMessage);
					getModuleFeedback().verbose(ddce);
				} catch (InvalidDynamicClassException idce) {
					string validationMessage = getStringLocalizer().IStringLocalizer_getFormattedLocalizedString(
							"Agent_Tracer_Plugin_Invalid_Message",
							plugin.IPlugin_getOwningExtension().IExtension_getSource(), 
							plugin.IPlugin_getOwningExtension().IExtension_getName(),
							plugin.IPlugin_getName());
					logErrorValidationFeedback(validationMessage, idce);
					getModuleFeedback().error(validationMessage);
					getModuleFeedback().verbose(idce);
				} catch (System.Threading.ThreadInterruptedException te) {
					throw te;
				} catch (System.Threading.ThreadAbortException tae) {
					throw tae;
				} catch (System.Exception e) {
					// Any other failure is reported with the same invalid-plugin message as an
					// InvalidDynamicClassException.
					string validationMessage = getStringLocalizer().IStringLocalizer_getFormattedLocalizedString(
							"Agent_Tracer_Plugin_Invalid_Message",
							plugin.IPlugin_getOwningExtension().IExtension_getSource(), 
							plugin.IPlugin_getOwningExtension().IExtension_getName(),
							plugin.IPlugin_getName());
					logErrorValidationFeedback(validationMessage, e);
					getModuleFeedback().error(validationMessage);
					getModuleFeedback().verbose(e);
				}
			}
		}
		
		/// <summary>
		/// Does nothing unless the validation channel was set in validate mode.
		/// </summary>
		private void logErrorValidationFeedback(string message, System.Exception cause) {
			if (fValidationFeedbackChannel != null) {
				fValidationFeedbackChannel.error(message, cause);
			}
		}
		
		static TracerFactoryLoader() {
			kTracerFactoryConstructorParameterTypes = new Type[]{typeof(IAgent), typeof(AttributeListing), typeof(ProbeIdentification), typeof(object)};
		}
	}
}
