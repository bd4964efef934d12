namespace com.melsabex.introscope.agent.server.property
{
	using com.melsabex.util.properties;
	
	/// <summary>  This property is derived from its parent property (tcpipaddr), it contains the port
	/// number from tcpipaddr
	/// 
	/// 
	/// 
	/// </summary>
	internal class ServerPortProperty : IDerivedProperty
	{
		public ServerPortProperty(System.String key, IServerUrlCompositeProperty urlProperty)
		{
			// The port is read from the parent address property on each getValue call, as a
			// string, and is never parsed here.
			serverUrl = urlProperty;
			propKey = key;
		}

		public System.String getValue()
		{
			return serverUrl.getPort();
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
