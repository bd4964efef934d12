/*
 * Service contract for ongoing queries: submitting returns the QueryID that is later passed to
 * stopOngoingQuery to end that query.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.messageprimitives.service;

namespace com.melsabex.isengard.ongoingquery
{
    public interface IOngoingQueryService : IMessageService
    {
        QueryID submitOngoingQuery(IQueriable query, AQueryNotification notification);

        void stopOngoingQuery(QueryID id);
    }
}
