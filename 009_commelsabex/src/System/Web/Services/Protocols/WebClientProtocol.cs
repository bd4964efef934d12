/*
 * Url has only a getter, and each read logs through CompatLog.Log and returns null.
 */
using com.melsabex.dotnetglue;

namespace System.Web.Services.Protocols
{
    public abstract class WebClientProtocol
    {
        public string Url
        {
            get { CompatLog.Log("."); return null; }
        }
    }
}
