/*
 * CallbackConnector that reaches a client's IQueryMatch through the Callback held by its
 * AQueryNotification.
 */
using com.melsabex.dotnetglue.java.util;
using com.melsabex.isengard.messageprimitives.callback;
using com.melsabex.isengard.postoffice;

namespace com.melsabex.isengard.ongoingquery
{
    public class QueryNotificationConnector : CallbackConnector
    {
        /// <summary>
        /// This overload also takes a close notification. OngoingQuery passes itself here, so a
        /// closing connector removes the query from the manager's registry.
        /// </summary>
        public QueryNotificationConnector(PostOffice po, 
                                          AQueryNotification helper, 
                                          ICallbackConnectorCloseNotification notification) :
            base(po, helper.getCallback(), typeof(IQueryMatch), notification)
        {
        }
        public QueryNotificationConnector(PostOffice po, 
                                          AQueryNotification helper)
            : base(po, helper.getCallback(), typeof(IQueryMatch))
        {
        }
    }
}
