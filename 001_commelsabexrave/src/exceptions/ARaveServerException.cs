using System;
using com.melsabex.rave.spec;
namespace com.melsabex.rave.exceptions {

    /// <summary>
    /// Super class for all custom exceptions used by the rave server
    /// </summary>
    [Serializable]
    public abstract class ARaveServerException : ARaveException {
        protected internal ARaveServerException() {
        }

        protected internal ARaveServerException(string message)
            : base(message) {
        }
    }
}
