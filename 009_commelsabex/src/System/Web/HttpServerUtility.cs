/*
 * Both members log through CompatLog.Log and return null, so UrlEncode never produces an encoded
 * string.
 */
namespace System.Web;

using com.melsabex.dotnetglue;
public class HttpServerUtility {
    public string MachineName { get { CompatLog.Log("."); return null; } }
    public string UrlEncode(string s) { CompatLog.Log("."); return null; }
}
