using System;
namespace com.melsabex.rave.exceptions {
    /// <summary>
    /// Handling any internal server error exception
    /// </summary>
    [Serializable]
    public class ServerInternalError : ACommException {
        private const long serialVersionUID = 1L;

        public ServerInternalError() {
        }

        /// <summary>
        /// The cause text becomes the exception message.
        /// </summary>
        public ServerInternalError(string causeMessage)
            : base(causeMessage) {
        }
    }
}
