using System;
using com.melsabex.util.text;


namespace com.melsabex.introscope.agent.environment
{
    /// <summary>Thrown when callback connects to the hub or device but
    ///         appserver agent or unique name modules don't respond
    /// </summary>
    public class CallbackFailedTemporarilyException : CallbackException
    {
        private const String kInternalMessage = "Callback Failed Temporarily Exception";

        private const long serialVersionUID = -2331484342149362094L;

        /// <summary>
        /// The fixed key is a prefix, and the caller's message follows it inside one compound
        /// message.
        /// </summary>
        public CallbackFailedTemporarilyException(ILocalizableMessage userMessage)
            : base(kInternalMessage, new CompoundLocalizableMessage(new SimpleLocalizableMessage(
                "Agent_Appserver_Agent_Naming_Temporarily_Failed_Prefix"), userMessage))
        {
        }

        /// <summary>
        /// With only a cause, the prefix stands alone as the whole user message.
        /// </summary>
        public CallbackFailedTemporarilyException(Exception cause) : base(kInternalMessage, cause,
            new SimpleLocalizableMessage("Agent_Appserver_Agent_Naming_Temporarily_Failed_Prefix"))
        {
        }
    }
}
