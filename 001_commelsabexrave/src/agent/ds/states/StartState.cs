/*
 * Initial state for a data source: entering it records the state, creates a new cache, registers
 * the instance with the agent bean through newDS and returns ReadyForData. A cache IOException is
 * logged and raised as a StopCollectionException, so no newDS call is made.
 */
using System;
using System.IO;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.rave.agent.ds.exception;

namespace com.melsabex.rave.agent.ds.states
{
	[System.Serializable]
	public class StartState : AAgentDataSourceState
	{
		private const long serialVersionUID = 1L;
		
		private static readonly StartState singletonState = new StartState();
		
		public StartState()
		{
		}
		
		public static AAgentDataSourceState getDataSourceState()
		{
			return singletonState;
		}
		
		public override IAgentDataSourceState transitionToState(DataSourceListener dsCtx)
		{
			base.transitionToState(dsCtx);
			try
			{
				dsCtx.newCache();
			}
			catch (System.IO.IOException ex)
			{
				dsCtx.getFeedback().error("Failed to rewrite cache!", ex);
				throw new StopCollectionException("Failed to rewrite cache! " + ex.Message);
			}
			dsCtx.getWatchedAgentBean().newDS(dsCtx.getDSInstance());
			return ReadyForData.getDataSourceState();
		}
		
		public override IAgentDataSourceState crash(DataSourceListener dsCtx, System.Exception ex)
		{
			// A requested crash (null) or a lost connection re-runs the whole entry sequence
			// instead of the base handling; other exceptions go to the base class.
			if (ex == null || ex is ConnectionException)
			{
				return transitionToState(dsCtx);
			}
			
			return base.crash(dsCtx, ex);
		}
		
		private object readResolve()
		{
			return singletonState;
		}
		
	}
}
