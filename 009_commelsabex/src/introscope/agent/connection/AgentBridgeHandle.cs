/*
 * Holds an agent bridge service and a server connection manager as two properties, each of which
 * takes the instance's own lock on every get and set.
 */
using com.melsabex.util.heartbeat;
using com.melsabex.introscope.spec.server.beans.agent;
using com.melsabex.util.task;

namespace com.melsabex.introscope.agent.connection
{
    /// <summary>
    /// Neither property is checked for null. The lock makes each single read or write atomic, but
    /// reading Bridge and then Manager can return values from two different updates.
    /// </summary>
    class AgentBridgeHandle
    {
        #region Getter/Setter
        /// <summary>
        /// Gets or sets the bridge.
        /// </summary>
        /// <value>The bridge.</value>
        public IAgentBridgeService Bridge
        {
            get
            {
                // The lock on this is shared by both properties, so a Bridge access and a Manager
                // access never overlap.
                lock (this)
                {
                    return fBridge;
                }
            }
            set
            {
                lock (this)
                {
                    fBridge = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the manager.
        /// </summary>
        /// <value>The manager.</value>
        public IsengardServerConnectionManager Manager
        {
            get
            {
                lock (this)
                {
                    return fManager;
                }
            }
            set
            {
                lock (this)
                {
                    fManager = value;
                }
            }
        }
        #endregion
        private IAgentBridgeService fBridge;
        private IsengardServerConnectionManager fManager;
    }
}
