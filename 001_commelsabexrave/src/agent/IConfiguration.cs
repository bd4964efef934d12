namespace com.melsabex.rave.agent
{
	
	/// <summary>
	/// Lookup order for properties is described on getProperty(string). The typed overloads also
	/// take a default value supplied by the caller.
	/// </summary>
	public interface IConfiguration
	{
		
		/// <summary> Retrieve a property which completely specifies the configuration specified by the system properties, runtime
		/// properties, and default properites. Unlike the normal retrieval methods on Configuration, this method
		/// will search the hub for additional property information with the following property name:
		/// 
		/// IAgent.[agentName].[propertyName]
		/// IAgent.[agentName].[customProcessName].[processName].[propertyName]
		/// 
		/// where [agentName] is from the introscope.agent.agentName property, and [customProcessName] is the
		/// name of the EPAgent controlling the process via introscope.agent.customProcessName. (If
		/// introscope.agent.customProcessName is not set, no property is found).
		/// 
		/// If the system property, IAgent.[agentName].propertyName, is defined this specific property name will be used
		/// overriding the generalized version.
		/// 
		/// </summary>
		/// <param name="propertyName">the name of the property
		/// </param>
		/// <returns>the value of the property
		/// </returns>
		System.String getProperty(System.String propertyName);
		
		int getProperty(System.String propertyName, int defaultValue);
		
		bool getProperty(System.String propertyName, bool defaultValue);
	}
}
