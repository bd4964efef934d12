/*
 * Signals a callback failure treated as permanent. Each constructor passes one fixed internal text
 * to CallbackException and builds the user message from one fixed resource key, placed ahead of
 * any caller message in a CompoundLocalizableMessage.
 */
using com.melsabex.util.text;
using System;

namespace com.melsabex.introscope.agent.environment
{
    /// <summary>Thrown
    ///         when
    ///         callback first tries to connect to the hub or device
    /// </summary>
    public class CallbackFailedPermanentlyException
        : CallbackException
    {
        /// <summary>
        /// Shared by every constructor, so the user message and the cause carry the detail of each
        /// failure.
        /// </summary>
        private const String kInternalMessage = "Callback Failed Permanently Exception";

        private const long serialVersionUID = -2344156424493783665L;

        public CallbackFailedPermanentlyException(ILocalizableMessage userMessage)
            : base(kInternalMessage, new CompoundLocalizableMessage(new SimpleLocalizableMessage(
                "Agent_Appserver_Agent_Naming_Permanently_Failed_Message"), userMessage))
        {
        }

        public CallbackFailedPermanentlyException(ILocalizableMessage userMessage, Exception cause) : base(
            kInternalMessage, cause, new CompoundLocalizableMessage(new SimpleLocalizableMessage(
                "Agent_Appserver_Agent_Naming_Permanently_Failed_Message"), userMessage))
        {
        }

        /// <summary>
        /// With only a cause, the user message is the fixed key alone, without a compound wrapper.
        /// </summary>
        public CallbackFailedPermanentlyException(Exception cause) : base(kInternalMessage, cause,
            new SimpleLocalizableMessage("Agent_Appserver_Agent_Naming_Permanently_Failed_Message"))
        {
        }
    }
}
