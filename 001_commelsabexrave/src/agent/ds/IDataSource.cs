namespace com.melsabex.rave.agent.ds
{
	/// <summary>A data source that feeds content to its IDataSourceListener.</summary>
	public interface IDataSource
	{
		/// <summary>Binds the data source to the listener that receives its content.</summary>
		void  init(IDataSourceListener listener);
		
		/// <summary>Asks the listener to restart the current scan.</summary>
		void  restartScan();
		
		/// <summary>Asks the listener to restart the collection.</summary>
		void  restartCollection();
	}
}
