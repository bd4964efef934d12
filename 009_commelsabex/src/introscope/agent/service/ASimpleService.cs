/*
 * Base for agent services that reports service version 2 and leaves startup to a subclass hook.
 * registerAsync queues the service on the administrator under its own name with an empty parameter
 * map.
 */
namespace com.melsabex.introscope.agent.service
{
	
	using MapGlue = com.melsabex.dotnetglue.java.util.MapGlue;
	using HashMapGlue = com.melsabex.dotnetglue.java.util.HashMapGlue;
	
	public abstract class ASimpleService : IAgentService
	{
		private System.String fName;
		protected internal ASimpleService(System.String name)
		{
			fName = name;
		}
		public int IAgentService_getServiceVersion()
		{
			// This must equal the administrator's current version, or the service is reported as
			// mismatched and never started.
			return 2;
		}
		public void  IAgentService_startService(IAgent agent, MapGlue parameters)
		{
			doStartService(agent, parameters);
		}
		protected internal abstract void  doStartService(IAgent agent, MapGlue parameters);
		public System.String getName()
		{
			return fName;
		}
		public void  registerAsync(IAgent agent, ServiceAdministrator administrator)
		{
			administrator.registerServiceAsync(agent, getName(), this, new HashMapGlue());
		}
	}
}
