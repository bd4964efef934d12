/*
 * Getter and setter for a boolean sampling-skip flag on a stack.
 */
namespace com.melsabex.introscope.agent.blame
{
    public interface ISamplingStack
    {
        void setSetSamplingSkipFlag(bool flag);
        bool getSetSamplingSkipFlag();
    }
}
