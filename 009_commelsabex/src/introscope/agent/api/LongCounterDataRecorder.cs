/*
 * Long counterpart of the int counter: current value, add and subtract.
 */
namespace com.melsabex.introscope.agent.api
{
    public interface LongCounterDataRecorder : DataRecorder
    {
        void recordCurrentValue(long l);

        void add(long delta);

        void subtract(long delta);
    }
}
