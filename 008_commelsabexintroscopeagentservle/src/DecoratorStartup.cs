namespace com.melsabex.introscope.agent.servletheaderdecorator
{


	public sealed class DecoratorStartup : com.melsabex.introscope.agent.service.IAgentService
	{

		// Start of attribute delegators
		
		public int IAgentService_getServiceVersion()
		{
			return 2;
		}
		// End of attribute delegators

		// Start of service lifecycle method delegators

		public void IAgentService_startService(IAgent agent, com.melsabex.dotnetglue.java.util.MapGlue parameters)
		{
			// Registers the factory with the component tracer, so backend tracking begins only
			// once this service starts.
			AgentShim.getAgent().IAgent_getComponentTracer().addFeatureFactory(new com.melsabex.introscope.agent.servletheaderdecorator.DecoratorBackendFeatureFactory());
		}

		// End of service lifecycle method delegators

	}
}
