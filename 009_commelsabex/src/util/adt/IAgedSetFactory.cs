/*
 * Declares a factory that returns an aged set for a feedback channel.
 */
using com.melsabex.util.feedback;

namespace com.melsabex.util.adt
{
    public interface IAgedSetFactory 
    {
        IAgedSet getAgedSet(IModuleFeedbackChannel feedback);
    }
}
