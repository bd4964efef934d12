using System;
namespace com.melsabex.rave.exceptions {

    /// <summary>
    /// Exceptions possibly thrown during rave server comunication
    /// </summary>
    [Serializable]
    public abstract class ACommException : ARaveServerException {
        private const long serialVersionUID = 1L;

        protected internal ACommException() {
        }
        
        protected internal ACommException(string message)
            : base(message) {
        }
    }
}
