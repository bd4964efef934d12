/*
 * Supplies the trace subsystem with the administrator returned by
 * BizDefAdministrator.getInstance(). The constructor that takes an IAgent also passes that agent
 * to this shared instance.
 */
namespace com.melsabex.introscope.agent.bizdef {
	
	
	public class BizDefAdministratorFactory :
		com.melsabex.introscope.agent.trace.ITraceSupportFactory {
		#region ITraceSupportFactory implementation
		public virtual int ITraceSupportFactory_getVersion() {
			return 1;
		}
		public virtual com.melsabex.introscope.agent.trace.ITraceSupport getTraceSupportInstance() {
			return BizDefAdministrator.getInstance();
		}
		#endregion
		
		public BizDefAdministratorFactory() {
		}
		
		public BizDefAdministratorFactory(IAgent agent) {
			BizDefAdministrator.getInstance().setAgent(agent);
		}
	}
}
