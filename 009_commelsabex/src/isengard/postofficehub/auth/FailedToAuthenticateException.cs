using System.IO;

namespace com.melsabex.isengard.postofficehub.auth
{
    /// <summary>This exception is thrown when the Agent failed to authenticate
    /// itself using the correct group credentials to the MOM through the
    /// Isengard connection protocol.
    /// </summary>
    public class FailedToAuthenticateException : IOException
    {
        /// <summary>
        /// Kept as a field only; .NET serialization does not read it.
        /// </summary>
        private const long serialVersionUID = -4497853442643229328L;

        public FailedToAuthenticateException(string message) : base(message)
        {
        }
    }
}
