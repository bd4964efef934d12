/*
 * Both properties log "." through CompatLog.Log and return null, so no queue details are
 * available.
 */
using com.melsabex.dotnetglue;

namespace System.Messaging
{
    public class MessageQueue {
        public string QueueName { get { CompatLog.Log("."); return null; } }
        public string MachineName { get { CompatLog.Log("."); return null; } }
    }
}
