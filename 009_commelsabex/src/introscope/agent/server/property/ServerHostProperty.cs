namespace com.melsabex.introscope.agent.server.property
{
	
	using com.melsabex.util.properties;
	
	/// <summary>  This property is derived from its parent property (tcpipaddr), it contains the hostname
	/// from tcpipaddr
	/// 
	/// 
	/// </summary>
	internal class ServerHostProperty : IDerivedProperty
	{
		public ServerHostProperty(System.String key, IServerUrlCompositeProperty urlProperty)
		{
			// The host comes from the parent address property each time getValue is called;
			// nothing is cached.
			serverUrl = urlProperty;
			propKey = key;
		}

		public System.String getValue()
		{
			return serverUrl.getHost();
		}
		public System.String getParentPropertyName()
		{
			return serverUrl.getPropertyName();
		}
		public System.String getPropertyName()
		{
			return (propKey);
		}
		private IServerUrlCompositeProperty serverUrl;
		private System.String propKey;
	}
}
