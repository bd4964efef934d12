/*
 * Main collection state. Entering it records the state and asks the watched agent bean to start a
 * scan; the null return keeps the listener here. Each content change updates the listener's full
 * cache and is buffered, and any batch the buffer hands back goes to the agent bean. At end of
 * scan the remaining buffer is flushed, and ReadyToCommit follows only when the listener says a
 * commit is needed.
 */
using com.melsabex.rave.agent.cache;

namespace com.melsabex.rave.agent.ds.states
{
	[System.Serializable]
	public class ReadyForData : AAgentDataSourceState
	{
		private const long serialVersionUID = 1L;
		
		private static ReadyForData singletonState = new ReadyForData();
		
		public ReadyForData()
		{
		}
		
		public static AAgentDataSourceState getDataSourceState()
		{
			return singletonState;
		}
		
		public override IAgentDataSourceState transitionToState(DataSourceListener dsCtx)
		{
			base.transitionToState(dsCtx);
			return startScan(dsCtx);
		}
		
		private IAgentDataSourceState startScan(DataSourceListener dsCtx)
		{
			dsCtx.getWatchedAgentBean().startScan(dsCtx.getDSInstance());
			return null;
		}
		
		public override IAgentDataSourceState contentChangeEvent(DataSourceListener dsCtx, IAgentContentChangeEvent agentContentChangeEvent)
		{
			IRaveContentFullCache fullCache = dsCtx.getFullCache();
			// A deletion removes the key from the full cache, any other event stores the new
			// value; the cache is updated before the event is buffered.
			if (agentContentChangeEvent.getContentChangeEvent().isDeletionEvent())
			{
				fullCache.remove(agentContentChangeEvent.getKey());
			}
			else
			{
				fullCache.set_Renamed(agentContentChangeEvent.getKey(), agentContentChangeEvent.getValue());
			}
			
			// A null result means no batch is ready yet, so nothing is sent for this event.
			com.melsabex.rave.spec.IContentChangeEvent[] contentChangeEvents = dsCtx.bufferEvent(agentContentChangeEvent.getContentChangeEvent());
			if (contentChangeEvents != null)
			{
				sendChangeEvents(dsCtx, contentChangeEvents);
			}
			
			return null;
		}
		
		private void sendChangeEvents(DataSourceListener dsCtx, com.melsabex.rave.spec.IContentChangeEvent[] contentChangeEvents)
		{
			if (dsCtx.getFeedback().isDebugEnabled())
			{
				dsCtx.getFeedback().debug("Sending ChangeDetector changes for data source " + dsCtx.getDSInstance());
			}
			dsCtx.getWatchedAgentBean().contentChangeEvent(contentChangeEvents);
			dsCtx.getFeedback().debug("Sent change(s)!");
		}
		
		public override IAgentDataSourceState endOfScan(DataSourceListener dsCtx)
		{
			com.melsabex.rave.spec.IContentChangeEvent[] contentChangeEvents = dsCtx.getEventsBuffer();
			if (contentChangeEvents != null)
			{
				sendChangeEvents(dsCtx, contentChangeEvents);
			}
			
			if (dsCtx.needToCommit())
			{
				// The cache is written before the move to ReadyToCommit, whose entry reports end
				// of scan to the agent bean.
				dsCtx.writeCache();
				return ReadyToCommit.getDataSourceState();
			}
			else
			{
				// No need to commit: data source is ready to accept new messages
				return null;
			}
		}
		
		private object readResolve()
		{
			return singletonState;
		}
		
	}
}
