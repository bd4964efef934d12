/*
 * Declares message pipe data that acts as a callback and is told when it is closing.
 */
using com.melsabex.isengard.messageprimitives.pipe;

namespace com.melsabex.isengard.messageprimitives.callback
{
    public interface ICallback : IMessagePipeData
    {
        void closing();
    }
}
