/*
 * Registers the blame stack plugin type when the agent starts this service and keeps the stored
 * boundary-tracing switch in step with live configuration. doStartService stores the agent and
 * reads the switch, with a missing key read as true. It then logs the state and registers the
 * "blamestack" plugin type with the extensions trace controller. Last, it adds a listener whose
 * onChange calls checkAndUpdate. That method re-reads the switch and logs and registers again only
 * when the value has flipped.
 */
namespace com.melsabex.introscope.agent.extensions.service
{
	using KIntroscopeExtensionConstants = com.melsabex.introscope.agent.extensions.KIntroscopeExtensionConstants;
	using IAgentService = com.melsabex.introscope.agent.service.IAgentService;
	using IndexedProperties = com.melsabex.util.properties.IndexedProperties;
	using IConfigurationListener = com.melsabex.util.IConfigurationListener;
	using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;

	public class MapTracingService : IAgentService
	{

		/// <summary>
		/// Forwards each configuration change to the owning service; it keeps an explicit reference
		/// because a C# nested class has no implicit link to an outer instance.
		/// </summary>
		private class MapConfigurationListener : IConfigurationListener
		{
			private readonly MapTracingService outerInstance;

			public MapConfigurationListener(MapTracingService outerInstance)
			{
				this.outerInstance = outerInstance;
			}

			public virtual void onChange(IndexedProperties props)
			{
				outerInstance.checkAndUpdate(props);
			}
		}

		public const string fBlameStackPluginType = "blamestack";
		private com.melsabex.util.IConfigurationListener fListener;
		/// <summary>
		/// Last value read for the switch; checkAndUpdate compares against it so repeated change
		/// events with the same value do nothing.
		/// </summary>
		private bool fTraceEnabled;
		/// <summary>
		/// Set in doStartService before the listener is added, so checkAndUpdate always finds it
		/// assigned.
		/// </summary>
		private IAgent fAgent;

		public MapTracingService()
		{
		}

		public int IAgentService_getServiceVersion()
		{
			return 2;
		}

		public void IAgentService_startService(IAgent agent, MapGlue parameters)
		{
			doStartService(agent, parameters);
		}

		private void registerBlameStack(IAgent agent)
		{
			if (fTraceEnabled)
			{
				agent.IAgent_getModuleFeedback().info("MapTracingService: dependencyMap has been enabled");
			}
			else
			{
				agent.IAgent_getModuleFeedback().info("MapTracingService: dependencyMap has been disabled");
			}

			// Registration happens whether tracing is enabled or disabled; only the preceding log
			// message depends on fTraceEnabled.
			agent.IAgent_getExtensionsTraceController().registerBlameStackWithPluginType(fBlameStackPluginType);
			agent.IAgent_getModuleFeedback().debug("MapTracingService: trying to registerBlameStack with the controller");
		}

		protected internal virtual void doStartService(IAgent agent, MapGlue parameters)
		{
			fAgent = agent;
			agent.IAgent_getModuleFeedback().info("MapTracingService has started");

			// Read BundledTrace Config param and register the blame stack
			fTraceEnabled = agent.IAgent_getIndexedProperties().getBooleanProperty(KIntroscopeExtensionConstants.kBundledTraceEnablingProperty, true);
			registerBlameStack(agent);

			// Start Config Listener
			fListener = new MapConfigurationListener(this);
			agent.addConfigurationListener(fListener);
		}

		/// <summary>
		/// Callback for IConfigurationListener (assigned in doStartService())
		/// </summary>
		private void checkAndUpdate(IndexedProperties props)
		{
			// Defaults to true, as at startup, so removing the key from the configuration counts
			// as enabled.
			bool newTraceEnabled = props.getBooleanProperty(KIntroscopeExtensionConstants.kBundledTraceEnablingProperty, true);
			if (newTraceEnabled != fTraceEnabled)
			{
				fAgent.IAgent_getModuleFeedback().info("MapTracingService: BundledTrace enable property has changed to " + newTraceEnabled);
				fTraceEnabled = newTraceEnabled;
				registerBlameStack(fAgent);
			}
		}
	}
}
