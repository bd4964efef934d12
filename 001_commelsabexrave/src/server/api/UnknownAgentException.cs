using System;
namespace com.melsabex.rave.server.api {
    /// <summary>
    /// Thrown if the agent name is null on any server side processing
    /// </summary>
    [Serializable]
    public class UnknownAgentException : System.Exception {
        private const long serialVersionUID = 1L;

        /// <summary>
        /// The agent name becomes the message.
        /// </summary>
        public UnknownAgentException(string agentName)
            : base(agentName) {
        }
    }
}
