/*
 * Receives a TransactionComponentData snapshot, the same type event listeners get.
 */
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent.blamestackfeature
{
    public interface IEventReceiver
    {
        void receiveSnapshot(TransactionComponentData event_Renamed);
    }
}
