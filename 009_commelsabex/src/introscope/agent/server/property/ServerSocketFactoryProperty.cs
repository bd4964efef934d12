namespace com.melsabex.introscope.agent.server.property
{
	using com.melsabex.util.properties;
	
	/// <summary>  This property is derived from its parent property (tcpipaddr). It contains the socket factory name
	/// from the tcpipaddr
	/// 
	/// </summary>
	internal class ServerSocketFactoryProperty : IDerivedProperty
	{
		public ServerSocketFactoryProperty(System.String key, IServerUrlCompositeProperty urlProperty)
		{
			// The socket factory name is read from the parent address property each time getValue
			// is called; nothing is cached.
			serverUrl = urlProperty;
			propKey = key;
		}

		public System.String getValue()
		{
			return serverUrl.getSocketFactory();
		}
		public System.String getParentPropertyName()
		{
			return serverUrl.getPropertyName();
		}
		public System.String getPropertyName()
		{
			return propKey;
		}
		private IServerUrlCompositeProperty serverUrl;
		private System.String propKey;
	}
}
