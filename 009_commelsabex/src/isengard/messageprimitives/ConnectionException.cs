using System;

namespace com.melsabex.isengard.messageprimitives
{
    /// <summary> The exception this message primitive library uses for methods designed
    /// to throw exceptions on faults during communication.
    /// </summary>
    public class ConnectionException : IsengardException
    {
        /// <summary>
        /// Kept as a field only; .NET serialization does not read it.
        /// </summary>
        private const long serialVersionUID = 6058949117119348135L;

        public ConnectionException() : base()
        {
        }
        public ConnectionException(String message) : base(message)
        {
        }
        public ConnectionException(Exception t) : base(t)
        {
        }
        public ConnectionException(String message, Exception t) : base(message, t)
        {
        }

    } // End of class ConnectionException
}
