/*
 * Wraps one observer action as an executable item, so that running the item later calls the
 * connection manager's synchronous observer notification with that action.
 */
using com.melsabex.util.task;
using com.melsabex.util;

namespace com.melsabex.introscope.agent.connection
{
	/// <summary> Asynchronous observer notification handler.
	/// 
	/// Encapsulates observer notifications to allow asynchronous notification.
	/// </summary>

    class AsyncObserverCallback : ASimpleExecutableItem
    {
        private IsengardServerConnectionManager fConnectionManager;
        private ObserverAction fAction;

        public AsyncObserverCallback(IsengardServerConnectionManager connectionManager, ObserverAction action)
        {
            fConnectionManager = connectionManager;
            fAction = action;
        }

        #region IExecutableItem Members

        public override void IExecutableItem_execute()
        {
            // The notification runs on whatever thread executes the item, not the thread that
            // created it.
            fConnectionManager.syncNotifyObservers(fAction);
        }

        #endregion
    }
}
