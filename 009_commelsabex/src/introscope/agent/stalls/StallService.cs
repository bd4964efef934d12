/*
 * Turns on stall detection when the agent starts, provided it is enabled and the component tracer
 * is in old mode. It reads the threshold and sweep resolution in seconds and starts the shared
 * sweeper with the resolution in milliseconds. It then adds a StallFeatureFactory to the blame
 * stack feature administrator. A configuration listener, registered before the enable check, later
 * swaps the factory when the threshold changes and reschedules the sweeper when the resolution
 * changes.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.introscope.agent.blamestackfeature;
namespace com.melsabex.introscope.agent.stalls
{
	using com.melsabex.dotnetglue.java.util;
	using ASimpleService = com.melsabex.introscope.agent.service.ASimpleService;
	using IConfigurationListener = com.melsabex.util.IConfigurationListener;
	using IndexedProperties = com.melsabex.util.properties.IndexedProperties;

	/// <summary>
	/// Attempts to capture stalled transactions. A transaction is considered
	/// stalled if it takes longer than the configured threshold (30 seconds by default).
	/// 
	/// If a stalled transaction is identified, the event is counted under 
	/// a metric named after the component with the suffix ":Stall Count". 
	/// </summary>
	public class StallService : ASimpleService
	{

		public const string StallThresholdKey = "introscope.agent.stalls.thresholdseconds";
		public const int DefaultStallThresholdInSeconds = 30;

		public const string StallResolutionKey = "introscope.agent.stalls.resolutionseconds";
		public const int DefaultStallResolutionInSeconds = 10;

		public const string StallEnableKey = "introscope.agent.stalls.enable";

		/// <summary>
		/// These fields are static, so the nested listener reaches the agent and the current
		/// factory directly.
		/// </summary>
		private static IAgent fAgent;
		private static StallFeatureFactory fStallFeatureFactory;
		private int fStallThreshold;
		private int fStallResolution;
		private bool fHasServiceStarted;
		private IConfigurationListener fListener;

		public StallService() : base("Stall Service")
		{
		}

		protected internal override void doStartService(IAgent agent, MapGlue parameters)
		{
			fAgent = agent;
			fListener = new StallConfigurationListener(this);
			// The listener is added even when the method returns early below. In that case
			// fHasServiceStarted stays false, so onChange does nothing.
			agent.addConfigurationListener(fListener);

			bool enableServices = agent.IAgent_getIndexedProperties().safeGetBooleanProperty(StallEnableKey, true, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());

			if (!enableServices || !agent.IAgent_getComponentTracer().isAgentOldMode())
			{
				return;
			}

			// 30 and 10 seconds are the defaults passed for the threshold and the resolution.
			fStallThreshold = agent.IAgent_getIndexedProperties().safeGetPositiveIntProperty(StallThresholdKey, DefaultStallThresholdInSeconds, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());
			fStallResolution = agent.IAgent_getIndexedProperties().safeGetPositiveIntProperty(StallResolutionKey, DefaultStallResolutionInSeconds, agent.IAgent_getModuleFeedback(), agent.IAgent_getStringLocalizer());

			//registers the sweeper with the common heartbeat
			StallSweeper.initializeInstance(agent, fStallResolution * 1000);

			agent.IAgent_getModuleFeedback().info("Stall event service: stall threshold of " + fStallThreshold + " seconds");
			agent.IAgent_getModuleFeedback().info("Stall event service: resolution of " + fStallResolution + " seconds");


			var stackService = agent.getBlameStackFeatureAdministrator();
			// The threshold is passed in seconds; the factory converts it to milliseconds.
			fStallFeatureFactory = new StallFeatureFactory(fStallThreshold);
			stackService.addFeatureFactory(fStallFeatureFactory);

			agent.IAgent_getModuleFeedback().info("Started Stall Service");

			// This is set last, so the listener reacts only once the sweeper and the factory
			// exist.
			fHasServiceStarted = true;
		}

		 /// <summary>
		 /// Keeps its parent so it can compare against and update the parent's current threshold
		 /// and resolution.
		 /// </summary>
		 private class StallConfigurationListener : IConfigurationListener
		 {
			 internal StallService parent;
			 public StallConfigurationListener(StallService parent)
			 {
				 this.parent = parent;
			 }

			 public virtual void onChange(IndexedProperties props)
			 {

				 if (parent.fHasServiceStarted)
				 {
					 int newStallThreshold = props.safeGetPositiveIntProperty(StallThresholdKey, DefaultStallThresholdInSeconds, fAgent.IAgent_getModuleFeedback(), fAgent.IAgent_getStringLocalizer());
					 // The old factory is removed before the new one is added, so the
					 // administrator holds one stall factory at a time.
					 if (newStallThreshold != parent.fStallThreshold)
					 {
						 var stackService = fAgent.getBlameStackFeatureAdministrator();
						 stackService.removeFeatureFactory(fStallFeatureFactory);
						 fStallFeatureFactory = new StallFeatureFactory(newStallThreshold);
						 stackService.addFeatureFactory(fStallFeatureFactory);

						 fAgent.IAgent_getModuleFeedback().info("Stall event service has updated stall threshold to " + newStallThreshold + " seconds");
						 parent.fStallThreshold = newStallThreshold;
					 }
					 int newStallResolution = props.safeGetPositiveIntProperty(StallResolutionKey, DefaultStallResolutionInSeconds, fAgent.IAgent_getModuleFeedback(), fAgent.IAgent_getStringLocalizer());

					 // A resolution change only alters the period of the existing heartbeat
					 // behaviour; for example, 5 seconds becomes a 5000 ms period.
					 if (newStallResolution != parent.fStallResolution)
					 {
						 StallSweeper.reInitializeInstance(fAgent, newStallResolution * 1000);
						 fAgent.IAgent_getModuleFeedback().info("Stall event service has updated resolution to " + newStallResolution + " seconds");
						 parent.fStallResolution = newStallResolution;
					 }
				 }
			 }
		 }
	}

}
