using System;
using com.melsabex.isengard.messageprimitives;
using com.melsabex.rave.agent.ds.exception;
using com.melsabex.rave.exceptions;
using com.melsabex.util.feedback;

namespace com.melsabex.rave.agent.ds.states
{
	/// <summary>
	/// Base of the data source state machine. Each event handler returns the next state to enter,
	/// or null to stay in the current one. Events that a state does not override are rejected with
	/// an exception.
	/// </summary>
	[System.Serializable]
	public abstract class AAgentDataSourceState : IAgentDataSourceState, com.melsabex.dotnetglue.java.io.ExternalizableGlue, com.melsabex.dotnetglue.java.io.SerializableGlue
	{
		protected AAgentDataSourceState()
		{
		}
		
		public virtual IAgentDataSourceState contentChangeEvent(DataSourceListener dsCtx, IAgentContentChangeEvent agentContentChangeEvent)
		{
			throw new InvalidMsgToDSStateException("The event contentChangeEvent() is not supported on the current state [" + this.GetType() + "]. Data Source: " + dsCtx.getDSInstance());
		}
		
		public virtual IAgentDataSourceState endOfScan(DataSourceListener dsCtx)
		{
			throw new InvalidMsgToDSStateException("The event endOfScan() is not supported on the current state [" + this.GetType() + "]. Data Source: " + dsCtx.getDSInstance());
		}
		
		/// <summary>
		/// A null exception means the agent itself asked for the crash. Recovery goes back to
		/// ReadyForData.
		/// </summary>
		public virtual IAgentDataSourceState crash(DataSourceListener dsCtx, System.Exception ex)
		{
			if (ex == null)
			{
				// The agent is saying: please crash
				dsCtx.getWatchedAgentBean().crash(dsCtx.getDSInstance());
				return ReadyForData.getDataSourceState();
			}
			
			// These checks do not return. A connection or unknown-source error triggers the
			// restart call and then reaches the "Invalid exception" throw below, unless the
			// restart call itself throws.
			if (ex is ConnectionException)
			{
				// The network layer dropped us: we need to stop the scan, clear the state on the server, and start over
				dsCtx.notifyConnectionDeath();
				dsCtx.getFeedback().info("Restarting collection for data source " + dsCtx.getDSInstance() + " due to: " + ex.Message);
				dsCtx.getFeedback().verbose(ex);
				dsCtx.forceScanRestart();
			}
			// Unlike the connection case above, this path asks for a clean start, so the
			// server-side names are rebuilt from scratch.
			if (ex is UnknownDataSourceException || ex is InvalidMessageInStateException)
			{
				// Server's name table was cleared, so we have to perform a complete rescan
				dsCtx.getFeedback().info("Restarting collection for data source " + dsCtx.getDSInstance() + " due to: " + ex.Message);
				dsCtx.getFeedback().verbose(ex);
				dsCtx.forceCleanStart();
			}
			if (ex is ServerInternalError)
			{
				// Worst case: internal server error: raise a stop collection so other data sources can continue!
				dsCtx.getFeedback().error("Server internal error for collection " + dsCtx.getDSInstance(), ex);
				// Stopping only this collection lets the other data sources continue.
				throw new StopCollectionException("Server internal error: " + ex.Message);
			}
			
			// Invalid exception
			dsCtx.getFeedback().error("Invalid exception!", ex);
			throw new InvalidMsgToDSStateException("This exception is not supported by the crash() method. Data Source: " + dsCtx.getDSInstance());
		}
		
		/// <summary>
		/// This only records the state on the listener. Subclasses call it first and then do their
		/// entry work, so the context already reports the new state while that work runs.
		/// </summary>
		public virtual IAgentDataSourceState transitionToState(DataSourceListener dsCtx)
		{
			dsCtx.setState(this);
			return null;
		}
		
		public override System.String ToString()
		{
			return this.GetType().FullName;
		}
		
		public virtual void writeExternal(com.melsabex.dotnetglue.java.io.ObjectOutputGlue out_Renamed)
		{}
		public virtual void readExternal(com.melsabex.dotnetglue.java.io.ObjectInputGlue in_Renamed)
		{}
	}
}
