/*
 * Declares storage for shared gathered elements. Elements are offered and taken, updated through
 * an IUpdater with a value and times, and read with an optional target or callback. A repository
 * can also be reset, cleaned up, asked whether it changed or should be harvested, and shut off.
 */
namespace com.melsabex.introscope.agent.trace.cas
{
    public interface IRepository
    {
        void offer(ISharedElement offered);

        ISharedElement get_Renamed();

        void update(IUpdater updater, long value_Renamed, long startTime, int hashcode);
        void update(IUpdater updater, long value_Renamed, long startTime, long endTime);

        ISharedElement read(ISharedElement readTarget);
        ISharedElement read();
        ISharedElement read(IRepositorySustainabilityCallback callback);

        void reset();

        void cleanup(bool offerBack);

        bool hasNotChanged();

        bool shouldBeHarvested();

        void setShutOff(bool shutOff);
        bool isShutOff();
    }
}
