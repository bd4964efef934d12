/*
 * Declares start and finish times as longs, of which only the finish time can be set.
 */
namespace com.melsabex.introscope.agent.trace
{
    public interface IWallClockDelegate
    {
        long getStartTime();
        long getFinishTime();
        void setFinishTime(long finishTime);
    }
}
