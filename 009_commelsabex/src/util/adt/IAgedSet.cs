/*
 * Declares a set whose membership ages, started on a heartbeat with an aging time and an update
 * frequency.
 */
using com.melsabex.util.heartbeat;

namespace com.melsabex.util.adt
{
    public interface IAgedSet 
    {
        bool addAged(object value_Renamed);

        object remove(object value_Renamed);

        bool containsAged(object value_Renamed);

        void startAging(IntervalHeartbeat beat, long agingTime, long updateAgingFrequency);
    }
}
