/*
 * Declares named factories for plain, aging, weak, weak-identity and capped concurrent maps, and a
 * start method that takes a feedback channel and a heartbeat.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.util.feedback;
using com.melsabex.util.heartbeat;

namespace com.melsabex.util.adt
{
    public partial interface IConcurrentMapFactory
    {
        MapGlue getConcurrentMap(string name);

        IAgedMap getConcurrentAgingMap(string name);

        IWeakMap getConcurrentWeakMap(string name);

        IWeakIdentityMap getConcurrentWeakIdentityMap(string name);

        void startConcurrentMapFactory(IModuleFeedbackChannel feedback, IntervalHeartbeat beat);

        IWeakIdentityMap getConcurrentCappedWeakIdentityMap(string name);

        MapGlue getConcurrentCappedMap(string string_Renamed);
    }
}
