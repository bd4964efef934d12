using System;
using System.Collections.Generic;
using com.melsabex;
using com.melsabex.introscope.agent;
using com.melsabex.introscope.agent.@extension;
using com.melsabex.introscope.agent.transformer.@dynamic;
using com.melsabex.util;
using com.melsabex.util.feedback;
using com.melsabex.util.@extension;
using com.melsabex.wilyassert;

namespace com.melsabex.introscope.agent.trace
{
	/// <summary>
	/// This class helps to load plugin audit tracers and verify the audit tracer plugin is of the correct type and version.
	/// </summary>
	/// <typeparam name="I">Can be PluginAuditTracerFactory or TransactionSegmentAuditTracerFactory</typeparam>
	internal class AgentPluginLoader<I> : DynamicClassLookup where I : class
	{
		private string fPluginType = null;
		private int fPluginVersion = 0;
		private IModuleFeedbackChannel fFeedback = null;
		private IValidationFeedbackChannel fValidationFeedbackChannel = null;

		/// <summary>
		/// Keyed by each loaded type's FullName; if two plugins yield types with the same full
		/// name, the later one replaces the earlier.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, Type> fLoadedPlugins = new Dictionary<string, Type>();

		public AgentPluginLoader(IAgent agent, string pluginType, int pluginVersion) : base(agent, typeof(I), new Type[]{typeof(IAgent)})
		{
			fPluginType = pluginType;
			fPluginVersion = pluginVersion;
			fFeedback = new ModuleFeedbackChannelWrapper(agent.IAgent_getModuleFeedback(), new Module("PluginLoader." + pluginType));

			if (AInstrumentationHelper.isValidate())
			{
				fValidationFeedbackChannel = AInstrumentationHelper.getValidationFeedbackChannel();
			}

			// Must stay last, because loadPluginTypes reads fPluginType, fPluginVersion, fFeedback
			// and the validation channel set above.
			loadPluginTypes();
		}

		protected IModuleFeedbackChannel getFeedback()
		{
			return fFeedback;
		}

		public ICollection<Type> PluginTypes
		{
			get
			{
				return fLoadedPlugins.Values;
			}
		}

		public Type findPluginType(string className)
		{
			Type pluginType = null;
			if (fLoadedPlugins.ContainsKey(className))
			{
				pluginType = fLoadedPlugins[className];
			}
			return pluginType;
		}

		public I createInstance(Type pluginType, params object[] args)
		{
			try
			{
				// The as cast yields null when the created object is not an I. A missing
				// constructor for args, or a constructor that throws, lands in the catch, which
				// logs the error and returns null.
				return Activator.CreateInstance(pluginType, args) as I;
			}
			catch (Exception ex)
			{
				fFeedback.error(ex);
			}
			return default(I);
		}

		private void loadPluginTypes()
		{
			ExtensionAdministrator extAdmin = getAgent().IAgent_getExtensionAdministrator();
			Assertion.melsabexAssert(extAdmin != null);

			IPlugin[] plugins = extAdmin.getAgentPluginsByType(fPluginType);
			fFeedback.debug("Found " + plugins.Length + " matching plugins of type " + fPluginType);
			for (int n = 0; n < plugins.Length; n++)
			{
				try
				{
					Type pluginType = ExtensionUtilities.loadEntryPointClass(fFeedback, getStringLocalizer(), plugins[n], fPluginVersion, typeof(I), fValidationFeedbackChannel);
					// A null result means no entry class was loaded for this plugin, so nothing is
					// recorded for it.
					if (pluginType != null)
					{
						fLoadedPlugins[pluginType.FullName] = pluginType;
					}

				}
				catch (Exception e)
				{
					fFeedback.error(e);
				}
			}
		}
	}
}
