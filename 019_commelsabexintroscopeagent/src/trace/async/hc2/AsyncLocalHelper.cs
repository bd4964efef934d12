/*
 * Thin wrappers over the logical call context, whose data flows with the execution context into
 * async continuations. GetAsyncLocalData returns null for a null or empty key, and
 * SetAsyncLocalData silently ignores such a key. FreeAsyncLocalData passes its key straight to
 * CallContext.FreeNamedDataSlot without that check. AsyncTaskMethodTracerHelper stores its
 * correlation id through these methods.
 */
using System.Reflection.Emit;
using System.Runtime.Remoting.Messaging;
using System.Web;
using com.melsabex.introscope.agent.trace.@async.hc2;
using com.melsabex.introscope.agent.blame;
using com.melsabex.introscope.agent.correlation;
using com.melsabex.introscope.agent.MVC.hc2;

namespace com.melsabex.introscope.agent.trace.async.hc2
{
    /// <summary>
    /// Class with helper methods to deal with async tracing
    /// </summary>
    public class AsyncLocalHelper
    {
      
        #region for NetCore3.0

            public static object GetAsyncLocalData(string asyncLocalDataKey)
            {
                
                if(string.IsNullOrEmpty(asyncLocalDataKey))
                {
                    return null;
                }
        
                object asyncLocalData = null;
                // Returns null when nothing was stored under the key.
                asyncLocalData = CallContext.LogicalGetData(asyncLocalDataKey);
                 
                return asyncLocalData;
                                              
            }

            public static void SetAsyncLocalData(string asyncLocalDataKey, object asyncData)
            {
                if(string.IsNullOrEmpty(asyncLocalDataKey))
                {
                    return;
                }
               
                //set the data into the asynclocal
                CallContext.LogicalSetData(asyncLocalDataKey, asyncData);
            } 


      
            /// <summary>
            /// Empties the named slot. A later GetAsyncLocalData with the same key returns null
            /// until the slot is set again.
            /// </summary>
            public static void FreeAsyncLocalData(string asyncLocalDataKey)
            {
                CallContext.FreeNamedDataSlot(asyncLocalDataKey);
            }
    
        #endregion N5
    }
}
