using System;
using System.Xml;

using com.melsabex.introscope.agent;
using com.melsabex.rave.agent.ds;
using com.melsabex.rave.agent.task;
using com.melsabex.util.feedback;
using com.melsabex.util.text;

namespace com.melsabex.rave.agent.config
{
	/// <summary> 
	/// Base class for all data source configurations. 
	/// </summary>
	public abstract class ADataSourceConfig: IDataSourceConfig
	{
		/// <summary> 
		/// Return the datsource type.
		/// </summary>
		/// <returns>the datasource type
		/// </returns>
		public abstract System.String getDataSourceType();
		
		/// <summary> 
		/// Return the schedule for running collections tasks.
		/// </summary>
		/// <returns>the schedule
		/// </returns>
		public abstract Schedule getMainTaskSchedule();
		
		/// <summary> 
		/// Parse the config element passed as argument.
		/// </summary>
		/// <param name="element">config element to parse
		/// </param>
		/// <param name="agent">current Introscope agent
		/// </param>
		/// <param name="feedback">feedback mechanism 
		/// </param>
		/// <param name="localizer">used for localization
		/// </param>
		/// <returns> the IPolledDataSource resutling from parsing the config
		/// </returns>
		/// <exception cref="ConfigException">Could not parse config element
		/// </exception>
		///  
		public abstract IPolledDataSource parseConfig(XmlElement element, IAgent agent, IModuleFeedbackChannel feedback, IStringLocalizer localizer);
		
		/// <summary> 
		/// </summary>
		/// <returns> true if event deletion is ands upported in the agent
		/// </returns>
		public virtual bool supportsEventDeletion()
		{
			// Returning true lets initConfig ask the listener container for deletion support; a
			// subclass overrides this when its events can never be deleted.
			return true;
		}
		
		/// <summary> 
		/// Tells if event batching support is on/off
		/// </summary>
		/// <returns> false if event batching is not supported by this data source
		/// </returns>       
		public virtual bool supportsEventBatching()
		{
			// initConfig reads this before it creates the listener, and a false result forces the
			// batch size to 1 whatever the config or the batch-size attribute says.
			return true;
		}
	}
}
