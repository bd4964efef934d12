namespace com.melsabex.rave.server.api
{
	using IDataSourceInstance = com.melsabex.rave.spec.IDataSourceInstance;
	using IMessageService = com.melsabex.isengard.messageprimitives.service.IMessageService;
	
	/// <summary> Administration interface for a watched agent. This allows for delete datasource endpoints.</summary>
	public interface IWatchedAgentAdmin:IMessageService
	{
		/// <summary> Delete an DataSourceInstance</summary>
		/// <param name="dsInstance">the data source instance to delete
		/// </param>
		void  deleteDS(IDataSourceInstance dsInstance);
		
		/// <summary>
		/// Removes every data source instance of the agent, not just one.
		/// </summary>
		void  deleteAllDS();
	}
}
