/*
 * Creates one object per agent plugin registered under the "instrument" type, by reflection, and
 * hands back all results as a list. loadAllExtensions asks the agent's extension administrator for
 * those plugins and passes each one to loadInstrumentPlugin. For each plugin, loadInstrumentPlugin
 * tries three constructor signatures, longest first, and passes the same agent adapter, auto-probe
 * transformer and instrumentation object held since construction. A plugin that cannot be built is
 * logged and yields null, so a failure never stops the loop.
 */
using System;
using System.Reflection;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.introscope.agent.extension;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.util.extension;
using com.melsabex.util.text;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.autoprobe
{
	public class AutoProbeExtensionLoader
	{
		/// <summary>
		/// Five-argument signature, tried first; the transformer fills the second, third and fourth
		/// slots, so it must also implement those interfaces or Invoke fails.
		/// </summary>
		private static readonly System.Type[] kInstrumentConstructorParameterTypes = new System.Type[] {typeof(IAgent), typeof(IDynamicInstrumentationTransformer), typeof(ICompilerLogger), typeof(IAutoProbeConfig), typeof(object)};
		/// <summary>
		/// Three-argument signature, tried when the five-argument constructor lookup throws
		/// MissingMethodException.
		/// </summary>
		private static readonly System.Type[] kOldInstrumentConstructorParameterTypes = new System.Type[] {typeof(IAgent), typeof(IAutoProbeConfig), typeof(object)};
		/// <summary>
		/// Last signature tried: agent and instrumentation object only.
		/// </summary>
		private static readonly System.Type[] ksmallInstrumentConstructorParameterTypes = new System.Type[] {typeof(IAgent), typeof(object)};

		private const string kInstrumentPluginType = "instrument";

		private IAgent fAgent;
		private ITransformer fAutoProbe;
		private object fInstrumentation;

		public AutoProbeExtensionLoader(IAgent agent, ITransformer autoProbe, object instrumentation)
		{
			fAgent = agent;
			fAutoProbe = autoProbe;
			fInstrumentation = instrumentation;
		}

		/// <summary>
		/// The list has one entry per plugin, in the administrator's order; entries are null where
		/// loading failed, and it is empty when no instrument plugins exist.
		/// </summary>
		public virtual ListGlue loadAllExtensions()
		{
			var extensionsLoaded = new ArrayListGlue();
			ExtensionAdministrator administrator = fAgent.IAgent_getExtensionAdministrator();
			Assertion.melsabexAssert(administrator != null);
			IPlugin[] instrumentPlugins = administrator.getAgentPluginsByType(kInstrumentPluginType);
			for (int i = 0; i < instrumentPlugins.Length; i++)
			{
				extensionsLoaded.add(loadInstrumentPlugin(instrumentPlugins[i]));
			}
			return extensionsLoaded;
		}

		private object loadInstrumentPlugin(IPlugin plugin)
		{
			fAgent.IAgent_getModuleFeedback().debug("Loading DI Plugin");
			object instrumentation = fInstrumentation;

			// Null here, such as when the entry point class cannot be loaded, skips all
			// construction and reaches the final return null.
			System.Type instrumentPluginClass = ExtensionUtilities.loadEntryPointClass(fAgent.IAgent_getModuleFeedback(), fAgent.IAgent_getStringLocalizer(), plugin, new object().GetType());
			if (instrumentPluginClass != null)
			{
				try
				{
					IStringLocalizer adapterStringLocalizer = plugin.IPlugin_getOwningExtension().IExtension_getStringLocalizer(fAgent.IAgent_getStringLocalizer());
					// Plugins receive an adapter carrying their own extension's localizer, not the
					// raw agent.
					IAgent agentAdapter = AgentAdapter.createAdapter(fAgent, adapterStringLocalizer);
					try
					{
						ConstructorInfo cdi = ClassGlue.getConstructor(instrumentPluginClass, kInstrumentConstructorParameterTypes);
						return cdi.Invoke(new object[] {agentAdapter, fAutoProbe, fAutoProbe, fAutoProbe, instrumentation});
					}
					catch (MissingMethodException)
					{
							try
							{
							ConstructorInfo cdi = ClassGlue.getConstructor(instrumentPluginClass, kOldInstrumentConstructorParameterTypes);
							return cdi.Invoke(new object[] {agentAdapter, fAutoProbe, instrumentation});
							}
							catch (MissingMethodException)
							{
								 // A MissingMethodException thrown here escapes both inner catches
								 // and is logged below as an invalid-constructor error.
								 ConstructorInfo cdi = ClassGlue.getConstructor(instrumentPluginClass, ksmallInstrumentConstructorParameterTypes);
								return cdi.Invoke(new object[] {agentAdapter, instrumentation});
							}
					}
				}
				catch (System.Reflection.TargetInvocationException e)
				{
					// The base exception is taken so the log shows the plugin constructor's own
					// exception, not the reflection wrapper around it.
					Exception eToLog = e.GetBaseException();
					// This exception type is logged only at debug level, with no error message.
					if (eToLog is ClassFileTransformerShouldNotRunException)
					{
						fAgent.IAgent_getModuleFeedback().debug(eToLog);
					}
					else
					{
						fAgent.IAgent_getModuleFeedback().error(fAgent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Instance_Creation_Error", instrumentPluginClass.FullName));
						fAgent.IAgent_getModuleFeedback().verbose(eToLog);
					}
				}
				catch (MissingMethodException)
				{
					fAgent.IAgent_getModuleFeedback().error(fAgent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Invalid_Constructor_Error", instrumentPluginClass.FullName));
				}
				catch (System.Security.SecurityException)
				{
					fAgent.IAgent_getModuleFeedback().error(fAgent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Invalid_Constructor_Error", instrumentPluginClass.FullName));
				}
				catch (Exception e)
				{
					fAgent.IAgent_getModuleFeedback().error(fAgent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Instance_Creation_Error", instrumentPluginClass.FullName));
					fAgent.IAgent_getModuleFeedback().verbose(e);
				}
			}
			return null;
		}
	}
}
