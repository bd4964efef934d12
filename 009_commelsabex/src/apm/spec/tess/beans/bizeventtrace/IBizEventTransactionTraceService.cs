/*
 * Declares a service that starts and stops transaction tracing for business events, by id or, for
 * starting, by the event object, and that reports session info and lists traced ids.
 */
using com.melsabex.dotnetglue.java.lang;
using com.melsabex.isengard.messageprimitives.service;

namespace com.melsabex.apm.spec.tess.beans.bizeventtrace
{
    public interface IBizEventTransactionTraceService : IMessageService
    {
        void startTransactionTrace(LongGlue bizId);
        void startTransactionTrace(object bizEvent);
        void stopTransactionTrace(LongGlue bizId);
        BizEventTransactionTraceSessionInfo getTransactionTraceSessionInfo(LongGlue bizId);
        LongGlue[] getTransactionTraceBizEventIds();
    }

    /// <summary>
    /// A narrower service with only start and stop by event id.
    /// </summary>
    public interface ITransactionTraceReverseProxyService : IMessageService
    {
        void startTxTrace(LongGlue bizEventId);
        void stopTxTrace(LongGlue bizEventId);
    }
}
