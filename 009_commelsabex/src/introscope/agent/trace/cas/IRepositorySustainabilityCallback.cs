/*
 * Receives the number of elements in the queue when a read happens.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
    public interface IRepositorySustainabilityCallback
    {
        void onRead(int elementsInQueue);
    }
}
