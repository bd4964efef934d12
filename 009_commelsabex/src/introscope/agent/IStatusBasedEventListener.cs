/*
 * Event listener with an added overload that also receives a boolean status.
 */
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent
{
    public interface IStatusBasedEventListener : IEventListener
    {
        void noticeEvent(TransactionComponentData root, bool status);
    }
}
