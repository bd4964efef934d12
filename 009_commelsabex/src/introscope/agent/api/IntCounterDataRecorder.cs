/*
 * Int counter recorder: sets a current value, or adds or subtracts deltas.
 */
namespace com.melsabex.introscope.agent.api
{
    public interface IntCounterDataRecorder : DataRecorder
    {
        void recordCurrentValue(int i);

        void add(int delta);

        void subtract(int delta);
    }
}
