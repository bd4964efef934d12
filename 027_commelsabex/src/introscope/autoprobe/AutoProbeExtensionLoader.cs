/*
 * Finds each plug-in of type instrument through the agent's extension administrator and creates
 * one instance of each plug-in's entry class by reflection. Construction tries three constructor
 * signatures from longest to shortest, falling back on MissingMethodException. Failures are caught
 * and logged through the agent's module feedback. loadAllExtensions adds each result to the
 * returned list, including null for a plug-in whose class could not be loaded or constructed.
 */
using System;
using System.Reflection;
using System.Security;
using com.melsabex.wilyassert;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.transformer;
using com.melsabex.introscope.agent.extension;
using com.melsabex.introscope.agent.transformer.dynamic;
using com.melsabex.util.extension;
using com.melsabex.util.text;
namespace com.melsabex.introscope.autoprobe
{
	
	public class AutoProbeExtensionLoader
	{
		private const System.String kInstrumentPluginType = "instrument";
		/// <summary>
		/// This is the full signature; the two arrays below are shorter forms, and each keeps the
		/// agent first and the instrumentation object last.
		/// </summary>
		private static readonly System.Type[] kInstrumentConstructorParameterTypes = new System.Type[]{typeof(IAgent), typeof(IDynamicInstrumentationTransformer), typeof(ICompilerLogger), typeof(IAutoProbeConfig), typeof(System.Object)};
		private static readonly System.Type[] kOldInstrumentConstructorParameterTypes = new System.Type[]{typeof(IAgent), typeof(IAutoProbeConfig), typeof(System.Object)};
		private static readonly System.Type[] ksmallInstrumentConstructorParameterTypes = new System.Type[]{typeof(IAgent), typeof(System.Object)};
		
		private IAgent fAgent;
		private ITransformer fAutoProbe;
		private System.Object fInstrumentation;
		
		public AutoProbeExtensionLoader(IAgent agent, ITransformer autoProbe, System.Object instrumentation)
		{
			fAgent = agent;
			fAutoProbe = autoProbe;
			fInstrumentation = instrumentation;
		}
		
		public virtual ListGlue loadAllExtensions()
		{
			ArrayListGlue plugins = new ArrayListGlue();
			ExtensionAdministrator eAdmin = fAgent.IAgent_getExtensionAdministrator();
			
			// Checks that an extension administrator is present before any plug-in loads.
			Assertion.melsabexAssert(eAdmin != null);
			// The returned list has one entry per instrument plug-in, in array order, with null
			// where loading failed.
			IPlugin[] instrumentPlugins = eAdmin.getAgentPluginsByType(kInstrumentPluginType);
			for (int i = 0; i < instrumentPlugins.Length; i++)
			{
				plugins.add(loadInstrumentPlugin(instrumentPlugins[i]));
			}
			return plugins;
		}
		
		private System.Object loadInstrumentPlugin(IPlugin plugin)
		{
			fAgent.IAgent_getModuleFeedback().debug("Loading DI Plugin");
			
			System.Object validInstrumentation = fInstrumentation;
			System.Type instrumentClass = ExtensionUtilities.loadEntryPointClass(fAgent.IAgent_getModuleFeedback(), fAgent.IAgent_getStringLocalizer(), plugin, new System.Object().GetType());
			// When the entry class cannot be loaded, nothing is constructed and null is returned.
			if (instrumentClass != null)
			{
				try
				{
					// Each plug-in receives an agent adapter carrying its owning extension's
					// localizer, obtained with the agent's localizer as argument. These calls sit
					// inside the outer try, so their failures reach the same handlers as
					// constructor failures.
					IStringLocalizer extensionLoc = plugin.IPlugin_getOwningExtension().IExtension_getStringLocalizer(fAgent.IAgent_getStringLocalizer());
					IAgent adapter = AgentAdapter.createAdapter(fAgent, extensionLoc);
					try
					{
						ConstructorInfo constructor = ClassGlue.getConstructor(instrumentClass, kInstrumentConstructorParameterTypes);
						
						// The same fAutoProbe object fills the transformer, compiler-logger and
						// config slots, so it must be assignable to all three. Otherwise Invoke
						// throws ArgumentException, which the final general handler logs as an
						// instance creation error.
						return constructor.Invoke(new System.Object[]{adapter, fAutoProbe, fAutoProbe, fAutoProbe, validInstrumentation});
					}
					catch (System.MissingMethodException)
					{
						try
						{
							// try constructor with no ICompilerLogger
							ConstructorInfo constructor = ClassGlue.getConstructor(instrumentClass, kOldInstrumentConstructorParameterTypes);
							
							return constructor.Invoke(new System.Object[]{adapter, fAutoProbe, validInstrumentation});
						}
						catch (System.MissingMethodException)
						{
							// If this last signature is also absent, its MissingMethodException
							// reaches the outer handler and is reported as an invalid constructor.
							ConstructorInfo constructor = ClassGlue.getConstructor(instrumentClass, ksmallInstrumentConstructorParameterTypes);
							
							return constructor.Invoke(new System.Object[]{adapter, validInstrumentation});
						}
					}
				}
				catch (System.Reflection.TargetInvocationException ite)
				{
					// Exceptions thrown inside the plug-in constructor arrive wrapped, and
					// GetBaseException unwraps them to the innermost cause.
					// ClassFileTransformerShouldNotRunException is logged only at debug level,
					// while any other cause yields an error plus verbose detail.
					System.Exception innerException = ite.GetBaseException();
					if (innerException is ClassFileTransformerShouldNotRunException)
					{
						fAgent.IAgent_getModuleFeedback().debug(innerException);
					}
					else
					{
						fAgent.IAgent_getModuleFeedback().error(fAgent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Instance_Creation_Error", instrumentClass.FullName));
						fAgent.IAgent_getModuleFeedback().verbose(innerException);
					}
				}
				catch (System.MissingMethodException)
				{
					fAgent.IAgent_getModuleFeedback().error(fAgent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Invalid_Constructor_Error", instrumentClass.FullName));
				}
				catch (SecurityException)
				{
					fAgent.IAgent_getModuleFeedback().error(fAgent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Invalid_Constructor_Error", instrumentClass.FullName));
				}
				catch (System.Exception throwable)
				{
					fAgent.IAgent_getModuleFeedback().error(fAgent.IAgent_getStringLocalizer().IStringLocalizer_getFormattedLocalizedString("Agent_Extension_Dynamic_Class_Instance_Creation_Error", instrumentClass.FullName));
					fAgent.IAgent_getModuleFeedback().verbose(throwable);
				}
			}
			return null;
		}
	}
}
