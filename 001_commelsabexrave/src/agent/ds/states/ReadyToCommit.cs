/*
 * Step between a finished scan and the commit: entering it records the state, tells the watched
 * agent bean the scan of this instance ended, and returns Committing, which performs the commit.
 */
using com.melsabex.rave.agent.ds.exception;

namespace com.melsabex.rave.agent.ds.states
{
	[System.Serializable]
	public class ReadyToCommit : AAgentDataSourceState
	{
		private const long serialVersionUID = 1L;
		
		private static ReadyToCommit singletonState = new ReadyToCommit();
		
		public ReadyToCommit()
		{
		}
		
		public static AAgentDataSourceState getDataSourceState()
		{
			return singletonState;
		}
		
		public override IAgentDataSourceState transitionToState(DataSourceListener dsCtx)
		{
			base.transitionToState(dsCtx);
			
			dsCtx.getWatchedAgentBean().endOfScan(dsCtx.getDSInstance());
			return Committing.getDataSourceState();
		}
		
		private object readResolve()
		{
			return singletonState;
		}
		
	}
}
