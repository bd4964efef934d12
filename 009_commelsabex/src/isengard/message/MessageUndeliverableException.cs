using com.melsabex.isengard.messageprimitives;
using System;

namespace com.melsabex.isengard.message
{
    /// <summary>This exception is thrown if a message is not able to be
    /// delivered for any reason.  It is buggy, there is not guarentee that a
    /// destination is really unreachable.  That is why he Message is currently not
    /// Throwable.
    /// </summary>
    public class MessageUndeliverableException : ConnectionException
    {
        /// <summary>
        /// Being a ConnectionException, it is ignored wherever the query notifiers catch connection
        /// failures.
        /// </summary>
        private const long serialVersionUID = 4007470063223893130L;

        public MessageUndeliverableException()
            : base()
        {
        }
        public MessageUndeliverableException(String message)
            : base(message)
        {
        }
        public MessageUndeliverableException(String message, Exception t) : base(message, t)
        {
        }
    }
}
