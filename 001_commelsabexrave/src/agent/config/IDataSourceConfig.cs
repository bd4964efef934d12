namespace com.melsabex.rave.agent.config
{
	
	using IAgent = com.melsabex.introscope.agent.IAgent;
	using IPolledDataSource = com.melsabex.rave.agent.ds.IPolledDataSource;
	using Schedule = com.melsabex.rave.agent.task.Schedule;
	using IModuleFeedbackChannel = com.melsabex.util.feedback.IModuleFeedbackChannel;
	using IStringLocalizer = com.melsabex.util.text.IStringLocalizer;
	using Element = System.Xml.XmlElement;
	
	/// <summary> This class encapsulates the configuration information for a rave data source. All Data Source Configuration
	/// objects are registered with the config with a particular XML tag name and a DataSourceSubstituteManager. When the
	/// DataSourceSubstituteManager registers the DataSourceConfig, it will call the getDataSourceType method to determine
	/// the type returned by the parseConfig method.
	/// </summary>
	public interface IDataSourceConfig
	{
		
		/// <returns> the type of the data sources created by this config
		/// </returns>
		string getDataSourceType();
		
		/// <param name="dataSourceRoot">The dom XML element being parsed, which must be created by a data source manager.
		/// </param>
		/// <param name="agent">  the agent to use when constructing the data source
		/// </param>
		/// <param name="feedback">  the feedback channel on which to send error information
		/// </param>
		/// <param name="localizer">  string resource to use in constructing the data source
		/// </param>
		/// <returns> the new data source
		/// </returns>
		IPolledDataSource parseConfig(Element dataSourceRoot, IAgent agent, IModuleFeedbackChannel feedback, IStringLocalizer localizer);
		
		/// <returns> the Schedule for the data source
		/// </returns>
		Schedule getMainTaskSchedule();
		
		/// <returns> true if the data source supports event deletion
		/// </returns>
		bool supportsEventDeletion();
		
		/// <returns> true if the data source supports event batching
		/// </returns>
		bool supportsEventBatching();
	}
}
