using com.melsabex.util.text;
using System;

namespace com.melsabex.introscope.agent.environment
{
    /// <summary>Thrown
    ///         when
    ///         setListener is called more than once on the same instance of Callback.
    /// </summary>
    public class CallbackAlreadySetException
        : CallbackException
    {
        /// <summary>
        /// The internal text is fixed and the same for every instance; the user message comes from
        /// a resource key so it can be localized.
        /// </summary>
        private const String kInternalMessage = "Callback Already Set Exception";

        private const long serialVersionUID = -5962226486493746662L;

        public CallbackAlreadySetException()
            : base(kInternalMessage, new SimpleLocalizableMessage("Agent_Callback_Already_Set_Exception_Message"))
        {
        }
    }
}
