namespace com.melsabex.rave.agent
{
	
	using ConnectedServer = com.melsabex.introscope.agent.connection.ConnectedServer;
	
	/// <summary>
	/// Interface which the RaveAgent must implement
	/// </summary>
	internal interface IConnectionUpListener
	{
		
		/// <summary>
		/// Called with the server connection once it is up.
		/// </summary>
		void  connectionUp(ConnectedServer srvConn);
	}
}
