using System;

using com.melsabex.apm.spec.server.beans.clamp;
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.introscope.agent.connection;
namespace com.melsabex.introscope.agent
{
	/// <summary> This class is responsible to generate the agent metric clamp specific events and publish them to server.
	/// These events will aide the user to take action when something is wrong with agents. This class is intended to handle
	/// all such type of agent events in future. When such an event occurs its builds the <code>AgentMonitorEventContext</code>
	/// object and use the <code>AgentMetricClampCommand</code> to schedule the command to communicate to server in bridge cient
	/// channel.
	/// 
	/// </summary>
	/// <seealso cref="com.melsabex.apm.spec.server.beans.clamp.AgentMonitorEventContext">
	/// 
	/// </seealso>
	/// <seealso cref="com.melsabex.introscope.agent.connection.AgentMetricClampCommand">
	/// 
	/// </seealso>
	/// <seealso cref="com.melsabex.introscope.agent.probebuilder.probe.ProbeClampProcessor">
	/// 
	/// </seealso>
	/// <seealso cref="com.melsabex.introscope.agent.probebuilder.probe.ProbeContextLocalStorageFactory">
	/// 
	/// </seealso>
	/// <since>  9.1.2
	/// </since>
	public class AgentEventPublisher
	{
		/// <summary> Returns the instance of <code>AgentEventPublisher</code> class.
		/// 
		/// </summary>
		/// <param name="agent">instance of <code>IAgent</code> interface.
		/// </param>
		/// <returns> instance of <code>AgentEventPublisher</code> class.
		/// </returns>
		public static AgentEventPublisher getInstance(IAgent agent)
		{
			// Replaces the agent on the one shared instance every call, so the last caller's agent
			// is used by every holder of the publisher.
			instance.fAgent = agent;
			// The event source name is static and taken when getInstance is called; it is not
			// refreshed when the agent's name changes later.
			fAgentMetricClampEventSource = agent.IAgent_getName();
			return instance;
		}
		
		private const System.String kAgentMetricClampEventType = "introscope.agent.metricClamp";
		private const System.String EVENT_METRIC_CLAMP_MSG = "CLAMP EVENT: Agent was not clamped before; New metric has been created and agent has hit the metric clamp.";
		private const System.String EVENT_METRIC_UNCLAMP_MSG = "UNCLAMP EVENT: Agent was clamped before; Metric ageing occured or metric clamp size is increased, now agent is not clamped anymore.";
		
		/// <summary>
		/// Placeholder source name, used until getInstance has been called once.
		/// </summary>
		private static System.String fAgentMetricClampEventSource = "<AgentName>";
		
		/*For Java: was volatile*/
		private volatile IAgent fAgent;
		/// <summary>
		/// Serializes additions to the server command queue from concurrent clamp events.
		/// </summary>
		internal System.Object lock_Renamed = new System.Object();


        /// <summary>Indicates a agent metric clamp event <br></br></summary>
        /// <seealso cref="com.melsabex.introscope.agent.AgentEventPublisher.publishClampEvent(int, int, bool)"/>
        public const sbyte EVENT_METRIC_CLAMPED = (sbyte)(1);
		
		/// <summary>Indicates a agent metric un-clamp event <br></br></summary>
		/// <seealso cref="com.melsabex.introscope.agent.AgentEventPublisher.publishClampEvent(int, int, bool)">
		/// 
		/// </seealso>
		public const sbyte EVENT_METRIC_UNCLAMPED = (sbyte) (2);
		
		/// <summary>
		/// Created when the class initializes; fAgent stays null until getInstance is called, and
		/// publishing before that hits the catch-all.
		/// </summary>
		private static AgentEventPublisher instance = new AgentEventPublisher();
		/// <summary> Prevents client code to instantiate this class. Use the static method <code>getInstance</code> to get the
		/// instance of this class.
		/// 
		/// </summary>
		private AgentEventPublisher()
		{
				
		}
		
		/// <summary> Publish the clamp event to ArchResourceModel in server.It asynchronously sends the event information to server using
		/// AgentBridge channel. This method will only builds the event context and schedule it to executed later in
		/// bridge client channel.
		/// 
		/// </summary>
		/// <param name="threshold">threshold value of the clamp size in agent
		/// </param>
		/// <param name="currValue">currently filled metrics in hashtable
		/// </param>
		/// <param name="isClamped">indicates whether agent is in clamped mode or unclamped mode
		/// </param>
		public virtual void  publishClampEvent(int threshold, int currValue, bool isClamped)
		{
			// Stays null only if build returns null, which leads to the warning branch below.
			AgentMonitorEventContext eventContext = null;
			try
			{
				AgentMonitorEventContext.Builder builder = new AgentMonitorEventContext.Builder(fAgentMetricClampEventSource, kAgentMetricClampEventType,new IntegerGlue(threshold), new IntegerGlue(currValue));
				// true builds the clamp message and false builds the unclamp message; the same
				// text is also logged at info level on the agent's feedback channel.
				if (isClamped)
				{
					eventContext = builder.context(EVENT_METRIC_CLAMP_MSG).build();
					fAgent.IAgent_getModuleFeedback().info(EVENT_METRIC_CLAMP_MSG);
				}
				else
				{
					eventContext = builder.context(EVENT_METRIC_UNCLAMP_MSG).build();
					fAgent.IAgent_getModuleFeedback().info(EVENT_METRIC_UNCLAMP_MSG);
				}
				if (eventContext != null)
				{
					IsengardServerConnectionManager serverConnection = fAgent.IAgent_getIsengardServerConnection();
					// The event is dropped silently when there is no connection or server or it is
					// not connected; it is not queued for later.
					if (serverConnection != null && serverConnection.getConnectedServer() != null && serverConnection.getConnectedServer().isConnected())
					{
						// Only queues the command; the send to the server happens later on the
						// bridge channel.
						IAgentBridgeCommand command = new AgentMetricClampCommand(eventContext);
						lock (lock_Renamed)
						{
							serverConnection.addToCommandQueue(command);
						}
					}
				}
				else
				{
					fAgent.IAgent_getModuleFeedback().warn("Could not build event context to generate the metric clamp/unclamp events.");
				}
			}
			catch (System.Exception e)
			{
				//In any case, the method should not throw any exception or error.
			}
		}
	}
}
