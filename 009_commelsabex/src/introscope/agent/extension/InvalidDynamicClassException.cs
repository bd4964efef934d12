/*
 * A localizable exception marking a dynamic class as unusable. EventNoticerLoader catches it while
 * registering plugins, logs it and continues with the next plugin.
 */
using System;
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent.@extension
{
    public sealed class InvalidDynamicClassException : ALocalizableException
    {
        private const long serialVersionUID = -1050414903178744816L;
    
        /// <summary>
        /// The constructors only forward to the base, adding an internal message and a cause where
        /// given.
        /// </summary>
        public InvalidDynamicClassException(ILocalizableMessage userMessage) : base(userMessage)
        {
        }
    
        public InvalidDynamicClassException(Exception cause, ILocalizableMessage userMessage) : base(cause, userMessage)
        {
        }
    
        public InvalidDynamicClassException(string internalMessage, ILocalizableMessage userMessage) : base(internalMessage, userMessage)
        {
        }
    
        public InvalidDynamicClassException(string internalMessage, Exception cause, ILocalizableMessage userMessage) : base(internalMessage, cause, userMessage)
        {
        }
    }
}
