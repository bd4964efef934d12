/*
 * Holds a start and a finish time for IWallClockDelegate. The start time is fixed when the object
 * is built, while setFinishTime can change the finish time later, with no check between the two.
 */
using System.Runtime.CompilerServices;
namespace com.melsabex.introscope.agent.trace
{
    public class DotNetDIWallClockDelegate : IWallClockDelegate
    {
        private long fStartTime;

        private long fFinishTime;

        public DotNetDIWallClockDelegate(long startTime, long finishTime)
        {
            fStartTime = startTime;
            fFinishTime = finishTime;
        }

        public long getStartTime()
        {
            return fStartTime;
        }

        public long getFinishTime()
        {
            return fFinishTime;
        }

        public void setFinishTime(long finishTime)
        {
            fFinishTime = finishTime;
        }
    }
}
