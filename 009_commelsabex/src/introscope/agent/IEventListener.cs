/*
 * Callback that receives the root TransactionComponentData of a noticed event.
 */
using com.melsabex.introscope.spec.server.transactiontrace;

namespace com.melsabex.introscope.agent
{
    public interface IEventListener
    {
        void noticeEvent(TransactionComponentData root);
    }
}
