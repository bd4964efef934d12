using System;
namespace com.melsabex.rave.exceptions {
    /// <summary>
    /// Throws an exception when a message is invalid in any particular state
    /// </summary>
    [Serializable]
    public class InvalidMessageInStateException : ACommException {
        private const long serialVersionUID = 1L;

        public InvalidMessageInStateException() {
        }

        /// <summary>
        /// The message names both the unhandled message and the state that rejected it.
        /// </summary>
        public InvalidMessageInStateException(string stateMessage, string stateName)
            : base("Message " + stateMessage + " not handled by state " + stateName) {
        }
    }
}
