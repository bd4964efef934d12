/*
 * Committing state: entering it records itself, has the watched agent bean commit this data source
 * instance, commits the listener, and returns ReadyForData as the next state. One shared instance
 * is handed out by getDataSourceState and readResolve.
 */
using System;
using com.melsabex.isengard.messageprimitives;

namespace com.melsabex.rave.agent.ds.states
{
	[System.Serializable]
	public class Committing : AAgentDataSourceState
	{
		private const long serialVersionUID = 1L;
		
		private static Committing singletonState = new Committing();
		
		public Committing()
		{
		}
		
		public static AAgentDataSourceState getDataSourceState()
		{
			return singletonState;
		}
		
		public override IAgentDataSourceState transitionToState(DataSourceListener dsCtx)
		{
			base.transitionToState(dsCtx);
			return commit(dsCtx);
		}
		
		private IAgentDataSourceState commit(DataSourceListener dsCtx)
		{
			dsCtx.getWatchedAgentBean().commit(dsCtx.getDSInstance());
			dsCtx.commit();
			return ReadyForData.getDataSourceState();
		}
		
		public override IAgentDataSourceState crash(DataSourceListener dsCtx, System.Exception ex)
		{
			// On a lost connection the death is reported and the commit still goes ahead into
			// ReadyForData; every other case uses the base crash handling.
			if (ex is ConnectionException)
			{
				dsCtx.notifyConnectionDeath();
				return commit(dsCtx);
			}
			
			return base.crash(dsCtx, ex);
		}
		
		private object readResolve()
		{
			return singletonState;
		}
		
	}
}
