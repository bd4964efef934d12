/*
 * Session object that holds no state. SessionID, Contents and the indexer getter log through
 * CompatLog.Log and return null. The indexer setter discards its value, so reading back a stored
 * name still returns null.
 */
using System.Web;
using System.Web.Hosting;
using com.melsabex.dotnetglue;

namespace System.Web.SessionState
{
    public class HttpSessionState
    {
        public string SessionID
        {
            get { CompatLog.Log("."); return null; }
        }
        public HttpSessionState Contents
        {
            get { CompatLog.Log("."); return null; }
        }
        public object this[string name]
        {
            get { CompatLog.Log("."); return null; }
            set { }
        }
    }
}
