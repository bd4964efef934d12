namespace com.melsabex.rave.server.api
{
	
	using IDataSourceInstance = com.melsabex.rave.spec.IDataSourceInstance;
	using IContentChangeEvent = com.melsabex.rave.spec.IContentChangeEvent;
	using IMessageService = com.melsabex.isengard.messageprimitives.service.IMessageService;
	
	/// <summary>Administrative functions for an Agent class.
	/// 
	/// </summary>
	public interface IWatchedAgent:IMessageService
	{
		
		/// <summary> Crash data source.<p>
		/// A signal from the agent that a datasource instance
		/// is in a bad state and content is suspect. Crashed data sources should restart the scan.</p>
		/// </summary>
		/// <param name="dsInstance">the DataSourceInstance being reported as crashed
		/// </param>
		void  crash(IDataSourceInstance dsInstance);
		
		/// <summary>New data source<p>
		/// This method, along with startScan, is part of the startup sequence for scanning
		/// data. Once a new data source instance has been created and sent to the EM Agent,
		/// for example, at agent connect time, data can be sent to the EM.
		/// </p>
		/// </summary>
		/// <param name="dsInstance">the DataSourceInstance being created
		/// </param>
		void  newDS(IDataSourceInstance dsInstance);
		
		/// <summary> Start scanning information from the DS-I</summary>
		/// <param name="dsInstance">the DataSourceInstance to start scanning
		/// </param>
		void  startScan(IDataSourceInstance dsInstance);
		
		/// <summary> Scan delta
		/// The primary path for sending data. All other methods frame the 
		/// contentChangeEvent method.
		/// </summary>
		/// <remarks> the contentChangeEvent methods, and the event which goes with first are
		/// transactional. That is, they are always preceded by a start scan and followed by an end
		/// scan or transaction rollback.  The second comtentChangeEvent is for queuing events to be delivered
		/// in a later transaction.
		/// A general description of the protocol for sending agent events to the server is:
		/// 1. Send the agent data source ID
		/// 2. Send start scan
		/// 3. Send each content, which may be grouped into batches of content
		/// 4. Send an end of scan which includes the cookie received during the start scan
		/// 5. Sent a commit message which includes the cookie received during during start scan.
		/// 
		/// Since the whole of the about protocol is transactional, an error at some state during step 3 and forward
		/// will cause the following sequence to be sent:
		/// 1. Rollback scan message with cookie information, and special flag concerning whether to retransmit the scan. 
		/// Dispose of content change events.
		/// 2. No commit message is sent since he scan has been rolled back.
		/// 
		/// 
		/// Since events are not signicant, an error at some stage during the sending of asynchronous events will be ignored.
		/// 
		/// </remarks>
		/// <param name="contentChangeEvent">the content change event to send to the Server
		/// </param>
		void  contentChangeEvent(IContentChangeEvent contentChangeEvent);
		
		/// <param name="contentChangeEvents">the content change events to send to the Server
		/// 
		/// </param>
		void  contentChangeEvent(IContentChangeEvent[] contentChangeEvents);
		
		/// <summary> End of scan info</summary>
		/// <param name="dsInstance">
		/// </param>
		void  endOfScan(IDataSourceInstance dsInstance);
		
		/// <summary> Commit scan data</summary>
		/// <param name="dsInstance">
		/// </param>
		void  commit(IDataSourceInstance dsInstance);
	}
}
