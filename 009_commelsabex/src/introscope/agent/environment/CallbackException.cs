/*
 * Base type for callback errors, holding an internal message and a localizable user message, with
 * an optional cause, all passed to ALocalizableException.
 */
using System;
using com.melsabex.util.text;


namespace com.melsabex.introscope.agent.environment
{
    /// <summary>Exception thrown by a callback.</summary>
    public class CallbackException : ALocalizableException
    {
        private const long serialVersionUID = 7814171260744433254L;

        /// <summary>
        /// Protected internal, so instances come from derived types or same-assembly code, each
        /// supplying its own texts.
        /// </summary>
        protected internal CallbackException(String internalMessage, ILocalizableMessage userMessage)
            : base(internalMessage, userMessage)
        {
        }

        protected internal CallbackException(String internalMessage, Exception cause, ILocalizableMessage userMessage)
            : base(internalMessage, cause, userMessage)
        {
        }
    }
}
