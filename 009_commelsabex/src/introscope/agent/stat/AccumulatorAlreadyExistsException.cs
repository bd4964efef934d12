/*
 * Exception that carries a localizable message, with an optional separate internal message; both
 * constructors only forward their arguments to ALocalizableException.
 */
using com.melsabex.util.text;

namespace com.melsabex.introscope.agent.stat
{

    public sealed class AccumulatorAlreadyExistsException : ALocalizableException
    {
        private const long serialVersionUID = 8539979489453347957L;
        public AccumulatorAlreadyExistsException(ILocalizableMessage message) : base(message)
        {
        }
        public AccumulatorAlreadyExistsException(string internalMessage, ILocalizableMessage message) : base(internalMessage, message)
        {
        }
    }
}
