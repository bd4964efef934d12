namespace com.melsabex.rave.agent.ds.states
{
	using ExternalizableGlue = com.melsabex.dotnetglue.java.io.ExternalizableGlue;
	using SerializableGlue = com.melsabex.dotnetglue.java.io.SerializableGlue;
	
	/// <summary>
	/// This inteface defines the semantics for handling state for a RAVE data source.
	/// </summary>
	public interface IAgentDataSourceState:ExternalizableGlue, SerializableGlue
	{
		/// <summary>
		/// Each method returns the next state. Driven by StateEngine, a non-null result becomes
		/// current and its transitionToState runs next, while null stops. crash receives the
		/// listener followed by the exception.
		/// </summary>
		IAgentDataSourceState crash(DataSourceListener dsCtx, System.Exception ex);
		
		IAgentDataSourceState transitionToState(DataSourceListener dsCtx);
		
		IAgentDataSourceState contentChangeEvent(DataSourceListener dsCtx, IAgentContentChangeEvent agentContentChangeEvent);
		
		IAgentDataSourceState endOfScan(DataSourceListener dsCtx);
	}
}
