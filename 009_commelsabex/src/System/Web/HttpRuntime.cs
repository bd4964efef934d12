/*
 * Each read of either static path property logs through CompatLog.Log and returns null.
 */
namespace System.Web;

using com.melsabex.dotnetglue;
public class HttpRuntime {
    public static string AppDomainAppVirtualPath { get { CompatLog.Log("."); return null; } }
    public static string AppDomainAppPath { get { CompatLog.Log("."); return null; } }
}
