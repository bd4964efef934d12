namespace com.melsabex.rave.agent.config
{
	
	using Element = System.Xml.XmlElement;
	
	/// <summary>
	/// </summary>
	public interface IUpdatingDataSourceConfig:IDataSourceConfig
	{
		
		/// <summary>Return an XML element in manual configuration file to be used for updating.</summary>
		/// <returns>an XML element or null
		/// </returns>
		Element getUpdatedXMLElement();
		
		/// <summary>
		/// If true, config file updater will change the XML to make a backup of it.
		/// </summary>
		/// <returns>true if the element backup is desired
		/// </returns>
		bool shouldExistingElementBeBackedUp();
	}
}
