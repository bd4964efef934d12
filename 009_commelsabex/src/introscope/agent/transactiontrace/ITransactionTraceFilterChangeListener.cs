/*
 * Notified when session transaction trace filters are added or removed, and when they are reset.
 */
using ITransactionTraceFilter = com.melsabex.introscope.spec.server.transactiontrace.ITransactionTraceFilter;

namespace com.melsabex.introscope.agent.transactiontrace
{
    public interface ITransactionTraceFilterChangeListener
	{
		void sessionFilterAdd(ITransactionTraceFilter filter);

        void sessionFilterRemove(ITransactionTraceFilter filter);
		
		void sessionFilterReset();
	}
}
