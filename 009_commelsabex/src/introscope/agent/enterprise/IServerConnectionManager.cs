using com.melsabex.introscope.agent.connection;
using com.melsabex.introscope.spec.metric;
using com.melsabex.introscope.spec.server.transactiontrace;
using com.melsabex.util;
using com.melsabex.introscope.agent.recording;

namespace com.melsabex.introscope.agent.enterprise
{
    /// <summary>
    /// Controls the agent's link to the collecting server and also takes on metric shutoff and
    /// timeslice reporting.
    /// </summary>
    public interface IServerConnectionManager : IMetricShutoffService, IAgentMetricReporter
    {
		/// <summary> Add a connection observer for the server connection manager.
		/// All registered observers will be notified of connectivity events.
		/// </summary>
		void addConnectionObserver(IServerConnectionObserver observer);

		/// <summary> Connect or enable the connection manager. This method verifies that the boot strap server has
		/// been correctly set. Connecting is an indicator that the process can should start
		/// running {@link java.lang.Thread#start } .
		/// <p/>
		/// The connection manager will generate events when it connects.
		/// </summary>
		void connect();

		/// <summary> Return the name of  the agent (name supplied in setup and assigned in handshake) </summary>
		/// <returns>  the name of  the agent (name supplied in setup and assigned in handshake)
		/// </returns>
		string getActualAgentName();

        /// <summary> Send transactions to the server.</summary>
        /// <param name="transactions">transactions to be reported</param>
        void reportTransactions(TransactionComponentData[] transactions);

        /// <summary> report a timeslice</summary>
        /// <param name="timesliceType">one of each timeslice types defined in {@link com.melsabex.introscope.spec.server.beans.ServerBeanConstants}
        /// </param>
        void reportTimeslice(AgentMetric[] newMetrics, AgentMetricData[] timeslicedBindings, AgentMetric[] deadMetrics, int timesliceType);


        /// <summary> Report to the server that the client name has been changed</summary>
        /// <param name="newName">new client name
        /// </param>
        void reportClientNameChange(string newName);

		/// <summary> Register a name change listener. The listener is invoked after a successful
		/// registration (with the server) happens.
		/// </summary>
		/// <param name="listener">the listener to handle the client name change
		/// </param>
		void addNegotiatedNameChangeListener(INameChangeListener listener);

		/// <summary> Deregister a previously registered a name change listener.
		/// The client will no longer invoke this listener after a successful ename change.
		/// </summary>
		/// <param name="listener">previously registered listener
		/// </param>
		void removeNegotiatedNameChangeListener(INameChangeListener listener);


		/// <summary> Disconnect from the server. This method stops the ServerConnectionManager's
		/// running thread.
		/// <p/>
		/// The connection manager will generate events when it disconnects.
		/// </summary>
		void disconnect();

	}
}
