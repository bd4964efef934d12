/*
 * CallbackCloseConnector closes a Callback through a weak reference, so holding the connector does
 * not keep the callback alive. When the callback still exists and has an endpoint, the handler's
 * closing is called first, because Callback.close on that path closes the endpoint without
 * notifying the handler. The reference is dropped afterwards.
 */
using com.melsabex.dotnetglue.java.lang.reference;

namespace com.melsabex.isengard.messageprimitives.callback
{
    public class CallbackCloseConnector
    {
        private volatile WeakReferenceGlue fReferenceToCallback;

        public CallbackCloseConnector(Callback callback)
        {
            fReferenceToCallback = new WeakReferenceGlue(callback);
        }

        public void close()
        {
            Callback callback = (Callback)fReferenceToCallback.getTarget();
            
            if (callback != null)
            {
                if (callback.hasEndpoint())
                {
                    callback.getHandler().closing();
                }
                
                callback.close();
            }

            fReferenceToCallback = null;
        }
    }
}
