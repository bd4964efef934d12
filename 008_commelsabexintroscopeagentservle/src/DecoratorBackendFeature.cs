/*
 * Records the backends touched during blame-stack frames. On each frame pop it asks the current
 * thread's default backend feature whether the most recent frame touched a backend, and if so
 * stores that host and port in a lazily created set. onAfterPop and recordBackend run the same
 * check-then-record steps. getTrackedBackends exposes the set, which is null until the first
 * backend is recorded and null again after tearDown. The remaining feature callbacks do nothing.
 */
namespace com.melsabex.introscope.agent.servletheaderdecorator
{

	public class DecoratorBackendFeature : com.melsabex.introscope.agent.blamestackfeature.IBlameStackFeature
	{
	
		private com.melsabex.dotnetglue.java.util.TreeSetGlue m_trackedBackends;


 		public DecoratorBackendFeature() {
		}
	
		
		public  virtual  void  onBeforePush( com.melsabex.introscope.agent.blamestackfeature.BlameStackFeatureStackEntry entry )
		{
			//Do nothing
		}
		  
		  
		
		public  virtual  void  onAfterPop( com.melsabex.introscope.agent.blamestackfeature.BlameStackFeatureStackEntry poppedEntry,  com.melsabex.introscope.agent.blamestackfeature.BlameStackFeatureStackEntry newTopEntry )
		{
			try
			{
               
				com.melsabex.introscope.agent.probe.net.IDefaultBackendFeature feature = com.melsabex.introscope.agent.probe.net.DefaultBackendFeatureFactory.getFeatureForCurrentThread();
		  
				// Frames that did not touch a backend are skipped, so only pops that follow
				// backend activity add an entry.
				if (!feature.backendWasTouchedInMostRecentBlameFrame()) {
					return;
				}
		  
				System.String host = feature.getHost();
				int port = feature.getPort();
		  
				addTrackedBackend(host, port);
		  
			}
			catch (System.Threading.ThreadAbortException tae)
			{
				// Thread aborts are rethrown ahead of the general catch so that they are not
				// handed to handleError as a feature error.
				throw tae;
			}
			catch (System.Exception e)
			{
				System.String msg = "Error in decorator backend feature.  Popped entry: " + poppedEntry + " new top entry: " + newTopEntry;
				// Any other failure is reported along with the text of both stack entries and then
				// dropped, so a recording error never leaves this callback.
				AgentShim.handleError(msg, e);
               
			}
		}
		  
		
		public  virtual  void  tearDown()
		{
			m_trackedBackends = null;
		}

		internal virtual void  recordBackend()
		{
			com.melsabex.introscope.agent.probe.net.IDefaultBackendFeature feature = com.melsabex.introscope.agent.probe.net.DefaultBackendFeatureFactory.getFeatureForCurrentThread();
	 
			if (!feature.backendWasTouchedInMostRecentBlameFrame())
			{
				return ;
			}
	 
			System.String host = feature.getHost();
			int port = feature.getPort();
	 
			addTrackedBackend(host, port);
		}

		private void  addTrackedBackend(System.String host, int port)
		{
			TrackedBackendInfo newBackend = new TrackedBackendInfo(host, port);
            
			// The set is created on first use, including after tearDown has cleared it. Whether a
			// repeated host and port adds a second entry depends on how TrackedBackendInfo
			// compares.
			if (m_trackedBackends == null)
			{
				m_trackedBackends = new com.melsabex.dotnetglue.java.util.TreeSetGlue();
			}
			m_trackedBackends.add(newBackend);
		}

		internal virtual com.melsabex.dotnetglue.java.util.TreeSetGlue getTrackedBackends()
		{
			return m_trackedBackends;
		}
		
		public  virtual  void  setFrontBoundary( System.String component )
		{
			//Does nothing interesting
		}
		  
		
		public  virtual  void  setEndBoundary( System.String component )
		{
			//Does nothing interesting.
		}
		  
		
		public  virtual  void  reset()
		{
		}
	}/* DecoratorBackendFeature */
}
