namespace com.melsabex.rave.agent{using System;using System.Collections;using com.melsabex.rave.agent.ds;using MapGlue=com.melsabex.dotnetglue.java.util.MapGlue;using com.melsabex.introscope.agent;using com.melsabex.util.feedback;using com.melsabex.util.heartbeat;using HashMapGlue=com.melsabex.dotnetglue.java.util.HashMapGlue;
	
	internal class ListenerContainer:IListenerContainer
	{
		/// <summary>Find a data source listener that has a matching data source name. If none are found, create one based
		/// on the input parameters
		/// </summary>
		/// <param name="dataSourceName">unique name for each data source
		/// </param>
		/// <param name="dataSourceDisplayName">Prefix used in metric path
		/// </param>
		/// <param name="dataSourceType">Type of data source; used in metric path
		/// </param>
		/// <param name="deletionSupport">
		/// </param>
		/// <param name="batchSize">
		/// </param>
		/// <returns> the found or newly created listener
		/// </returns>
		public virtual IDataSourceListener getListener(System.String dataSourceName, System.String dataSourceDisplayName, System.String dataSourceType, bool deletionSupport, int batchSize)
		{
			lock (this)
			{
				// Key joins name and type, so one name under two types gives two listeners, e.g.
				// "db1" and "jdbc" give "db1_:_jdbc".
				System.String key = dataSourceName + "_:_" + dataSourceType;
				com.melsabex.rave.agent.ds.DataSourceListener listener = (com.melsabex.rave.agent.ds.DataSourceListener) listeners.getValue(key);
				// Only the first call creates the listener; later calls with the same name and
				// type get it back and their display name, deletion flag and batch size are
				// ignored.
				if (listener == null)
				{
					listener = createListener(dataSourceName, dataSourceDisplayName, dataSourceType, deletionSupport, batchSize);
					listeners.put(key, listener);
				}
				return listener;
			}
		}
		
		/// <summary> Create new data source listener</summary>
		/// <param name="dataSourceName">uniquely identifies the data source.
		/// </param>
		/// <param name="dataSourceType">the data source type. (e.g. database, HTTP URL, proprietary XML, etc)
		/// </param>
		/// <param name="dataSourceDisplayName">Prefix used in metric paths
		/// </param>
		/// <param name="batchSize">
		/// </param>
		/// <param name="deletionSupport">
		/// </param>
		/// <returns>new data source listener
		/// </returns>
		protected internal virtual com.melsabex.rave.agent.ds.DataSourceListener createListener(System.String dataSourceName, System.String dataSourceDisplayName, System.String dataSourceType, bool deletionSupport, int batchSize)
		{
			com.melsabex.rave.agent.ds.DataSourceListener listener = new com.melsabex.rave.agent.ds.DataSourceListener(raveAgent, feedback, dataSourceName, dataSourceDisplayName, dataSourceType, deletionSupport, batchSize, coreAgent, heartbeat);
			return listener;
		}
		
		
		/// <summary>Maps names to managed object listeners
		/// </summary>
		protected internal MapGlue listeners;
		
		protected internal RaveAgent raveAgent;
		
		protected internal IAgent coreAgent;
		
		protected internal IModuleFeedbackChannel feedback;
		
		protected internal IntervalHeartbeat heartbeat;
		
		internal ListenerContainer(RaveAgent raveAgent, IAgent coreAgent, IModuleFeedbackChannel feedback, IntervalHeartbeat heartbeat):base()
		{
			this.raveAgent = raveAgent;
			this.feedback = feedback;
			this.coreAgent = coreAgent;
			this.heartbeat = heartbeat;
			// Guarded by the container lock in getListener; not thread-safe on its own.
			this.listeners = new HashMapGlue();
		}
	}
}
